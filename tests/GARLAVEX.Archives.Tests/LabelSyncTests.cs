/*
 * Integration tests drive the label and e-commerce sync endpoints through Api.Call with JSON
 * argument strings, then read the database with Api.Query and Api.Sql to check what those
 * endpoints wrote. Each test keys its rows on a fresh value from Api.Unique or Api.NumericId.
 * StyleTests.AppliedStyle(u) sets up the style and returns the SKU id used in the checks. The
 * label test passes the table name from a first listing back into a second listing, and the print
 * test runs the listing before it adds print records.
 */
using System.Linq;
using Cloud.Public;
using Xunit;

namespace GARLAVEX.Archives.Tests
{
    public class LabelSyncTests
    {
        [Fact]
        public void Label_details_are_listed_through_a_kept_table_and_edited_by_field()
        {
            string u = Api.Unique();
            string sku = StyleTests.AppliedStyle(u);
            // The first listing for the style must give exactly one record, and its MessageInfo is
            // kept so it can be passed back as temptable in the second listing.
            var first = Api.Call("business.labeldetail.files.get", "{\"filter_style\":[\"" + u + "\"],\"sizeid\":\"false\",\"pageindex\":1}");
            Assert.Equal(1, first.RecordCount);
            // Both the single edit and the batch edit take the column name in zd and the new value
            // in zdvalue. The batch form sends clothing_id with a trailing comma after the one
            // SKU.
            Api.Call("business.labeldetail.files.edit", "{}", "{\"zd\":\"label_1\",\"zdvalue\":\"棉\",\"clothing_id\":\"" + sku + "\"}");
            Api.Call("business.labeldetail.files.batch.edit", "{}", "{\"zd\":\"label_2\",\"zdvalue\":\"XL\",\"clothing_id\":\"" + sku + ",\"}");

            // Passing the kept name as temptable must give back the same name. The two edits are
            // then read straight from b_clothing_tmlabel: label_1 comes from the single edit and
            // label_2 from the batch edit.
            var again = Api.Call("business.labeldetail.files.get", "{\"filter_style\":[\"" + u + "\"],\"sizeid\":\"false\",\"pageindex\":1,\"temptable\":\"" + first.MessageInfo + "\"}");
            Assert.Equal(first.MessageInfo, again.MessageInfo);
            var label = Assert.Single(Api.Query("select label_1, label_2 from b_clothing_tmlabel where clothing_id = @sku", new { sku }));
            Assert.Equal("棉", label.GetString("label_1"));
            Assert.Equal("XL", label.GetString("label_2"));

            // A first request with a table of SKUs lists just those SKUs.
            Api.Sql("create table tempdb.lab_" + u + " (clothing_id varchar(50)); insert into tempdb.lab_" + u + " values (@sku)", new { sku });
            // The SKU table sits in tempdb under a name built from u, and it is dropped before the
            // count is asserted, so a failing assert doesn't leave it behind.
            var listed = Api.Call("business.labeldetail.files.get", "{\"tablename\":\"tempdb.lab_" + u + "\",\"sizeid\":\"false\",\"pageindex\":1}");
            Api.Sql("drop table tempdb.lab_" + u);
            Assert.Equal(1, listed.RecordCount);
        }

        [Fact]
        public void Print_records_number_each_label_and_skip_sizes_without_a_sku()
        {
            string u = Api.Unique();
            string sku = StyleTests.AppliedStyle(u);
            Api.Call("business.labeldetail.files.get", "{\"filter_style\":[\"" + u + "\"],\"sizeid\":\"false\",\"pageindex\":1}");
            // dt is a JSON array carried as a string inside the outer JSON, so its quotes are
            // escaped twice. Its one row holds 2 under the key Z+u and 3 under nosize.
            string dt = "[{\\\"color_id\\\":\\\"c" + u + "\\\",\\\"colorid\\\":\\\"C" + u + "\\\",\\\"colorname\\\":\\\"红\\\",\\\"Z" + u + "\\\":2,\\\"nosize\\\":3}]";
            // The first add returns tm_label_1 in Data. The second, identical add shows that
            // numbering carries on across calls instead of starting again.
            Assert.Equal("tm_label_1", Api.Call("business.labeldetail.prnstylelabsub.add", "{}", "{\"styleid\":\"S" + u + "\",\"dt\":\"" + dt + "\"}").Data);
            Api.Call("business.labeldetail.prnstylelabsub.add", "{}", "{\"styleid\":\"S" + u + "\",\"dt\":\"" + dt + "\"}");

            // The expected tmid prefix joins the style, colour and size codes. For example, with u
            // = "ab" the prefix is SabCabZab, and the second label's tmid is SabCabZab0002.
            string clothingid = "S" + u + "C" + u + "Z" + u;
            var records = Api.Query("select tmid from garlavex_label.tm_style_label_records where clothing_id = @sku order by tmid", new { sku });
            // Two adds with 2 under Z+u give exactly the tmids 0001 to 0004, and the 3 under
            // nosize adds none. Distinct lets one tmid show up in several record rows.
            Assert.Equal(Enumerable.Range(1, 4).Select(i => clothingid + i.ToString("0000")), records.Select(r => r.GetString("tmid")).Distinct());
            // max_number is 4 after the two adds, the highest sequence handed out.
            Assert.Equal(4, Assert.Single(Api.Query("select max_number from garlavex_label.tm_clothing_list where clothing_id = @sku", new { sku })).GetInt32("max_number"));
        }

        [Fact]
        public void Styles_are_excluded_from_bi_sync_and_flagged_for_e_commerce_by_selection()
        {
            string u = Api.NumericId();
            StyleTests.AppliedStyle(u);
            // list.add with a style filter sets by_notbi_sync to 1, and the same call with del:1
            // sets it back to 0.
            Api.Call("archives.styleach.admin.list.add", "{\"filter_style\":[\"" + u + "\"]}");
            Assert.Equal(1, Api.Query("select by_notbi_sync from b_style where id = @u", new { u })[0].GetInt32("by_notbi_sync"));
            // data.get returns a table name in Data, and that name must begin with tempdb.
            Assert.StartsWith("tempdb.", Api.Call("archives.styleach.admin.data.get", "{\"filter_style\":[\"" + u + "\"]}").Data);
            Api.Call("archives.styleach.admin.list.add", "{\"filter_style\":[\"" + u + "\"],\"del\":1}");
            Assert.Equal(0, Api.Query("select by_notbi_sync from b_style where id = @u", new { u })[0].GetInt32("by_notbi_sync"));

            // sync.edit writes st_ec into the column named by field_name when that is st_ec2. For
            // ec_next_set the test checks stock_share_flag instead, which follows st_ec both ways:
            // 1, then 0.
            Api.Call("archives.stylesyncecset.sync.edit", "{\"filter_style\":[\"" + u + "\"]}", "{\"field_name\":\"st_ec2\",\"st_ec\":1}");
            Assert.Equal(1, Api.Query("select st_ec2 from b_style where id = @u", new { u })[0].GetInt32("st_ec2"));
            Api.Call("archives.stylesyncecset.sync.edit", "{\"filter_style\":[\"" + u + "\"]}", "{\"field_name\":\"ec_next_set\",\"st_ec\":1}");
            Assert.Equal(1, Api.Query("select stock_share_flag from b_style where id = @u", new { u })[0].GetInt32("stock_share_flag"));
            Api.Call("archives.stylesyncecset.sync.edit", "{\"filter_style\":[\"" + u + "\"]}", "{\"field_name\":\"ec_next_set\",\"st_ec\":0}");
            Assert.Equal(0, Api.Query("select stock_share_flag from b_style where id = @u", new { u })[0].GetInt32("stock_share_flag"));
        }

        [Fact]
        public void Styles_and_depots_join_next_sync_through_a_temp_table()
        {
            string u = Api.Unique();
            StyleTests.AppliedStyle(u);
            string depot = Api.NumericId();
            Api.Sql("insert into b_depot (id, depotid, s_name, states) values (@d, @d, '店', 1)", new { d = depot });
            // The depot form of sync.edit takes filter_depot and sets the depot's stock_share_flag
            // to 1.
            Api.Call("archives.depotsyncecset.sync.edit", "{\"filter_depot\":[\"" + depot + "\"]}", "{\"field_name\":\"ec_next_set\",\"st_ec\":1}");
            Assert.Equal(1, Api.Query("select stock_share_flag from b_depot where id = @d", new { d = depot })[0].GetInt32("stock_share_flag"));
            // items is itself a JSON string of id objects, so its quotes are escaped. flag 1 sets
            // both ec_next_set and stock_share_flag on the style to 1.
            Api.Call("archives.style.next.sync", "{\"flag\":\"1\",\"items\":\"[{\\\"id\\\":\\\"" + u + "\\\"}]\"}");
            var style = Api.Query("select ec_next_set, stock_share_flag from b_style where id = @u", new { u })[0];
            Assert.Equal(1, style.GetInt32("ec_next_set"));
            Assert.Equal(1, style.GetInt32("stock_share_flag"));

            // With flag1 = 1 and flag2 = 0, the depot ends with ec_next_set 1 and ec_next_stock 0.
            // The retail call with flag 1 sets no_retail_next to 1, and flag 2 sets it back to 0.
            Api.Call("archives.depot.next.sync", "{\"flag1\":\"1\",\"flag2\":\"0\",\"items\":\"[{\\\"id\\\":\\\"" + depot + "\\\"}]\"}");
            Api.Call("archives.depotretail.next.sync", "{\"flag\":\"1\",\"items\":\"[{\\\"id\\\":\\\"" + depot + "\\\"}]\"}");
            var row = Api.Query("select ec_next_set, ec_next_stock, no_retail_next from b_depot where id = @d", new { d = depot })[0];
            Assert.Equal(1, row.GetInt32("ec_next_set"));
            Assert.Equal(0, row.GetInt32("ec_next_stock"));
            Assert.Equal(1, row.GetInt32("no_retail_next"));
            Api.Call("archives.depotretail.next.sync", "{\"flag\":\"2\",\"items\":\"[{\\\"id\\\":\\\"" + depot + "\\\"}]\"}");
            Assert.Equal(0, Api.Query("select no_retail_next from b_depot where id = @d", new { d = depot })[0].GetInt32("no_retail_next"));
        }
    }
}
