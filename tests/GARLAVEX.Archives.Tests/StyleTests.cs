/*
 * Integration tests drive the style archive APIs end to end through Api.Call, Api.Rows and
 * Api.Refused, then read tables through DbBase or Redis to confirm side effects. NewStyle builds
 * every record a style needs from one suffix u, and AppliedStyle applies the style on top of that.
 * Sku and Skus then read back what applying wrote to b_clothing and b_clothingsub. Each test takes
 * a fresh suffix from Api.Unique, so its ids, codes and brand filter select only its own rows in a
 * shared database. Steps within a test must run in order, because later calls depend on states
 * that earlier calls set.
 */
using System.Linq;
using Cloud.Public;
using Xunit;

namespace GARLAVEX.Archives.Tests
{
    public class StyleTests
    {
        /// <summary>A style (id u) of brand "b"+u, with colour "c"+u and size "z"+u in size group "g"+u, as the APIs make them.</summary>
        internal static void NewStyle(string u, bool enabled = true)
        {
            Api.Call("archives.looksub.item.add", "{}", "{\"id\":\"b" + u + "\",\"code\":\"1000\",\"lookid\":\"" + u + "\",\"name\":\"牌" + u + "\"}");
            Api.Call("archives.looksub.states.edit", "{\"id\":\"b" + u + "\",\"states\":1}");
            Api.Sql("insert into plat_user_brand (user_id, brand_id) values ('1', @brand)", new { brand = "b" + u });
            Api.Call("archives.color.item.add", "{}", "{\"id\":\"c" + u + "\",\"colorid\":\"C" + u + "\",\"colorname\":\"红\"}");
            Api.Call("archives.color.states.edit", "{\"id\":\"c" + u + "\",\"states\":1}");
            Api.Call("archives.size.item.add", "{}", "{\"id\":\"z" + u + "\",\"sizeid\":\"Z" + u + "\"}");
            Api.Call("archives.size.states.update", "{\"id\":\"z" + u + "\",\"states\":1}");
            Api.Call("archives.sizegroup.item.add", "{}", "{\"id\":\"g" + u + "\",\"code\":\"G" + u + "\",\"name\":\"组" + u + "\"}");
            // The second argument enrols size z+u in group g+u with size_help "H", the alias that
            // the merchant barcode uses after applying.
            Api.Call("archives.sizegroup.sizestates.update", "{\"id\":\"g" + u + "\",\"states\":1}", "{\"id\":\"z" + u + "\",\"size_help\":\"H\"}");
            Api.Call("archives.style.item.add", "{}", "{\"id\":\"" + u + "\",\"styleid\":\"S" + u + "\",\"s_name\":\"大衣\",\"brand_id\":\"b" + u + "\",\"st_year\":\"2024\",\"j_cost\":100,\"j_price\":200,\"x_price\":500}");
            // Colour and size are passed as JSON arrays encoded inside string fields, which is why
            // the escaping is doubled. The call links colour c+u, size z+u and report size group
            // g+u to style u, giving the style one colour row and one size row.
            Api.Call("archives.colorsize.sel.style.add", "{\"style_id\":\"" + u + "\",\"color\":\"[{\\\"color_id\\\":\\\"c" + u + "\\\"}]\",\"size\":\"[{\\\"size_id\\\":\\\"z" + u + "\\\"}]\",\"rptsizegrp_id\":\"g" + u + "\"}");
            // With enabled false the style's colour and size rows stay unenabled, and tests rely
            // on this to check refused state changes.
            if (!enabled) return;
            // Index 0 is the single colour row created above, and the next line uses the single
            // size row the same way; their ids are looked up because the API assigns them.
            Api.Call("archives.stylesubc.states.edit", "{\"id\":\"" + Api.Rows("archives.stylesubc.list.get", "{\"style_id\":\"" + u + "\"}")[0].GetString("id") + "\",\"states\":1,\"style_id\":\"" + u + "\",\"color_id\":\"c" + u + "\"}");
            Api.Call("archives.stylesubs.states.edit", "{\"id\":\"" + Api.Rows("archives.stylesubs.list.get", "{\"style_id\":\"" + u + "\"}")[0].GetString("id") + "\",\"states\":1,\"style_id\":\"" + u + "\",\"size_id\":\"z" + u + "\"}");
        }

        /// <summary>An applied style u with one SKU, whose id it returns.</summary>
        internal static string AppliedStyle(string u)
        {
            NewStyle(u);
            // Applying creates the b_clothing rows, so Sku finds an id only after this call.
            Api.Call("archives.style.item.apply", "{\"id\":\"" + u + "\"}");
            return Sku(u);
        }

        /// <summary>
        /// With one colour and one size the style has one SKU, so reading a single row is enough.
        /// </summary>
        internal static string Sku(string u)
        {
            using (DbBase db = new DbBase())
            {
                return db.QueryItem("select id from b_clothing where style_id = @u", new { u }).GetString("id");
            }
        }

        /// <summary>
        /// Joins each SKU to its barcode rows in b_clothingsub, so one SKU with two barcodes yields
        /// two rows.
        /// </summary>
        private static DbArray Skus(string u)
        {
            using (DbBase db = new DbBase())
            {
                return db.Query("select c.clothingid, c.oldclothing, s.tmid from b_clothing c join b_clothingsub s on s.code = c.id where c.style_id = @u", new { u });
            }
        }

        [Fact]
        public void A_style_is_added_as_a_draft_found_by_its_filters_and_kept_unique()
        {
            string u = Api.Unique();
            NewStyle(u, false);
            // A second style that reuses styleid S+u is refused even under a different id, and the
            // next add, which omits s_name, is refused too.
            Api.Refused("款式编码不能重复！", "archives.style.item.add", "{}", "{\"id\":\"x" + u + "\",\"styleid\":\"S" + u + "\",\"s_name\":\"x\"}");
            Api.Refused("款式名称不能为空！", "archives.style.item.add", "{}", "{\"id\":\"y" + u + "\",\"styleid\":\"T" + u + "\"}");

            // These filters match only this test's brand, the creating user '1' and its styleid,
            // so exactly one record is expected.
            string filters = "\"filter_brand\":\"b" + u + "\",\"filter_year\":\"2024\",\"filter_user\":\"1\",\"search_text\":\"S" + u + "\"";
            // filter_states 0 finds the draft, while filter_states 1 finds nothing, because
            // NewStyle(u, false) never enabled the style.
            var page = Api.Call("archives.style.page.get", "{\"filter_states\":0," + filters + "}");
            Assert.Equal(1, page.RecordCount);
            Assert.Equal("admin", page.Data.JsonToDbArray()[0].GetString("cr_name"));
            Assert.Empty(Api.Rows("archives.style.page.get", "{\"filter_states\":1," + filters + "}"));

            Api.Call("archives.style.item.edit", "{}", "{\"id\":\"" + u + "\",\"styleid\":\"S" + u + "\",\"s_name\":\"新大衣\",\"brand_id\":\"b" + u + "\"}");
            Assert.Equal("新大衣", Api.Call("archives.style.item.get", "{\"style_id\":\"" + u + "\"}").Data.JsonToDbObject().GetString("s_name"));
            // Both edits use look_id L; the row with looksub B is the one queried below, stamped
            // with the editing user's name.
            Api.Call("archives.styleattr.item.edit", "{}", "{\"style_id\":\"" + u + "\",\"look_id\":\"L\",\"looksub_id\":\"A\"}");
            Api.Call("archives.styleattr.item.edit", "{}", "{\"style_id\":\"" + u + "\",\"look_id\":\"L\",\"looksub_id\":\"B\"}");
            using (DbBase db = new DbBase())
            {
                Assert.Equal("admin", db.QueryItem("select update_name from b_styleattr where style_id = @u and looksub_id = 'B'", new { u }).GetString("update_name"));
            }
        }

        [Fact]
        public void A_style_takes_a_colour_and_a_size_once_each_and_drops_a_size_not_yet_used()
        {
            string u = Api.Unique();
            NewStyle(u, false);
            Api.Call("archives.color.item.add", "{}", "{\"id\":\"d" + u + "\",\"colorid\":\"D" + u + "\",\"colorname\":\"蓝\"}");
            Api.Call("archives.size.item.add", "{}", "{\"id\":\"y" + u + "\",\"sizeid\":\"Y" + u + "\"}");
            // Adding colour d+u and size y+u directly gives the style two colours and two sizes.
            Api.Call("archives.stylesubc.item.add", "{\"style_id\":\"" + u + "\",\"color_id\":\"d" + u + "\"}");
            Api.Call("archives.stylesubs.item.add", "{\"style_id\":\"" + u + "\",\"size_id\":\"y" + u + "\"}");
            // The repeated size add leaves a single y+u row, as the sorted list of exactly two
            // sizes shows.
            Api.Call("archives.stylesubs.item.add", "{\"style_id\":\"" + u + "\",\"size_id\":\"y" + u + "\"}");
            Assert.Equal(new[] { "c" + u, "d" + u }, Api.Rows("archives.stylesubc.list.get", "{\"style_id\":\"" + u + "\"}").Select(r => r.GetString("color_id")).OrderBy(c => c));
            var sizes = Api.Rows("archives.stylesubs.list.get", "{\"style_id\":\"" + u + "\"}");
            Assert.Equal(new[] { "y" + u, "z" + u }, sizes.Select(r => r.GetString("size_id")).OrderBy(s => s));

            // Deleting works by row id, which is found from the list; size y+u has never been
            // applied, so it can be removed.
            Api.Call("archives.stylesubs.item.del", "{\"id\":\"" + sizes.Single(r => r.GetString("size_id") == "y" + u).GetString("id") + "\"}");
            Assert.Equal("z" + u, Assert.Single(Api.Rows("archives.stylesubs.list.get", "{\"style_id\":\"" + u + "\"}")).GetString("size_id"));
            // A delete request without an id is refused.
            Api.Refused("尺码不能为空！", "archives.stylesubs.item.del", "{}");
        }

        [Fact]
        public void A_style_needs_enabled_colours_sizes_and_its_size_group_before_it_is_applied()
        {
            string u = Api.Unique();
            NewStyle(u, false);
            // Enabling is refused because NewStyle left the colour row unenabled.
            Api.Refused("没有设置颜色或款式颜色未启用！", "archives.style.states.edit", "{\"id\":\"" + u + "\",\"states\":1}");
            Assert.Single(Api.Rows("archives.sysstylesubc.list.get", "{\"style_id\":\"" + u + "\"}"));
            // The style id "x"+u names no style, so the size group filter alone supplies the
            // sizes, and z+u appears among them.
            Assert.Contains("z" + u, Api.Call("archives.colorsize.sel.list.get", "{\"style_id\":\"x" + u + "\",\"filter_sizegrp\":\"g" + u + "\"}").Data.JsonToDbObject().GetString("size"));

            // Batch apply selects styles by filters instead of by id; afterwards the style shows
            // up under filter_states 1.
            Api.Call("archives.style.list.apply", "{\"filter_apply\":1,\"filter_states\":0,\"filter_brand\":\"b" + u + "\",\"filter_year\":\"2024\"}");
            // The merchant barcode takes the size group's alias H, and both codes are barcodes.
            var skus = Skus(u);
            // With u = "7", oldclothing is "S7C7H" (styleid, colour code, size alias) on every
            // row, while the two barcodes are "S7C7H" and "S7C7Z7", the second using the size code
            // instead of the alias.
            Assert.All(skus, r => Assert.Equal("S" + u + "C" + u + "H", r.GetString("oldclothing")));
            Assert.Equal(new[] { "S" + u + "C" + u + "H", "S" + u + "C" + u + "Z" + u }, skus.Select(r => r.GetString("tmid")).OrderBy(t => t));
            Assert.Equal(1, Api.Rows("archives.style.page.get", "{\"filter_states\":1,\"filter_brand\":\"b" + u + "\"}").Count);
            // Once SKUs exist, changing the styleid is refused, and so is deleting an applied
            // colour row.
            Api.Refused("款号资料已生成，不允许修改款式编码！", "archives.style.item.edit", "{}", "{\"id\":\"" + u + "\",\"styleid\":\"N" + u + "\",\"s_name\":\"x\"}");
            Api.Refused("款式颜色已应用，不允许此操作！", "archives.stylesubc.item.del", "{\"id\":\"" + Api.Rows("archives.stylesubc.list.get", "{\"style_id\":\"" + u + "\"}")[0].GetString("id") + "\"}");
        }

        [Fact]
        public void Applying_a_style_makes_skus_and_barcodes_and_gives_the_user_the_style()
        {
            string u = Api.Unique();
            NewStyle(u);
            Api.Call("archives.style.states.edit", "{\"id\":\"" + u + "\",\"states\":1}");
            Api.Call("archives.style.item.apply", "{\"id\":\"" + u + "\"}");
            // Two rows are one SKU (one colour by one size) with its two barcodes.
            Assert.Equal(2, Skus(u).Count);
            using (DbBase db = new DbBase())
            {
                // Applying also records the style in plat_user_data for the user.
                Assert.True(db.ExistsSql("select 1 from plat_user_data where data_type = 'style' and data_id = @u", new { u }));
            }
            Assert.Contains("C" + u, Api.Call("archives.style.color.size.get", "{\"id\":\"" + u + "\"}").Data);

            // A stock of 3 in depot 'd' for every SKU blocks the business delete; once that stock
            // is removed, the later delete goes through.
            Api.Sql("insert into b_stock (depot_id, clothing_id, k_num) select 'd', id, 3 from b_clothing where style_id = @u", new { u });
            Api.Refused("款式已有库存或单据，不允许此操作！", "archives.style.item.bus.del", "{\"id\":\"" + u + "\"}");
            Api.Sql("delete from b_stock where depot_id = 'd'");
            // Deleting the only colour removes all its SKUs, after which the style itself can be
            // deleted and no longer appears under its brand.
            Api.Call("archives.style.item.color.del", "{\"style_id\":\"" + u + "\",\"color_id\":\"c" + u + "\"}");
            Assert.Empty(Skus(u));
            Api.Call("archives.style.item.bus.del", "{\"id\":\"" + u + "\"}");
            Assert.Empty(Api.Rows("archives.style.page.get", "{\"filter_brand\":\"b" + u + "\"}"));
        }

        [Fact]
        public void Prices_are_set_in_batch_by_brand_and_copied_down_to_the_skus()
        {
            string u = Api.Unique();
            AppliedStyle(u);
            // Lowering j_cost from the 100 set in NewStyle to 90 is what the price log later
            // shows.
            Api.Call("archives.style.price.edit", "{}", "{\"id\":\"" + u + "\",\"j_cost\":90,\"j_price\":200,\"x_price\":500}");
            // The asserted j_price of 225 equals the new j_cost 90 times filter_discount2 2.5.
            Api.Call("archives.style.price.batch", "{\"filter_discount2\":\"2.5\",\"filter_brand\":\"b" + u + "\"}");
            // This copies j_price into pj_price, which is checked on the b_clothing row as well.
            Api.Call("archives.style.price.topjprice.set", "{\"filter_brand\":\"b" + u + "\"}");

            var price = Assert.Single(Api.Rows("archives.style.price.getlist", "{\"filter_brand\":\"b" + u + "\"}"));
            Assert.Equal(225m, price.GetDecimal("j_price"));
            Assert.Equal(225m, price.GetDecimal("pj_price"));
            Assert.Equal("牌" + u, price.GetString("brand_name"));
            // A style list that names no existing style yields nothing, so the style filter
            // narrows the brand filter.
            Assert.Empty(Api.Rows("archives.style.price.getlist", "{\"filter_brand\":\"b" + u + "\",\"filter_style\":[\"x\"]}"));
            using (DbBase db = new DbBase())
            {
                Assert.Equal(225m, db.QueryItem("select pj_price from b_clothing where style_id = @u", new { u }).GetDecimal("pj_price"));
                var page = Api.Call("archives.style.price.page.data.get", "{\"filter_brand\":\"b" + u + "\"}");
                Assert.Equal(1, page.RecordCount);
            }

            // Style w never has its prices changed, so every log row found for both styles belongs
            // to S+u.
            string w = Api.Unique();
            NewStyle(w, false);
            string styles = "\"filter_style\":[\"" + u + "\",\"" + w + "\"]";
            // The window from yesterday to two days ahead surrounds the edits made today.
            string dates = "\"begdate\":\"" + System.DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd") + "\",\"enddate\":\"" + System.DateTime.Today.AddDays(2).ToString("yyyy-MM-dd") + "\"";
            // The log call returns a table name in Data, and that table is then queried directly.
            var log = Api.Query("select * from " + Api.Call("archives.style.price.editlog.data.get", "{" + dates + "," + styles + "}").Data);
            Assert.All(log, r => Assert.Equal("S" + u, r.GetString("styleid")));
            Assert.Contains(log, r => r.GetDecimal("old_jcost") == 100m && r.GetDecimal("new_jcost") == 90m && r.GetString("cr_name") == "admin");
            Assert.Contains(log, r => r.GetDecimal("new_pjprice") == 225m);
            // Without dates nothing is returned, while a search text together with dates finds the
            // rows.
            Assert.Empty(Api.Query("select * from " + Api.Call("archives.style.price.editlog.data.get", "{" + styles + "}").Data));
            Assert.NotEmpty(Api.Query("select * from " + Api.Call("archives.style.price.editlog.data.get", "{" + dates + ",\"filter_search\":\"S" + u + "\"}").Data));
        }

        [Fact]
        public void Style_images_are_stored_by_slot_and_cached()
        {
            string u = Api.Unique();
            AppliedStyle(u);
            // The "_2" suffix on the styleid selects image slot 2, and a colour image is keyed by
            // styleid plus colour code. A styleid that matches no style returns Tag 0 instead of
            // 1001.
            Assert.Equal(1001, Api.Call("archives.style.imageurl.update", "{\"styleid\":\"S" + u + "_2\",\"imageurl\":\"i2\"}").Tag);
            Assert.Equal(1001, Api.Call("archives.style.colorimg.editurl", "{\"styleid\":\"S" + u + "C" + u + "\",\"imageurl\":\"ic\"}").Tag);
            Assert.Equal(0, Api.Call("archives.style.imageurl.update", "{\"styleid\":\"Q" + u + "\",\"imageurl\":\"i\"}").Tag);
            using (DbBase db = new DbBase())
            {
                Assert.Equal("i2", db.QueryItem("select image_url from b_styleimage where style_id = @u and image_index = 2", new { u }).GetString("image_url"));
            }
            // The same URL is cached in Redis under a key built from the base database name and
            // "style_image_" plus the slotted styleid.
            Assert.Equal("i2", new RedisHelper().GetString("cloudstore.system.params:database." + CloudHelper.BaseDB() + ".style:style_image_S" + u + "_2"));
        }
    
        [Fact]
        public void A_colour_split_makes_the_new_colour_skus_and_posts_its_price_bills_once()
        {
            string u = Api.Unique();
            AppliedStyle(u);
            // The new colour n+u (code N+u) gets x_price 399 by SQL, and the merchant and depot
            // d+u added next are where the price rows and bill are checked.
            Api.Call("archives.color.item.add", "{}", "{\"id\":\"n" + u + "\",\"colorid\":\"N" + u + "\",\"colorname\":\"红A\"}");
            Api.Sql("update b_color set x_price = 399 where id = @id", new { id = "n" + u });
            Api.Sql("insert into b_merchant (id, parentid) values (@m, '1'); insert into b_depot (id, merchant_id) values (@d, @m)", new { m = "m" + u, d = "d" + u });
            string subc = Api.Rows("archives.stylesubc.list.get", "{\"style_id\":\"" + u + "\"}")[0].GetString("id");
            // The request is left unclosed so that each call can append its own fields.
            string split = "{\"style_id\":\"" + u + "\",\"subc_id\":\"" + subc + "\",\"colorid\":\"N" + u + "\",\"x_price\":399";

            // Before any save, the preview lists exactly one row, the new colour, with its
            // pre-save status.
            Assert.Equal("新增", Assert.Single(Api.Rows("archives.stylesubc.breakcolor.get", "{}", split + "}")).GetString("status"));
            Assert.True(Api.Call("archives.stylesubc.breakcolor.save", "{}", split + ",\"addRetail\":\"1\",\"addSell\":\"1\"}").Success);
            // A second save with addRetail and addSell set to 0 follows. Exactly one price row per
            // d_type below shows that the first save's entries are not repeated.
            Api.Call("archives.stylesubc.breakcolor.save", "{}", split + ",\"addRetail\":\"0\",\"addSell\":\"0\"}");

            Assert.Equal("已生成", Assert.Single(Api.Rows("archives.stylesubc.breakcolor.get", "{}", split + "}")).GetString("status"));
            // The style now has two colour rows, while sysstylesubc still lists one.
            Assert.Equal(2, Api.Rows("archives.stylesubc.list.get", "{\"style_id\":\"" + u + "\"}").Count);
            Assert.Single(Api.Rows("archives.sysstylesubc.list.get", "{\"style_id\":\"" + u + "\"}"));
            using (DbBase db = new DbBase())
            {
                var prices = db.Query("select d_type, s_price from s_followpricesty where depot_id = @d order by d_type", new { d = "d" + u });
                // d_type 0 and 1 appear once each, both at the colour's 399, and the depot's
                // retail follow bill code starts with "RJ1-".
                Assert.Equal(new[] { 0, 1 }, prices.Select(r => r.GetInt32("d_type")));
                Assert.All(prices, r => Assert.Equal(399m, r.GetDecimal("s_price")));
                Assert.StartsWith("RJ1-", db.QueryItem("select b.code from u_retailpricefollow b join u_retailpricefollowdpt d on d.code = b.id where d.depot_id = @d", new { d = "d" + u }).GetString("code"));
            }
        }
    }
}
