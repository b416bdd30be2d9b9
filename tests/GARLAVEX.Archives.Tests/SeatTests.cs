/*
 * Integration tests cover warehouse seats: seats per warehouse, default and extra seats for a
 * style and for a style's colours, PDA uploads, and copying one warehouse's seat setup onto
 * another. Every test first calls NewWarehouse with its own u to build the shared fixture.
 * StyleColour and Default read rows back per warehouse with Assert.Single, so each expects exactly
 * one matching row. Calls pass JSON either as one argument or as a header part plus a body part.
 */
using System.Linq;
using Cloud.Public;
using Xunit;

namespace GARLAVEX.Archives.Tests
{
    public class SeatTests
    {
        /// <summary>Warehouses "w"+u and "v"+u, seats "s1"+u and "s2"+u in the first, and an applied style u.</summary>
        private static void NewWarehouse(string u)
        {
            StyleTests.AppliedStyle(u);
            // Both warehouses are inserted straight into b_depot. v+u gets no seats here, so it
            // can serve as a copy target.
            Api.Sql("insert into b_depot (id, depotid, s_name, states) values (@w, @w, '仓一', 1), (@v, @v, '仓二', 1)", new { w = "w" + u, v = "v" + u });
            // Warehouse w+u gets seat A-01 with maxnums 100 and seat A-02 with maxnums 50.
            Api.Call("archives.seat.item.add", "{}", "{\"id\":\"s1" + u + "\",\"depot_id\":\"w" + u + "\",\"seatid\":\"A-01\",\"maxnums\":100}");
            Api.Call("archives.seat.item.add", "{}", "{\"id\":\"s2" + u + "\",\"depot_id\":\"w" + u + "\",\"seatid\":\"A-02\",\"maxnums\":50}");
        }

        [Fact]
        public void Seats_are_unique_in_a_warehouse_and_enabled_in_batch()
        {
            string u = Api.Unique();
            NewWarehouse(u);
            // A second seat with seatid A-01 in the same warehouse is refused.
            Api.Refused("仓位编号不允许重复！", "archives.seat.item.add", "{}", "{\"id\":\"s3" + u + "\",\"depot_id\":\"w" + u + "\",\"seatid\":\"A-01\"}");
            Api.Call("archives.seat.item.edit", "{}", "{\"id\":\"s2" + u + "\",\"depot_id\":\"w" + u + "\",\"seatid\":\"A-03\",\"maxnums\":60}");
            // The batch state call takes states in its first argument and an array of seat ids in
            // its second.
            Api.Call("archives.seart.batchedit.states.set", "{\"states\":1}", "[{\"id\":\"s1" + u + "\"},{\"id\":\"s2" + u + "\"}]");

            var seats = Api.Rows("archives.seat.cargo.item.get", "{\"depot_id\":\"w" + u + "\"}");
            // The listing shows A-01 and A-03, so the edit renamed s2 in place rather than adding
            // a seat.
            Assert.Equal(new[] { "A-01", "A-03" }, seats.Select(r => r.GetString("seatid")));
            Assert.All(seats, r => Assert.Equal(1, r.GetInt32("states")));
            Assert.Contains(Api.Rows("archives.seat.seldepot.item.get", "{\"filter_depot\":[\"w" + u + "\"]}"), r => r.GetString("depot_id") == "w" + u);
            // target.copy.get lists v+u even though it has no seats. source.copy.get filtered on
            // w+u returns only w+u.
            Assert.Contains(Api.Rows("archives.seat.target.copy.get"), r => r.GetString("depotid") == "v" + u);
            Assert.Equal("w" + u, Assert.Single(Api.Rows("archives.seat.source.copy.get", "{\"filter_depot\":[\"w" + u + "\"]}")).GetString("depot_id"));
            Api.Call("archives.seat.item.del", "{\"id\":\"s2" + u + "\"}");
            Assert.Single(Api.Rows("archives.seat.cargo.item.get", "{\"depot_id\":\"w" + u + "\"}"));
        }

        [Fact]
        public void A_style_gets_a_default_seat_and_seat_lines_in_a_warehouse()
        {
            string u = Api.Unique();
            NewWarehouse(u);
            // The add sets defseat_id to s1 and the edit then passes s2 as seat_id. The page
            // afterwards shows A-02.
            Api.Call("archives.seat.style.item.add", "{}", "{\"id\":\"h" + u + "\",\"depot_id\":\"w" + u + "\",\"style_id\":\"" + u + "\",\"defseat_id\":\"s1" + u + "\",\"defseatnums\":5}");
            Api.Call("archives.seat.style.item.edit", "{}", "{\"id\":\"h" + u + "\",\"depot_id\":\"w" + u + "\",\"style_id\":\"" + u + "\",\"seat_id\":\"s2" + u + "\",\"defseatnums\":6}");
            // stylesub add takes the style header in its first argument and the seat lines in its
            // second. The sub listing for code h+u then returns A-01 and A-02.
            Api.Call("archives.seat.stylesub.item.add", "{\"id\":\"h" + u + "\",\"depot_id\":\"w" + u + "\",\"style_id\":\"" + u + "\"}", "[{\"id\":\"s1" + u + "\",\"seatnums\":3}]");

            var row = Assert.Single(Api.Rows("archives.seat.style.page.get", "{\"depot_id\":\"w" + u + "\",\"filter_style\":[\"" + u + "\"]}"));
            Assert.Equal("A-02", row.GetString("seatid"));
            Assert.Equal(new[] { "A-01", "A-02" }, Api.Rows("archives.seat.style.sub.get", "{\"code\":\"h" + u + "\"}").Select(r => r.GetString("seatid")));

            // def.del clears the default seat, but the page row stays with a null seatid.
            Api.Call("archives.seat.style.def.del", "{}", "{\"id\":\"h" + u + "\"}");
            Assert.Null(Assert.Single(Api.Rows("archives.seat.style.page.get", "{\"depot_id\":\"w" + u + "\",\"filter_style\":[\"" + u + "\"]}")).GetString("seatid"));
            // The PDA edit with the new id p+u for the same warehouse and style leaves one
            // b_seatstyle row for style u, and that row's id is p+u.
            Api.Call("archives.seat.style.item.edit.pda", "{\"items\":\"[{\\\"id\\\":\\\"p" + u + "\\\",\\\"depot_id\\\":\\\"w" + u + "\\\",\\\"style_id\\\":\\\"" + u + "\\\",\\\"defseat_id\\\":\\\"s1" + u + "\\\"}]\"}");
            Assert.Equal("p" + u, Assert.Single(Api.Query("select id from b_seatstyle where style_id = @u", new { u })).GetString("id"));
            // sub.get without a code is refused.
            Api.Refused("款式编码不能为空！", "archives.seat.style.sub.get", "{}");
        }

        [Fact]
        public void Style_colours_get_seats_and_a_lines_only_upload_is_kept()
        {
            string u = Api.Unique();
            NewWarehouse(u);
            // sel.add creates the colour rows for the filtered style in w+u. The generated id is
            // then found by parsing the page's Data as a JSON array.
            Api.Call("archives.seat.stylecolor.sel.add", "{\"depot_id\":\"w" + u + "\",\"filter_style\":[\"" + u + "\"]}");
            var page = Api.Call("archives.seat.stylecolor.data.get", "{\"depot_id\":\"w" + u + "\",\"pageindex\":1}");
            string id = page.Data.JsonToDbArray().Single(r => r.GetString("style_id") == u).GetString("id");
            Api.Call("archives.seat.stylecolor.item.edit", "{}", "{\"id\":\"" + id + "\",\"defseat_id\":\"s1" + u + "\",\"defseatnums\":3}");
            Assert.Equal("A-01", Api.Rows("archives.seat.stylecolor.data.get", "{\"depot_id\":\"w" + u + "\"}").Single(r => r.GetString("id") == id).GetString("defseat_name"));

            // The lines-only PDA upload points at the colour row through code, and it adds a
            // b_seatstylecsub line on s2+u. The SQL builds s2+u with || concatenation.
            Api.Call("archives.seat.stylec.item.edit.pda", "{\"subs\":\"[{\\\"code\\\":\\\"" + id + "\\\",\\\"seat_id\\\":\\\"s2" + u + "\\\",\\\"seatnums\\\":2}]\"}");
            Assert.Single(Api.Query("select 1 from b_seatstylecsub where seat_id = 's2' || @u", new { u }));
            Api.Call("archives.seat.stylecolor.def.del", "{}", "{\"id\":\"" + id + "\"}");
            Assert.Null(Api.Rows("archives.seat.stylecolor.data.get", "{\"depot_id\":\"w" + u + "\"}").Single(r => r.GetString("id") == id).GetString("defseat_name"));
            // Colour data without a warehouse is refused.
            Api.Refused("仓库编号不能为空！", "archives.seat.stylecolor.data.get", "{}");
        }

        [Fact]
        public void Copying_a_warehouse_replaces_the_targets_rows_and_tops_up_its_empty_defaults_with_its_own_seats()
        {
            string u = Api.Unique();
            NewWarehouse(u);
            // A third warehouse x+u gets a bare b_seatstyle row for style u with no default. It is
            // not a copy target, and the last assert shows it stays unchanged.
            Api.Sql("insert into b_depot (id, depotid, s_name, states) values (@x, @x, '仓三', 1); insert into b_seatstyle (id, depot_id, style_id) values (@x, @x, @u)", new { x = "x" + u, u });
            Api.Call("archives.seat.style.item.add", "{}", "{\"id\":\"h" + u + "\",\"depot_id\":\"w" + u + "\",\"style_id\":\"" + u + "\",\"defseat_id\":\"s1" + u + "\",\"defseatnums\":5}");
            Api.Call("archives.seat.stylecolor.sel.add", "{\"depot_id\":\"w" + u + "\",\"filter_style\":[\"" + u + "\"]}");
            // In w+u, the style default is s1 and the colour default is s2.
            Api.Call("archives.seat.stylecolor.item.edit", "{}", "{\"id\":\"" + StyleColour("w", u) + "\",\"defseat_id\":\"s2" + u + "\",\"defseatnums\":3}");
            // v+u gets its own seat B-01 and a colour line on it. Neither is expected after the
            // copy.
            Api.Call("archives.seat.item.add", "{}", "{\"id\":\"o" + u + "\",\"depot_id\":\"v" + u + "\",\"seatid\":\"B-01\"}");
            Api.Call("archives.seat.stylecolor.sel.add", "{\"depot_id\":\"v" + u + "\",\"filter_style\":[\"" + u + "\"]}");
            Api.Call("archives.seat.stylec.item.edit.pda", "{\"subs\":\"[{\\\"code\\\":\\\"" + StyleColour("v", u) + "\\\",\\\"seat_id\\\":\\\"o" + u + "\\\",\\\"seatnums\\\":1}]\"}");

            // depot_idY names the source warehouse, and depot_idM is a JSON string listing the
            // targets.
            string copy = "{\"depot_idY\":\"w" + u + "\",\"depot_idM\":\"[{\\\"depot_id\\\":\\\"v" + u + "\\\"}]\"}";
            Api.Call("archives.seatstylesub.copy.add", copy);
            // After copy.add, v+u's seats are exactly A-01 and A-02, so B-01 was replaced. Its
            // line on o+u is gone, and its style default resolves to A-01.
            Assert.Equal(new[] { "A-01", "A-02" }, Api.Query("select seatid from b_seat where depot_id = 'v' || @u order by seatid", new { u }).Select(r => r.GetString("seatid")));
            Assert.Empty(Api.Query("select 1 from b_seatstylecsub where seat_id = 'o' || @u", new { u }));
            Assert.Equal("A-01", Default("b_seatstyle", "v", u).GetString("seatid"));

            // Both of v+u's defaults are cleared before copy.edit. copy.edit then fills the style
            // default with A-01 and the colour default with A-02, each pointing at a seat in v+u
            // and not in w+u.
            Api.Call("archives.seat.style.def.del", "{}", "{\"id\":\"" + Default("b_seatstyle", "v", u).GetString("id") + "\"}");
            Api.Call("archives.seat.stylecolor.def.del", "{}", "{\"id\":\"" + StyleColour("v", u) + "\"}");
            Api.Call("archives.seatstylesub.copy.edit", copy);
            DbObject style = Default("b_seatstyle", "v", u), colour = Default("b_seatstylec", "v", u);
            Assert.Equal(new[] { "A-01", "v" + u }, new[] { style.GetString("seatid"), style.GetString("seat_depot") });
            Assert.Equal(new[] { "A-02", "v" + u }, new[] { colour.GetString("seatid"), colour.GetString("seat_depot") });
            // Source w+u keeps its default s1+u, and non-target x+u keeps a null default.
            Assert.Equal("s1" + u, Default("b_seatstyle", "w", u).GetString("defseat_id"));
            Assert.Null(Default("b_seatstyle", "x", u).GetString("defseat_id"));
        }

        /// <summary>The id of style u's colour row in warehouse depot+u.</summary>
        private static string StyleColour(string depot, string u)
        {
            // Assert.Single fails when the warehouse holds zero colour rows, or more than one.
            return Assert.Single(Api.Query("select id from b_seatstylec where depot_id = @d", new { d = depot + u })).GetString("id");
        }

        /// <summary>Style u's row of table in warehouse depot+u, with its default seat's seatid and warehouse.</summary>
        private static DbObject Default(string table, string depot, string u)
        {
            // The left join keeps the row when defseat_id is null or matches no seat, and seatid
            // and seat_depot are then null. The table name is pasted into the SQL; the only
            // callers are Default calls in this class, with b_seatstyle or b_seatstylec.
            return Assert.Single(Api.Query("select t.id, t.defseat_id, s.seatid, s.depot_id as seat_depot from " + table + " t left join b_seat s on s.id = t.defseat_id where t.depot_id = @d", new { d = depot + u }));
        }
    }
}
