/*
 * Exercises the barcode and coding-scheme APIs end to end through Api.Call against the shared
 * database. It covers trace codes built from a configured prefix, barcode cross-references and old
 * item numbers, coding-scheme layers with colour systems and price bands, style flags, tag labels
 * and pairing cards. Each test makes its own rows under a fresh Api.Unique suffix, building styles
 * through StyleTests. Tests that change a shared parameter row or whole tables wrap their work in
 * Api.WithParams or Api.Keeping, so those are put back even when an assertion fails.
 */
using System;
using System.Linq;
using Cloud.Public;
using Xunit;

namespace GARLAVEX.Archives.Tests
{
    public class BarcodeCodingTests
    {
        /// <summary>
        /// Builds the style through StyleTests.AppliedStyle but discards its result. It rebuilds
        /// the clothing id the tests look up from the suffix alone; for u = "ab" it returns
        /// "SabCabZab".
        /// </summary>
        private static string AppliedStyle(string u)
        {
            StyleTests.AppliedStyle(u);
            return "S" + u + "C" + u + "Z" + u;
        }

        [Fact]
        public void Trace_codes_take_the_prefix_a_serial_and_a_check_digit_up_to_the_highest_serial()
        {
            string u = Api.Unique();
            string sku = AppliedStyle(u);
            int prefix = 10000000 + new Random().Next(89999999);
            // Row 1001 is saved first and restored after the lambda. Setting P1001012 to 0 is the
            // case the first add must be refused on.
            Api.WithParams(1001, "{\"P1001010\":" + prefix + ",\"P1001012\":0}", () =>
            {
                // This refusal comes back in the result, with Success false and MessageInfo set,
                // rather than as a ResultException. That is why Api.Call is used here instead of
                // Api.Refused.
                var refused = Api.Call("archives.clothingth.item.add", "{}", "{\"mqzd\":0}");
                Assert.False(refused.Success);
                Assert.Equal("当前最大序号超出支持最大序号！", refused.MessageInfo);

                // SetParams merges only P1001012 into the row, so the prefix set above stays. With
                // 9999 the same add goes through.
                Api.SetParams(1001, "{\"P1001012\":9999}");
                Api.Call("archives.clothingth.item.add", "{}", "{\"mqzd\":0}");
                string code = Api.Rows("archives.clothingth.list.get", "{\"filter_style\":[\"" + u + "\"]}").Single(r => r.GetString("clothingid") == sku).GetString("th_code");
                Assert.Equal(13, code.Length);
                Assert.StartsWith(prefix.ToString(), code);
                // Turns each character into its digit value, so "0" becomes 0 and "7" becomes 7.
                int[] d = code.Select(c => c - '0').ToArray();
                int odd = 0, even = 0;
                // Sums the first 12 digits: indices 0, 2, ..., 10 go to odd with weight 1, and
                // indices 1, 3, ..., 11 go to even with weight 3.
                for (int i = 0; i < 12; i++) { if (i % 2 == 0) odd += d[i]; else even += d[i]; }
                // EAN-13 check digit rule. A weighted sum of 87 gives (10 - 7) % 10 = 3, and a sum
                // of 90 gives (10 - 0) % 10 = 0.
                Assert.Equal((10 - (odd + even * 3) % 10) % 10, d[12]);

                // The prefix is random, so this count covers only codes issued under it in this
                // run. It comes back as text and is parsed below.
                string count = Api.Query("select count(1) as n from b_clothing_th where th_code like @p", new { p = prefix + "%" })[0].GetString("n");
                // Pads the count to four digits, so a count of 1 gives the prefix followed by
                // "0001", the code at the highest serial used.
                string v = Api.Unique(), last = prefix + int.Parse(count).ToString("0000");
                StyleTests.AppliedStyle(v);
                // With mqzd equal to the count, the delete returns no data. With one less, the
                // returned data holds the code at serial count; for a count of 1, mqzd is 0 and
                // the data holds prefix + "0001".
                Assert.Null(Api.Call("archives.clothingth.item.del", "{\"filter_style\":[\"" + v + "\"]}", "{\"mqzd\":" + count + "}").Data);
                Assert.Contains(last, Api.Call("archives.clothingth.item.del", "{\"filter_style\":[\"" + v + "\"]}", "{\"mqzd\":" + (int.Parse(count) - 1) + "}").Data);
                Assert.Equal(count, Api.Call("archives.sysparams.list.edit", "{}", "{\"mqzd\":9}").Data);
                Assert.Contains("\"P1001011\":" + count, Api.Call("archives.enterprisegb.list.get").Data);
            });
        }

        [Fact]
        public void Barcode_cross_references_map_a_new_barcode_and_keep_system_barcodes()
        {
            string u = Api.Unique();
            string sku = AppliedStyle(u);
            // Maps the new barcode "X"+u to the SKU and expects exactly one returned row, carrying
            // the SKU as clothingid.
            var added = Assert.Single(Api.Rows("archives.clothingsub.item.add", "{\"clothing\":\"X" + u + "\",\"code\":\"" + sku + "\"}"));
            Assert.Equal(sku, added.GetString("clothingid"));
            // The same mapping a second time is refused as already existing.
            Api.Refused("设置的对照条码已经存在！", "archives.clothingsub.item.add", "{\"clothing\":\"X" + u + "\",\"code\":\"" + sku + "\"}");
            Api.Refused("系统条码不允许删除！", "archives.clothingsub.item.del", "{\"tmid\":\"" + sku + "\"}");
            Assert.Single(Api.Rows("archives.clothingsub.page.get", "{\"filter_search\":\"X" + u + "\",\"filter_states\":1}"));
            Api.Call("archives.clothingsub.item.del", "{\"tmid\":\"X" + u + "\"}");

            string id;
            using (DbBase db = new DbBase())
            {
                // oldcloth.item.edit takes the internal row id of b_clothing, not the clothing id,
                // so it is read straight from the table.
                id = db.QueryItem("select id from b_clothing where clothingid = @sku", new { sku }).GetString("id");
            }
            Api.Call("archives.clothing.oldcloth.item.edit", "{}", "{\"id\":\"" + id + "\",\"oldclothing\":\"O" + u + "\"}");
            // A different id with the same old item number is refused, so the duplicate check goes
            // by value across rows.
            Api.Refused("旧货号重复,不允许修改！", "archives.clothing.oldcloth.item.edit", "{}", "{\"id\":\"x\",\"oldclothing\":\"O" + u + "\"}");
            Assert.Single(Api.Rows("archives.clothingsub.page.get", "{\"filter_search\":\"O" + u + "\",\"filter_states\":2}"));
            var page = Api.Call("archives.clothing.data.page.get", "{\"pageindex\":1,\"filter_search\":\"" + sku + "\"}");
            Assert.Equal(1, page.RecordCount);
            Assert.Equal(1, Api.Call("archives.clothing.data.page.get", "{\"filter_style\":[\"" + u + "\"]}").RecordCount);
            // Every cross-reference row filtered by style u must carry styleid "S"+u, and nothing
            // else.
            Assert.Equal(new[] { "S" + u }, Api.Rows("archives.clothingsub.page.get", "{\"filter_style\":[\"" + u + "\"],\"pagesize\":100}").Select(r => r.GetString("styleid")).Distinct());
            using (DbBase db = new DbBase())
            {
                Assert.Equal("O" + u, Assert.Single(db.Query(page.Data, null)).GetString("oldclothing"));
            }
        }

        [Fact]
        public void Coding_scheme_layers_hold_nodes_and_colour_systems_with_their_colours()
        {
            string u = Api.Unique();
            StyleTests.NewStyle(u, false);
            Api.Sql("update b_color set st_colour = @s where id = @c", new { s = "系" + u, c = "c" + u });
            // Clearing with type "全部" empties the scheme that every test shares. b_stynumber and
            // b_stynum_code are therefore copied first and restored in any case.
            Api.Keeping(() =>
            {
                Api.Call("archives.codingscheme.stynumber.clear", "{}", "{\"type\":\"全部\"}");
                Api.Call("archives.codingscheme.stynumber.add", "{\"ceng\":\"品牌\",\"numtype\":\"1\",\"numjoin\":\"-1\",\"number\":\"3\",\"code\":\"1000\"}");
                Api.Call("archives.codingscheme.stynumber.routine.add", "{}", "{\"numtype\":1}");
                Assert.Equal(new[] { "品牌", "价格带", "色系", "颜色", "尺码组" }, Api.Rows("archives.stynumcode.load.get").Select(r => r.GetString("num_value")));

                // items is a JSON array written as a string inside the parameter JSON, hence the
                // doubled escaping.
                Api.Call("archives.codingscheme.stynumber.code.add", "{\"items\":\"[{\\\"cz_id\\\":\\\"b" + u + "\\\",\\\"num_value\\\":\\\"牌\\\"}]\"}", "{\"ceng\":\"品牌\",\"parent_id\":\"0\",\"numtype\":1}");
                // The brand node is the only root node (parent_id 0). Its row id becomes the
                // parent of the colour system added next.
                string brand = Assert.Single(Api.Rows("archives.codingscheme.stynumcode.get", "{}", "{\"look_code\":\"品牌\",\"parent_id\":\"0\"}")).GetString("id");
                Api.Call("archives.codingscheme.stynumber.code.add", "{\"items\":\"[{\\\"cz_id\\\":\\\"系" + u + "\\\",\\\"num_value\\\":\\\"系" + u + "\\\"}]\"}", "{\"ceng\":\"色系\",\"parent_id\":\"" + brand + "\",\"numtype\":7}");
                string system = Assert.Single(Api.Rows("archives.codingscheme.colorsystem.get")).GetString("id");
                Assert.Equal("c" + u, Assert.Single(Api.Rows("archives.codingscheme.color.get", "{\"id\":\"" + system + "\"}")).GetString("cz_id"));

                Api.Call("archives.codingscheme.colorsystem.del", "{\"id\":\"" + system + "\"}");
                Assert.Empty(Api.Rows("archives.codingscheme.colorsystem.get"));
                // Without an id, color.get is refused rather than returning all colours.
                Api.Refused("单据编号不能为空！", "archives.codingscheme.color.get", "{}");
            }, "b_stynumber", "b_stynum_code");
        }

        [Fact]
        public void Price_bands_hang_under_the_attribute_layer()
        {
            string u = Api.Unique();
            StyleTests.NewStyle(u, false);
            Api.Call("archives.looksub.item.add", "{}", "{\"id\":\"p" + u + "\",\"code\":\"1017\",\"lookid\":\"" + u + "\",\"name\":\"低价" + u + "\"}");
            Api.Keeping(() =>
            {
                Api.Call("archives.codingscheme.stynumber.clear", "{}", "{\"type\":\"全部\"}");
                Api.Call("archives.codingscheme.stynumber.add", "{\"ceng\":\"品牌\",\"numtype\":\"1\",\"numjoin\":\"-1\",\"number\":\"3\",\"code\":\"1000\"}");
                Api.Call("archives.codingscheme.stynumber.routine.add", "{}", "{\"numtype\":1}");
                Api.Call("archives.codingscheme.stynumber.code.add", "{\"items\":\"[{\\\"cz_id\\\":\\\"b" + u + "\\\",\\\"num_value\\\":\\\"牌\\\"}]\"}", "{\"ceng\":\"品牌\",\"parent_id\":\"0\",\"numtype\":1}");
                // Unlike the colour system in the previous test, the parent here is given as the
                // brand's cz_id "b"+u, not its node id.
                Api.Call("archives.codingscheme.stynumber.code.add", "{\"items\":\"[{\\\"cz_id\\\":\\\"p" + u + "\\\",\\\"num_value\\\":\\\"低价" + u + "\\\"}]\"}", "{\"ceng\":\"价格带\",\"parent_id\":\"b" + u + "\",\"numtype\":101}");

                // With num_type 2 and parent "b"+u, the price band is the single child listed, and
                // style.load.get lists only the brand layer.
                Assert.Equal("低价" + u, Assert.Single(Api.Rows("archives.stynumcode.style.sub.load.get", "{}", "{\"num_type\":2,\"parent_id\":\"b" + u + "\"}")).GetString("s_name"));
                Assert.Equal("品牌", Assert.Single(Api.Rows("archives.stynumcode.style.load.get")).GetString("num_value"));
                Api.Call("archives.codingscheme.stynumber.add", "{\"ceng\":\"年份\",\"numtype\":\"2\",\"numjoin\":\"-1\",\"number\":\"2\",\"code\":\"1001\"}");
                Api.Call("archives.codingscheme.stynumber.routine.add", "{}", "{\"numtype\":2}");
                // After a second layer with numtype 2 is added and routine.add runs again,
                // sub.load.get with num_type 2 no longer lists the price band.
                Assert.DoesNotContain(Api.Rows("archives.stynumcode.sub.load.get", "{}", "{\"num_type\":2}"), r => r.GetString("s_name") == "低价" + u);
                // style.del looks a layer up by its name in num_join. An unknown name is refused,
                // and deleting the brand layer also empties its price bands.
                Api.Refused("该款式属性未设置编码层数！", "archives.stynumcode.style.del", "{}", "{\"num_join\":\"x\"}");
                Api.Call("archives.stynumcode.style.del", "{}", "{\"num_join\":\"品牌\"}");
                Assert.Empty(Api.Rows("archives.stynumcode.style.sub.load.get", "{}", "{\"num_type\":2,\"parent_id\":\"b" + u + "\"}"));
            }, "b_stynumber", "b_stynum_code");
        }

        [Fact]
        public void Styles_are_flagged_as_operating_materials_and_non_returnable_by_selection()
        {
            string u = Api.Unique();
            StyleTests.NewStyle(u, false);
            string selection = "{\"filter_style\":[\"" + u + "\"]";
            Api.Call("archvie.style.number.list.add", selection + "}");
            Api.Call("archives.styleth.list.add", selection + "}");
            Assert.Contains(Api.Rows("archives.style.number.page.get", "{\"pagesize\":1000}"), r => r.GetString("id") == u);
            Assert.Single(Api.Rows("archives.styleth.page.get", "{\"filter_searchtext\":\"S" + u + "\"}"));

            Api.Call("archvie.style.number.list.del", selection + "}");
            // Calling the same add with filter_remove 1 takes the style out of the list instead of
            // adding it.
            Api.Call("archives.styleth.list.add", selection + ",\"filter_remove\":1}");
            Assert.DoesNotContain(Api.Rows("archives.style.number.page.get", "{\"pagesize\":1000}"), r => r.GetString("id") == u);
            Assert.Empty(Api.Rows("archives.styleth.page.get", "{\"filter_searchtext\":\"S" + u + "\"}"));
        }

        [Fact]
        public void Tag_labels_are_saved_per_style_and_copied_to_its_skus()
        {
            string u = Api.Unique();
            string sku = AppliedStyle(u);
            // fields.init and item.edit change the shared field settings in b_style_tmlabelset, so
            // that table is restored afterwards.
            Api.Keeping(() =>
            {
                Api.Call("archives.styletmlabel.fields.init");
                Api.Call("archives.styletmlabel.list.save", "{}", "[{\"id\":\"" + u + "\",\"label_1\":\"羊毛\"}]");
                Assert.Equal("羊毛", Api.Call("archives.styletmlabel.item.get", "{}", "{\"style_id\":\"" + u + "\"}").Data.JsonToDbObject().GetString("label_1"));
                // A style with no saved labels gives the text "{}", not null.
                Assert.Equal("{}", Api.Call("archives.styletmlabel.item.get", "{}", "{\"style_id\":\"x" + u + "\"}").Data);
                Api.Call("archives.style.label.tocloth.set", "{}", "[{\"id\":\"" + u + "\"}]");
                using (DbBase db = new DbBase())
                {
                    Assert.Equal("羊毛", db.QueryItem("select t.label_1 from b_clothing_tmlabel t join b_clothing c on c.id = t.clothing_id where c.clothingid = @sku", new { sku }).GetString("label_1"));
                    string first = db.QueryItem("select id from b_style_tmlabelset where boxid = 1", null).GetString("id");
                    string second = db.QueryItem("select id from b_style_tmlabelset where boxid = 2", null).GetString("id");
                    Api.Call("archives.styletmlabel.item.edit", "{}", "{\"id\":\"" + first + "\",\"fieldlabel\":\"面" + u + "\",\"states\":1}");
                    // Field titles must be unique across fields: the title just given to box 1 is
                    // refused for box 2.
                    Api.Refused("字段标题重复！", "archives.styletmlabel.item.edit", "{}", "{\"id\":\"" + second + "\",\"fieldlabel\":\"面" + u + "\"}");
                }
            }, "b_style_tmlabelset");
        }

        [Fact]
        public void Pairing_cards_pair_style_colours_and_keep_enabled_pairs()
        {
            string u = Api.Unique();
            StyleTests.NewStyle(u, false);
            string selection = "\"filter_style\":[\"" + u + "\"]";
            Api.Call("archives.stylematch.list.add", "{" + selection + "}");
            Api.Call("archives.stylematch.list.add", "{" + selection + "}");
            Assert.Single(Api.Rows("archives.stylematch.page.get", "{" + selection + "}"));

            Api.Call("archives.stylematch.item.add", "{\"id\":\"m" + u + "\"," + selection + "}");
            string pair = Assert.Single(Api.Rows("archives.stylematch.item.get", "{\"id\":\"m" + u + "\"}")).GetString("id");
            Api.Call("archives.stylematch.dpstates.edit", "{\"id\":\"" + pair + "\",\"states\":1}");
            Api.Call("archives.stylematch.style.del", "{\"id\":\"m" + u + "\",\"style_id\":\"" + u + "\"}");
            Assert.Single(Api.Rows("archives.stylematch.item.get", "{\"id\":\"m" + u + "\"}"));
            Api.Refused("主款式id不能为空！", "archives.stylematch.item.add", "{}");
        }
    }
}
