/*
 * Tests settlement parties, their depots, staff and settlement parameters through the API. Each
 * test starts from NewMerchant, which makes party "m"+u with two depots. Depot reads the b_depot
 * row directly to check what the API wrote, including lock dates and paramjson. Some setup that
 * another job would do, such as the party's lock date or enabling depots, is written with Api.Sql.
 */
using System.Linq;
using Cloud.Public;
using Xunit;

namespace GARLAVEX.Archives.Tests
{
    public class DepotMerchantTests
    {
        /// <summary>Settlement party "m"+u with depots "a"+u and "b"+u.</summary>
        private static void NewMerchant(string u)
        {
            Api.Call("archives.merchant.item.add", "{}", "{\"id\":\"m" + u + "\",\"merchantid\":\"M" + u + "\",\"s_name\":\"总部" + u + "\",\"m_type\":0,\"s_type\":0}");
            Api.Call("archives.depot.item.add", "{}", "{\"id\":\"a" + u + "\",\"depotid\":\"A" + u + "\",\"s_name\":\"一店\",\"merchant_id\":\"m" + u + "\",\"d_type\":0}");
            Api.Call("archives.depot.item.add", "{}", "{\"id\":\"b" + u + "\",\"depotid\":\"B" + u + "\",\"s_name\":\"二店\",\"merchant_id\":\"m" + u + "\",\"d_type\":1}");
        }

        /// <summary>
        /// Reads the whole b_depot row on its own connection, which is disposed before the row is
        /// returned.
        /// </summary>
        private static DbObject Depot(string id)
        {
            using (DbBase db = new DbBase())
            {
                return db.QueryItem("select * from b_depot where id = @id", new { id });
            }
        }

        [Fact]
        public void Depots_are_kept_unique_listed_by_settlement_party_and_enabled()
        {
            string u = Api.Unique();
            NewMerchant(u);
            // A repeated depot number is refused, and so is a depot without merchant_id.
            Api.Refused("仓店编号不能重复！", "archives.depot.item.add", "{}", "{\"id\":\"x" + u + "\",\"depotid\":\"A" + u + "\",\"s_name\":\"x\",\"merchant_id\":\"m" + u + "\"}");
            Api.Refused("上级结算方不能为空！", "archives.depot.item.add", "{}", "{\"id\":\"y" + u + "\",\"depotid\":\"Y" + u + "\",\"s_name\":\"x\"}");
            Api.Call("archives.depot.item.edit", "{}", "{\"id\":\"a" + u + "\",\"depotid\":\"A" + u + "\",\"s_name\":\"一店A\",\"merchant_id\":\"m" + u + "\",\"d_type\":0,\"p_max_kc_num\":100}");
            Api.Call("archives.depot.states.edit", "{\"id\":\"a" + u + "\",\"states\":1}");

            // The party's depots are listed in the order A then B.
            Assert.Equal(new[] { "A" + u, "B" + u }, Api.Rows("archives.depot.list.get", "{\"id\":\"m" + u + "\"}").Select(r => r.GetString("depotid")));
            Assert.Equal(1, Depot("a" + u).GetInt32("states"));
            Assert.Equal("B" + u, Assert.Single(Api.Rows("archives.depot.page.get", "{\"filter_data\":1,\"filter_search_text\":\"B" + u + "\"}")).GetString("depotid"));
            // With filter_depot, the page call's Data is SQL text, which Api.Query runs to get the
            // one depot.
            Assert.Equal("a" + u, Assert.Single(Api.Query(Api.Call("archives.depot.page.get", "{\"filter_depot\":[\"a" + u + "\"]}").Data)).GetString("id"));
            using (DbBase db = new DbBase())
            {
                Assert.Equal(100, db.QueryItem("select p_max_kc_num from b_depot_params where depot_id = @id", new { id = "a" + u }).GetInt32("p_max_kc_num"));
            }
            // The id "z"+u was never created, so its state change is refused.
            Api.Refused("店铺资料已删除，不允许此操作！", "archives.depot.states.edit", "{\"id\":\"z" + u + "\",\"states\":1}");
        }

        [Fact]
        public void Depot_account_dates_lock_only_after_the_settlement_party()
        {
            string u = Api.Unique();
            NewMerchant(u);
            Api.Call("archives.depot.zmlockdate.list.set", "{\"filter_date\":\"2026-01-31\"}", "[{\"id\":\"a" + u + "\"},{\"id\":\"b" + u + "\"}]");
            Assert.Equal("2026-01-31 00:00:00", Depot("b" + u).GetString("zmlockdate"));

            Api.Sql("update b_merchant set zmlockdate = '2026-06-30' where id = @id", new { id = "m" + u });
            Api.Refused("A" + u + "[一店] 店铺锁账日期不能锁账到当前结算方之前！", "archives.depot.zmlockdate.item.set", "{}", "{\"id\":\"a" + u + "\",\"zmlockdate\":\"2026-02-28\"}");
            Api.Call("archives.depot.zmlockdate.item.set", "{}", "{\"id\":\"a" + u + "\",\"zmlockdate\":\"2026-07-31\"}");
            Assert.Equal("2026-07-31 00:00:00", Depot("a" + u).GetString("zmlockdate"));
        }

        [Fact]
        public void Depot_parameters_take_the_registered_defaults_and_typed_values()
        {
            string u = Api.Unique();
            NewMerchant(u);
            // Registering a field with default '30' makes it appear in the defaults that
            // default.get returns.
            Api.Sql("insert into s_depot_params_register (fieldname, defaultvalue) values (@f, '30')", new { f = "p" + u });
            Assert.Equal("30", Api.Call("archives.depot.params.default.get").Data.JsonToDbObject().GetString("p" + u));

            // Copies the registered defaults into the depot's paramjson.
            Api.Call("archives.depot.params.default.set", "{\"depot_id\":\"a" + u + "\"}");
            Assert.Equal("30", Depot("a" + u).GetString("paramjson").JsonToDbObject().GetString("p" + u));
            // With fieldtype 2, "45" is stored as a number and read back as 45L. Depot "b"+u was
            // not selected and stays without the key.
            Api.Call("archives.depot.params.batch.user.set", "{\"filter_depot\":[\"a" + u + "\"]}", "{\"key\":\"k" + u + "\",\"value\":\"45\",\"fieldtype\":2}");
            Assert.Equal(45L, Depot("a" + u).GetString("paramjson").JsonToDbObject().GetValue("k" + u));
            Assert.Null(Depot("b" + u).GetString("paramjson").JsonToDbObject().GetValue("k" + u));
            Api.Refused("店铺参数不能为空！", "archives.depot.params.batch.set", "{\"filter_params\":\"\"}");
            Api.Refused("店铺编号不能为空！", "archives.depot.params.default.set", "{}");
        }

        [Fact]
        public void Staff_codes_are_unique_numbered_per_depot_and_moves_are_recorded()
        {
            string u = Api.Unique();
            NewMerchant(u);
            // Enables both depots directly before the staff depot list is read.
            Api.Sql("update b_depot set states = 1 where merchant_id = @m", new { m = "m" + u });
            Assert.Contains(Api.Rows("archives.employe.depot.get", "{\"filter_depot\":[\"a" + u + "\"]}"), r => r.GetString("depot_id") == "a" + u);
            // With P1002007 on, the code is the depot's code and the next two-digit number.
            Api.WithParams(1002, "{\"P1002007\":true}", () =>
                Assert.Equal("A" + u + "01", Api.Call("archives.employe.item.add", "{}", "{\"id\":\"e" + u + "\",\"code\":\"\",\"name\":\"张三\",\"depot_id\":\"a" + u + "\"}").Data));
            // The code generated above then blocks another person from being given it.
            Api.Refused("营业员编号已经存在！", "archives.employe.item.add", "{}", "{\"id\":\"f" + u + "\",\"code\":\"A" + u + "01\",\"name\":\"李四\",\"depot_id\":\"a" + u + "\"}");
            Api.Call("archives.employe.item.edit", "{}", "{\"id\":\"e" + u + "\",\"code\":\"A" + u + "01\",\"name\":\"张三丰\",\"depot_id\":\"a" + u + "\"}");
            Assert.Equal("张三丰", Assert.Single(Api.Rows("archives.employe.page.get", "{\"filter_depot\":\"a" + u + "\",\"filter_search_text\":\"A" + u + "\"}")).GetString("name"));

            Api.Call("archives.employe.dpt.edit", "{\"id\":\"e" + u + "\",\"depot_id\":\"b" + u + "\"}");
            Api.Call("archives.employe.states.edit", "{\"id\":\"e" + u + "\",\"states\":-3}");
            using (DbBase db = new DbBase())
            {
                Assert.True(db.ExistsSql("select 1 from b_employedpt where code = @e and depot_id = @d", new { e = "e" + u, d = "b" + u }));
                Assert.Equal(-3, db.QueryItem("select states from b_employe where id = @e", new { e = "e" + u }).GetInt32("states"));
            }
        }

        [Fact]
        public void Settlement_parties_are_unique_and_disabling_one_disables_its_depots()
        {
            string u = Api.Unique();
            NewMerchant(u);
            Api.Refused("结算方编号不能重复！", "archives.merchant.item.add", "{}", "{\"id\":\"x" + u + "\",\"merchantid\":\"M" + u + "\",\"s_name\":\"x\",\"m_type\":0}");
            // A sub-party under "m"+u, which merchantsub.page.get then lists as the only child.
            Api.Call("archives.merchant.item.add", "{}", "{\"id\":\"s" + u + "\",\"merchantid\":\"S" + u + "\",\"s_name\":\"二级\",\"m_type\":51,\"s_type\":1,\"parentid\":\"m" + u + "\"}");
            Assert.Equal("s" + u, Assert.Single(Api.Rows("archives.merchantsub.page.get", "{\"id\":\"m" + u + "\"}")).GetString("id"));
            Assert.Single(Api.Rows("archives.merchant.page.get", "{\"filter_search_text\":\"M" + u + "\"}"));

            // With filter_depot_states -1, disabling the party also sets both its depots to -1.
            Api.Call("archives.merchant.states.edit", "{\"id\":\"m" + u + "\",\"states\":-1,\"filter_depot_states\":-1}");
            Assert.Equal(-1, Depot("a" + u).GetInt32("states"));
            Assert.Equal(-1, Depot("b" + u).GetInt32("states"));
        }

        [Fact]
        public void Settlement_parameters_are_saved_with_a_before_and_after_log()
        {
            string u = Api.Unique();
            NewMerchant(u);
            Api.Call("business.sellparams.item.save", "{}", "{\"id\":\"m" + u + "\",\"p_xysums\":1000,\"p_th_day\":7}");
            Assert.Equal(1000m, Assert.Single(Api.Rows("business.sellparams.list.get", "{\"filter_search_text\":\"M" + u + "\"}")).GetDecimal("p_xysums"));
            Api.Call("business.sellparams.discount.log.save", "{\"oldvalue\":\"{\\\"id\\\":\\\"m" + u + "\\\",\\\"p_th_day\\\":7,\\\"p_xysums\\\":1000}\",\"newvalue\":\"{\\\"id\\\":\\\"m" + u + "\\\",\\\"p_th_day\\\":9,\\\"p_xysums\\\":1200,\\\"p_fhdate\\\":\\\"2026-12-01\\\"}\",\"comment\":\"改\"}");

            // Ordering by d_type puts the before row first, matching the names and amounts
            // expected next.
            var log = Api.Rows("business.sellparams.editlog.get", "{\"merchant_id\":\"m" + u + "\"}").OrderBy(r => r.GetInt32("d_type")).ToList();
            Assert.Equal(new[] { "修改前", "修改后" }, log.Select(r => r.GetString("d_type_name")));
            Assert.Equal(new[] { 1000m, 1200m }, log.Select(r => r.GetDecimal("p_xysums")));
            Assert.StartsWith("2026-12-01", log[1].GetString("p_fhdate"));
        }

        [Fact]
        public void Brand_discounts_are_inserted_then_updated_with_history()
        {
            string u = Api.Unique();
            NewMerchant(u);
            StyleTests.NewStyle(u, false);
            // The prefix is left open so each save can append its own p_dh_dis value and the
            // closing brace.
            string discount = "{\"id\":\"d" + u + "\",\"code\":\"m" + u + "\",\"brand_id\":\"b" + u + "\",\"p_dh_dis\":";
            Api.Call("business.sellparams.discount.item.save", "{}", discount + "0.8}");
            // A second save with the same id updates the row, leaving 0.7 and update_name "admin".
            Api.Call("business.sellparams.discount.item.save", "{}", discount + "0.7}");

            var row = Api.Rows("business.sellparams.discount.get", "{\"code\":\"m" + u + "\"}").Single(r => r.GetString("brand_id") == "b" + u);
            Assert.Equal(0.7m, row.GetDecimal("p_dh_dis"));
            Assert.Equal("admin", row.GetString("update_name"));
            using (DbBase db = new DbBase())
            {
                // The insert and the update together leave three rows in b_merchantdis_log for the
                // party.
                Assert.Equal(3, db.Query("select opttype from b_merchantdis_log where code = @m", new { m = "m" + u }).Count);
            }
        }
    }
}
