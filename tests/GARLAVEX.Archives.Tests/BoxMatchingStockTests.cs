/*
 * Tests boxes, matching bills and target stock through the API, checking results by API reads and
 * by direct queries. Boxes are checked for line totals, copying lines to another box, and the lock
 * that approval puts on deletion. Matching bills are built by MatchingBill, pass through audit and
 * posting states, and are then loaded into a hand-written order document. Target stock is
 * generated for chosen depots and styles, read back from the stock database through DbStock, then
 * summed by category against stock rows.
 */
using System.Linq;
using Cloud.Public;
using Xunit;

namespace GARLAVEX.Archives.Tests
{
    public class BoxMatchingStockTests
    {
        [Fact]
        public void Boxes_sum_their_lines_copy_them_and_cannot_be_deleted_once_approved()
        {
            string u = Api.Unique();
            string sku = StyleTests.AppliedStyle(u);
            // The test supplies the row id u and gets the generated box number back as Data.
            string boxid = Api.Call("archives.stylebox.item.add", "{}", "{\"id\":\"" + u + "\",\"znums\":0,\"salestype\":\"内销\"}").Data;
            var batch = Api.Rows("archives.stylebox.list.add", "{\"filter_nums\":1,\"salestype\":\"外销\"}");
            Api.Refused("没有设置批量生成的箱数量！", "archives.stylebox.list.add", "{\"filter_nums\":0}");
            Api.Call("archives.stylebox.sub.add", "{}", "{\"id\":\"a" + u + "\",\"code\":\"" + u + "\",\"clothing_id\":\"" + sku + "\",\"nums\":3}");
            Api.Call("archives.stylebox.sub.add", "{}", "{\"id\":\"b" + u + "\",\"code\":\"" + u + "\",\"clothing_id\":\"" + sku + "\",\"nums\":2}");
            string other = batch[0].GetString("id");
            Api.Call("archives.stylebox.list.copy", "{\"box_id\":\"" + u + "\"}", "[{\"id\":\"" + other + "\"}]");

            // filter_crdate with a wide begin and end range lets the lookup by box number match
            // whatever the creation date is.
            var boxes = Api.Rows("archives.stylebox.page.get", "{\"filter_boxid\":\"" + boxid + "\",\"filter_crdate\":1,\"filter_begdate\":\"2000-01-01\",\"filter_enddate\":\"2100-01-01\"}");
            Assert.Equal(5, Assert.Single(boxes).GetInt32("znums"));
            Assert.Equal(5, Api.Rows("archives.stylebox.page.get", "{\"filter_boxid\":\"" + batch[0].GetString("boxid") + "\"}").Single().GetInt32("znums"));
            Api.Call("archives.stylebox.chksure.set", "{\"id\":\"" + u + "\",\"sure\":true}");
            Api.Refused("已审核，不允许此操作！", "archives.stylebox.item.del", "{\"id\":\"" + u + "\"}");
            Api.Refused("箱号不能为空！", "archives.stylebox.chksure.set", "{}");
        }

        /// <summary>A matching bill for style u with two of style v's SKU matched to u's.</summary>
        private static string MatchingBill(string u, string v, string body)
        {
            string main = StyleTests.AppliedStyle(u);
            StyleTests.AppliedStyle(v);
            // The bill id is read from the JSON object that item.add returns.
            string bill = Api.Call("business.quotadp.item.add", "{}", body).Data.JsonToDbObject().GetString("id");
            // Adds u as the bill's main style. The next call pairs style v against u's SKU main.
            Api.Call("business.quotadp.stylezk.add", "{\"code\":\"" + bill + "\",\"filter_style\":[\"" + u + "\"]}");
            Api.Call("business.quotadpsub.styledp.add", "{\"code\":\"" + bill + "\",\"clothing_id\":\"" + main + "\",\"filter_style\":[\"" + v + "\"]}");
            Api.Call("business.quotadpsub.sub.edit", "{\"code\":\"" + bill + "\",\"clothing_id\":\"" + main + "\",\"dp_clothing_id\":\"" + StyleTests.Sku(v) + "\",\"dp_nums\":\"2\"}");
            return bill;
        }

        [Fact]
        public void Matching_bills_are_audited_posted_and_unposted_and_post_only_their_own_pairs()
        {
            string u = Api.Unique(), v = Api.Unique();
            string bill = MatchingBill(u, v, "{\"set_date\":\"2026-12-01\",\"set_text\":\"秋冬\"}"), main = StyleTests.Sku(u);
            Assert.Equal(v, Assert.Single(Api.Rows("business.quotadpsub.styledplist.get", "{\"code\":\"" + bill + "\",\"clothing_id\":\"" + main + "\"}")).GetString("style_id"));
            string d = Api.Unique();
            StyleTests.AppliedStyle(d);
            Api.Call("business.quotadp.stylezk.add", "{\"code\":\"" + bill + "\",\"filter_style\":[\"" + d + "\"]}");
            Api.Call("business.quotadp.stylezk.del", "{\"code\":\"" + bill + "\",\"filter_style\":[\"" + d + "\"]}");
            Assert.Equal(u, Assert.Single(Api.Rows("business.quotadp.stylezklist.get", "{\"id\":\"" + bill + "\"}")).GetString("style_id"));
            Api.Sql("insert into b_quotadp (clothing_id, sure) values (@c, 0)", new { c = "x" + u });

            // Closes the JSON for each states call, so that every one carries the date.
            string date = ",\"date\":\"2026-12-13\"}";
            Api.Refused("单据没有审核，不允许此操作！", "business.quotadp.item.states.edit", "{}", "{\"id\":\"" + bill + "\",\"states\":2" + date);
            Api.Call("business.quotadp.item.states.edit", "{}", "{\"id\":\"" + bill + "\",\"states\":1" + date);
            Api.Call("business.quotadp.item.states.edit", "{}", "{\"id\":\"" + bill + "\",\"states\":2" + date);
            Api.Call("business.quotadp.item.states.edit", "{}", "{\"id\":\"" + bill + "\",\"states\":4" + date);
            Api.Call("business.quotadp.item.states.edit", "{}", "{\"id\":\"" + bill + "\",\"states\":2" + date);
            // A states change without a date is refused.
            Api.Refused("日期不能为空！", "business.quotadp.item.states.edit", "{}", "{\"id\":\"" + bill + "\",\"states\":1}");

            var page = Api.Rows("business.quotadp.zk.page.get", "{\"pageindex\":1,\"pagesize\":1000}").Single(r => r.GetString("id") == bill);
            Assert.Equal(2, page.GetInt32("sure"));
            Assert.StartsWith("2026-12-13", page.GetString("sure_date"));
            using (DbBase db = new DbBase())
            {
                // Posting sets sure to 1 only on the bill's own pair row for the main SKU.
                Assert.Equal(1, db.QueryItem("select sure from b_quotadp where clothing_id = @c", new { c = main }).GetInt32("sure"));
                Assert.Equal(0, db.QueryItem("select sure from b_quotadp where clothing_id = @c", new { c = "x" + u }).GetInt32("sure"));
            }
        }

        [Fact]
        public void Matching_styles_are_loaded_into_a_document_with_the_next_box_numbers()
        {
            string u = Api.Unique(), v = Api.Unique();
            string bill = MatchingBill(u, v, "{}"), main = StyleTests.Sku(u);
            Api.Call("business.quotadp.item.states.edit", "{}", "{\"id\":\"" + bill + "\",\"states\":1,\"date\":\"2026-12-13\"}");
            // Audits, then posts with check true, before the order document is built.
            Api.Call("business.quotadp.item.states.edit", "{}", "{\"id\":\"" + bill + "\",\"states\":2,\"date\":\"2026-12-13\",\"check\":true}");
            // Writes an order document by hand: one box L00008 for style u and one line for the
            // main SKU, as another job would have saved it.
            Api.Sql("insert into u_indentstyle (id, code, boxid, style_id, nums) values (@d, @d, 'L00008', @u, 1); insert into u_indentsub (id, code, style_code, clothing_id, nums) values ('s' || @d, @d, @d, @c, 1)",
                new { d = "d" + u, u, c = main });

            Api.Call("business.indent.quotadpsub.save", "{\"code\":\"d" + u + "\",\"menuid\":1020101}");
            using (DbBase db = new DbBase())
            {
                var row = db.QueryItem("select boxid, nums from u_indentstyle where code = @d and style_id = @v", new { d = "d" + u, v });
                // Loading the matching style v gives it the next box number after L00008.
                Assert.Equal("L00009", row.GetString("boxid"));
                Assert.Equal(2, row.GetInt32("nums"));
                Assert.Equal(500m, db.QueryItem("select x_price from u_indentsub where code = @d and clothing_id = @c", new { d = "d" + u, c = StyleTests.Sku(v) }).GetDecimal("x_price"));
            }
        }

        [Fact]
        public void Target_stock_crosses_the_chosen_depots_with_the_chosen_skus_and_sums_by_category()
        {
            string u = Api.Unique(), v = Api.Unique();
            string sku = StyleTests.AppliedStyle(u);
            StyleTests.AppliedStyle(v);
            // Gives both SKUs' sizes adv_nums 4 and gives each style its own category "T"+id. It
            // also adds two depots, so the target covers 2 depots × 2 styles.
            Api.Sql("update b_size set adv_nums = 4 where id in (@z, @y); update b_style set st_type = 'T' || id where id in (@u, @v); insert into b_depot (id, depotid, s_name) values (@d, @d, '店'), (@e, @e, '店')",
                new { z = "z" + u, y = "z" + v, u, v, d = "d" + u, e = "e" + u });
            string selection = "{\"filter_depot\":[\"d" + u + "\",\"e" + u + "\"]}";
            string depots = Api.Call("archives.style.stock.depot.get", selection).Data;
            string styles = Api.Call("archives.style.stock.style.get", "{\"filter_style\":[\"" + u + "\",\"" + v + "\"]}").Data;
            // The Data strings returned by the two get calls are passed back unchanged as
            // depot_table and style_table.
            Api.Call("archives.style.stock.style.set", "{\"depot_table\":\"" + depots + "\",\"style_table\":\"" + styles + "\"}");
            using (DbStock db = new DbStock())
            {
                // The target count in the stock database comes from the size's adv_nums, giving 4.
                Assert.Equal(4, db.Query("select m_nums from stock_depot_data where depot_id = @d", new { d = "d" + u }).First().GetInt32("m_nums"));
            }
            Assert.Contains(Api.Rows("archives.style.stock.typeqfields.get"), r => r.GetString("field") == "m_num");

            // Puts 3 in stock for u's SKU in depot "d"+u only.
            Api.Sql("insert into b_stock (depot_id, clothing_id, k_num) values (@d, @c, 3)", new { d = "d" + u, c = sku });
            var rows = Api.Rows("archives.style.stock.typepage.get", selection);
            // Each depot and category pair has m_num 4, and c_num is m_num minus k_num; for "d"+u
            // with T+u that is 4 - 3 = 1, and 4 - 0 = 4 elsewhere. Both sides are sorted because
            // row order is not fixed.
            Assert.Equal(new[] { "d" + u + " T" + u + " 4 3 1", "d" + u + " T" + v + " 4 0 4", "e" + u + " T" + u + " 4 0 4", "e" + u + " T" + v + " 4 0 4" }.OrderBy(s => s),
                rows.Select(r => string.Join(" ", r.GetString("depotid"), r.GetString("st_type"), r.GetString("m_num"), r.GetString("k_num"), r.GetString("c_num"))).OrderBy(s => s));
        }
    }
}
