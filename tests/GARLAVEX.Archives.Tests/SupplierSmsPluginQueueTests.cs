/*
 * Integration tests cover supplier, SMS setting, form plugin and API queue records, each created
 * through the API and then checked through tables or list calls. Every test builds its ids and
 * codes from Api.Unique, so repeated runs do not collide with earlier rows.
 */
using System;
using System.Linq;
using Cloud.Public;
using Xunit;

namespace GARLAVEX.Archives.Tests
{
    public class SupplierSmsPluginQueueTests
    {
        [Fact]
        public void Suppliers_are_unique_by_code_and_enabling_gives_the_user_rights()
        {
            string u = Api.Unique();
            Api.Call("archives.supplier.item.add", "{}", "{\"id\":\"" + u + "\",\"supplierid\":\"SP" + u + "\",\"s_name\":\"甲" + u + "\"}");
            // Reusing supplierid SP+u under another id is refused.
            Api.Refused("供应商编号不能重复！", "archives.supplier.item.add", "{}", "{\"id\":\"x" + u + "\",\"supplierid\":\"SP" + u + "\"}");
            // Enabling makes the supplier visible under filter_states 1 and also records it in
            // plat_user_data for the user.
            Api.Call("archives.supplier.states.edit", "{\"id\":\"" + u + "\",\"states\":1}");

            var row = Assert.Single(Api.Rows("archives.supplier.page.get", "{\"filter_states\":1,\"filter_search_text\":\"甲" + u + "\"}"));
            Assert.Equal("admin", row.GetString("cr_name"));
            using (DbBase db = new DbBase())
            {
                Assert.True(db.ExistsSql("select 1 from plat_user_data where data_type = 'supplier' and data_id = @id", new { id = u }));
            }
        }

        [Fact]
        public void Sms_settings_and_their_parameters_are_kept_by_id()
        {
            string u = Api.Unique();
            // The add request carries no id, so the setting is found afterwards by its unique
            // accesskeyid.
            Api.Call("business.sms.param.item.add", "{}", "{\"d_type\":3,\"accesskeyid\":\"" + u + "\",\"signname\":\"G\"}");
            string id = Api.Rows("business.sms.param.item.get").Single(r => r.GetString("accesskeyid") == u).GetString("id");
            // Edit takes the id in params and the fields in the body, changing d_type from 3 to 1;
            // the d_type_name asserted later is the one for d_type 1.
            Api.Call("business.sms.param.item.edit", "{\"id\":\"" + id + "\"}", "{\"d_type\":1,\"accesskeyid\":\"" + u + "\",\"signname\":\"H\"}");
            // A parameter row is tied to its setting through code, and an add without code is
            // refused.
            Api.Call("business.sms.paramsub.item.add", "{\"code\":\"" + id + "\"}", "{\"param_name\":\"name\"}");
            Api.Refused("主表编号不能为空！", "business.sms.paramsub.item.add", "{}", "{\"param_name\":\"name\"}");

            var setting = Api.Rows("business.sms.param.item.get").Single(r => r.GetString("id") == id);
            Assert.Equal("充值", setting.GetString("d_type_name"));
            Assert.Equal("admin", setting.GetString("up_name"));
            Assert.Equal("name", Assert.Single(Api.Rows("business.sms.param.sub.get", "{\"id\":\"" + id + "\"}")).GetString("param_name"));

            // Deleting the setting also removes its parameter rows.
            Api.Call("business.sms.param.item.del", "{\"id\":\"" + id + "\"}");
            Assert.Empty(Api.Rows("business.sms.param.sub.get", "{\"id\":\"" + id + "\"}"));
        }

        [Fact]
        public void Plugin_menu_lists_enabled_buttons_and_each_state_change_drops_the_cache()
        {
            string u = Api.Unique();
            // The cached plugin button entry is removed first, so the first menu read is not
            // served from an earlier run's cache.
            new RedisHelper().Remove("cloudstore.system.params:database." + CloudHelper.BaseDB() + ".pluginmenus.buttons.1");
            Api.Call("archives.system.formplugin.item.add", "{}", "{\"id\":\"" + u + "\",\"formtype\":1,\"code\":\"B" + u + "\",\"name\":\"打印" + u + "\",\"button_type\":\"1\",\"param_url\":\"u\"}");
            Api.Refused("编号或名称不能重复！", "archives.system.formplugin.item.add", "{}", "{\"id\":\"x" + u + "\",\"formtype\":1,\"code\":\"B" + u + "\",\"name\":\"y\",\"button_type\":\"1\",\"param_url\":\"u\"}");
            // An add without param_url is refused.
            Api.Refused("插件地址不能为空！", "archives.system.formplugin.item.add", "{}", "{\"id\":\"y" + u + "\",\"code\":\"C\",\"name\":\"z\",\"button_type\":\"1\"}");
            Api.Call("archives.system.formplugin.item.add", "{}", "{\"id\":\"e" + u + "\",\"formtype\":1,\"code\":\"E" + u + "\",\"name\":\"导出" + u + "\",\"button_type\":\"1\",\"param_url\":\"u\"}");
            // Enabling the other plugin e+u must not list u, which has not been enabled yet. Once
            // u is enabled it appears, and states -1 removes it again, so the menu follows each
            // change.
            Api.Call("archives.system.formplugin.states.edit", "{\"id\":\"e" + u + "\",\"states\":1,\"formtype\":\"1\"}");
            Assert.DoesNotContain(Api.Rows("archives.system.formplugin.menu.get", "{\"menuid\":1020109}"), r => r.GetString("id") == u);
            Api.Call("archives.system.formplugin.states.edit", "{\"id\":\"" + u + "\",\"states\":1,\"formtype\":\"1\"}");

            Assert.Contains(Api.Rows("archives.system.formplugin.menu.get", "{\"menuid\":1020109}"), r => r.GetString("id") == u);
            Api.Call("archives.system.formplugin.states.edit", "{\"id\":\"" + u + "\",\"states\":-1,\"formtype\":\"1\"}");
            Assert.DoesNotContain(Api.Rows("archives.system.formplugin.menu.get", "{\"menuid\":1020109}"), r => r.GetString("id") == u);
        }

        [Fact]
        public void Queue_tasks_get_a_schedule_text_and_one_off_tasks_start_yesterday()
        {
            string u = Api.Unique();
            string task = "{\"id\":\"" + u + "\",\"code\":\"T" + u + "\",\"states\":1,\"s_type\":0,\"run_type_name\":\"执行1次\",\"run_time\":\"23:30:00\",\"run_beg_date\":\"2024-01-01\"}";
            // The task is added with s_type 0 and then edited to s_type 1, and the stored run_type
            // and schedule text reflect the edited values with run_time 23:30.
            Api.Call("airchives.apicode.queue.item.add", "{}", task);
            Api.Refused("编号不能重复！", "airchives.apicode.queue.item.add", "{}", "{\"id\":\"x" + u + "\",\"code\":\"T" + u + "\",\"run_type_name\":\"x\"}");
            Api.Call("airchives.apicode.queue.item.edit", "{}", task.Replace("\"s_type\":0", "\"s_type\":1"));
            // A delete request without a code is refused.
            Api.Refused("编号不能为空！", "airchives.apicode.queue.item.del", "{}", "{}");

            // Queue rows are read through DbMaster rather than DbBase.
            using (DbMaster db = new DbMaster())
            {
                var row = db.QueryItem("select * from plat_api_queue where id = @id", new { id = u });
                Assert.Equal("每周执行，指定【定时:23:30】执行1次", row.GetString("run_type_txt"));
                Assert.Equal(1, row.GetInt32("run_type"));
                // last_run_date is stored as yesterday, not the given run_beg_date.
                Assert.Equal(DateTime.Today.AddDays(-1), row.GetDateTime("last_run_date").Date);
            }
            Assert.Contains(Api.Rows("airchives.apicode.queue.list.get"), r => r.GetInt32("code") == 8);
        }
    }
}
