/*
 * Integration tests cover reference data: label groups, lookup categories and entries, size
 * groups, payment methods, extended style attributes and table field rules. Each test creates
 * records named from Api.Unique through add endpoints. Api.Refused is given the expected message
 * first, then the method and its arguments, for duplicates, reserved ids and bad values. Results
 * are read back through list endpoints with Api.Rows, or straight from tables with DbBase. States
 * are set before the listing checks because those listings filter on states.
 */
using System.Linq;
using Cloud.Public;
using Xunit;

namespace GARLAVEX.Archives.Tests
{
    public class LookupTests
    {
        [Fact]
        public void Label_groups_keep_unique_names_and_page_by_state_and_type()
        {
            string u = Api.Unique();
            Api.Call("archives.labelgroup.item.add", "{}", "{\"id\":\"" + u + "\",\"name\":\"吊牌" + u + "\",\"d_type\":7,\"showorder\":1}");
            // The same name under a different id is refused, so uniqueness is enforced on the name
            // itself.
            Api.Refused("标签组名称不能重复！", "archives.labelgroup.item.add", "{}", "{\"id\":\"x" + u + "\",\"name\":\"吊牌" + u + "\"}");
            Api.Call("archives.labelgroup.states.edit", "{\"id\":\"" + u + "\",\"states\":1}");

            // Once states is 1, the group is listed under states 1 with type 7 and not under
            // states 0, so the page filters on states as well as type.
            Assert.Contains(Api.Rows("archives.labelgroup.page.get", "{\"states\":1,\"filter_type\":7}"), r => r.GetString("id") == u);
            Assert.DoesNotContain(Api.Rows("archives.labelgroup.page.get", "{\"states\":0,\"filter_type\":7}"), r => r.GetString("id") == u);
        }

        [Fact]
        public void Lookup_categories_are_unique_within_a_code_and_listed_enabled()
        {
            string u = Api.Unique();
            Api.Call("archives.look.item.add", "{}", "{\"id\":\"" + u + "\",\"code\":11,\"name\":\"面料" + u + "\",\"showorder\":1}");
            // The same name under code 12 is accepted while a second one under code 11 is refused,
            // so names are unique within a code. An add with no code at all gets the
            // empty-category message.
            Api.Call("archives.look.item.add", "{}", "{\"id\":\"y" + u + "\",\"code\":12,\"name\":\"面料" + u + "\"}");
            Api.Refused("类别名称不能重复！", "archives.look.item.add", "{}", "{\"id\":\"x" + u + "\",\"code\":11,\"name\":\"面料" + u + "\"}");
            Api.Refused("类别不能为空！", "archives.look.item.add", "{}", "{\"id\":\"x" + u + "\",\"name\":\"x\"}");
            Api.Call("archives.look.state.edit", "{\"id\":\"" + u + "\",\"states\":1}");

            Assert.Contains(Api.Rows("archives.look.list.get", "{\"code\":11,\"states\":1}"), r => r.GetString("id") == u);
            // Entry y+u was never enabled, so the enabled list for code 12 leaves it out.
            Assert.DoesNotContain(Api.Rows("archives.look.list.get", "{\"code\":12,\"states\":1}"), r => r.GetString("id") == "y" + u);
        }

        [Fact]
        public void Lookup_entries_are_unique_and_one_is_the_default_of_its_code()
        {
            string u = Api.Unique(), code = "C" + u;
            Api.Call("archives.looksub.item.add", "{}", "{\"id\":\"a" + u + "\",\"code\":\"" + code + "\",\"lookid\":\"01\",\"name\":\"甲\",\"value_str\":\"A\"}");
            Api.Call("archives.looksub.item.add", "{}", "{\"id\":\"b" + u + "\",\"code\":\"" + code + "\",\"lookid\":\"02\",\"name\":\"乙\"}");
            // A repeated lookid within one code is refused on add. An edit that gives entry b the
            // name of entry a is refused too, so the name rule also holds on edit.
            Api.Refused("资料编号不能重复！", "archives.looksub.item.add", "{}", "{\"id\":\"c" + u + "\",\"code\":\"" + code + "\",\"lookid\":\"01\",\"name\":\"丙\"}");
            Api.Refused("资料名称不能重复！", "archives.looksub.item.edit", "{}", "{\"id\":\"b" + u + "\",\"code\":\"" + code + "\",\"lookid\":\"02\",\"name\":\"甲\"}");

            Assert.Equal(2, Api.Rows("archives.looksub.list.get", "{\"filter_code\":\"" + code + "\"}").Count);
            // Only entry a was given value_str, so the has-value listing holds just a, while the
            // plain list holds both entries.
            Assert.Equal("a" + u, Assert.Single(Api.Rows("archives.looksubhasvalue.list.get", "{\"filter_code\":\"" + code + "\"}")).GetString("id"));

            // Setting a, then b, as the default leaves exactly one row with by_default 1, and that
            // row is b. Setting a new default therefore clears the earlier one within the code.
            Api.Call("archives.looksub.default.value.set", "{}", "{\"id\":\"a" + u + "\",\"name\":\"甲\",\"lookid\":\"01\",\"code\":\"" + code + "\"}");
            Api.Call("archives.looksub.default.value.set", "{}", "{\"id\":\"b" + u + "\",\"name\":\"乙\",\"lookid\":\"02\",\"code\":\"" + code + "\"}");
            var rows = Api.Rows("archives.looksub.list.get", "{\"filter_code\":\"" + code + "\"}");
            Assert.Equal("b" + u, Assert.Single(rows, r => r.GetInt32("by_default") == 1).GetString("id"));
            // A default set with an empty code is refused with the no-linked-lookup message.
            Api.Refused("没有关联常用资料！", "archives.looksub.default.value.set", "{}", "{\"id\":\"a" + u + "\",\"code\":\"\"}");
        }

        [Fact]
        public void Size_group_members_are_linked_by_group_and_listed_in_sizes()
        {
            string u = Api.Unique();
            // Both sizes m+u and l+u are created and enabled before they are linked to the group.
            foreach (string s in new[] { "m", "l" })
            {
                Api.Call("archives.size.item.add", "{}", "{\"id\":\"" + s + u + "\",\"sizeid\":\"" + s + u + "\",\"showorder\":1}");
                Api.Call("archives.size.states.update", "{\"id\":\"" + s + u + "\",\"states\":1}");
            }
            Api.Call("archives.sizegroup.item.add", "{}", "{\"id\":\"" + u + "\",\"code\":\"G" + u + "\",\"name\":\"组" + u + "\"}");
            Api.Refused("尺码组名称不能重复！", "archives.sizegroup.item.add", "{}", "{\"id\":\"x" + u + "\",\"code\":\"H" + u + "\",\"name\":\"组" + u + "\"}");
            // sizestates.update takes the group id and states in its first argument, and the size
            // with its pm_nums and size_help alias in its second. A repeated alias M within one
            // group is refused, and so is a negative pm_nums.
            Api.Call("archives.sizegroup.sizestates.update", "{\"id\":\"" + u + "\",\"states\":1}", "{\"id\":\"m" + u + "\",\"pm_nums\":1,\"size_help\":\"M\"}");
            Api.Refused("同一尺码组中尺码别名不能重复！", "archives.sizegroup.sizestates.update", "{\"id\":\"" + u + "\",\"states\":1}", "{\"id\":\"l" + u + "\",\"size_help\":\"M\"}");
            Api.Refused("齐码参考值不能小于零！", "archives.sizegroup.sizestates.update", "{\"id\":\"" + u + "\",\"states\":1}", "{\"id\":\"l" + u + "\",\"pm_nums\":-1}");
            Api.Call("archives.sizegroup.sizestates.update", "{\"id\":\"" + u + "\",\"states\":1}", "{\"id\":\"l" + u + "\",\"pm_nums\":2}");

            var sizes = Api.Rows("archives.sizegroup.size.get", "{\"id\":\"" + u + "\"}");
            // Both linked sizes are reported with states 1.
            Assert.Equal(2, sizes.Count(r => r.GetInt32("states") == 1 && r.GetString("sizeid").EndsWith(u)));
            Api.Call("archives.sizegroup.states.edit", "{\"id\":\"" + u + "\",\"states\":1}");
            var group = Assert.Single(Api.Rows("archives.sizegroup.page.query", "{\"filter_states\":1,\"filter_search_text\":\"" + u + "\"}"));
            // The sizes column joins member ids with commas, here l+u before m+u. After m is set
            // to -1 in the group, only l+u remains.
            Assert.Equal("l" + u + ",m" + u, group.GetString("sizes"));
            // m cannot be disabled while a group links it. Once the group is deleted, the same
            // call goes through.
            Api.Refused("已有尺码组关联，不允许停用！", "archives.size.states.update", "{\"id\":\"m" + u + "\",\"states\":-1}");
            Api.Call("archives.sizegroup.sizestates.update", "{\"id\":\"" + u + "\",\"states\":-1}", "{\"id\":\"m" + u + "\"}");
            Assert.Equal("l" + u, Assert.Single(Api.Rows("archives.sizegroup.page.query", "{\"filter_states\":1,\"filter_search_text\":\"" + u + "\"}")).GetString("sizes"));

            Api.Call("archives.sizegroup.item.del", "{\"id\":\"" + u + "\"}");
            Api.Call("archives.size.states.update", "{\"id\":\"m" + u + "\",\"states\":-1}");
        }

        [Fact]
        public void Payment_methods_guard_reserved_codes_and_keep_shortcuts_unique()
        {
            // a and b are 7 and 8 followed by the first six characters of u, so u must have at
            // least six characters. The shortcuts use the first four characters of u.
            string u = Api.Unique(), a = "7" + u.Substring(0, 6), b = "8" + u.Substring(0, 6);
            // system.init is called before the checks that involve id 2001 and the 现金 row.
            Api.Call("archives.skfs.system.init");
            Api.Call("archives.skfs.item.add", "{}", "{\"id\":\"" + a + "\",\"lookid\":\"" + a + "\",\"name\":\"商场卡" + u + "\",\"by_shortcut\":\"K" + u.Substring(0, 4) + "\"}");
            // b is added with the same shortcut as a. The listing later shows a's shortcut as
            // empty and b keeping it, so the shortcut ends up on one method only.
            Api.Call("archives.skfs.item.add", "{}", "{\"id\":\"" + b + "\",\"lookid\":\"" + b + "\",\"name\":\"礼品卡" + u + "\",\"by_shortcut\":\"K" + u.Substring(0, 4) + "\"}");
            // lookid 2001 is refused as a system default method. Id 2500 is refused as inside the
            // system default number range, and the same range rule applies on edit with 2600.
            Api.Refused("不允许建立系统默认收款方式！", "archives.skfs.item.add", "{}", "{\"id\":\"x\",\"lookid\":\"2001\",\"name\":\"x\"}");
            Api.Refused("不允许建立系统默认编号范围！", "archives.skfs.item.add", "{}", "{\"id\":\"2500\",\"lookid\":\"2500\",\"name\":\"x" + u + "\"}");
            Api.Refused("编号或名称不能重复！", "archives.skfs.item.add", "{}", "{\"id\":\"x" + u + "\",\"lookid\":\"" + a + "\",\"name\":\"y" + u + "\"}");
            // Method 2001 can be neither disabled nor hidden through by_not_vsb.
            Api.Refused("不允许停用【现金】收款方式！", "archives.skfs.states.edit", "{\"id\":\"2001\",\"states\":-1}");
            Api.Refused("不允许隐藏当前收款方式！", "archives.skfs.item.edit", "{}", "{\"id\":\"2001\",\"lookid\":\"2001\",\"name\":\"现金\",\"by_not_vsb\":true}");
            // An edit may change b's lookid to x+b, and the list confirms the change.
            Api.Call("archives.skfs.item.edit", "{}", "{\"id\":\"" + b + "\",\"lookid\":\"x" + b + "\",\"name\":\"礼品卡" + u + "\",\"by_shortcut\":\"K" + u.Substring(0, 4) + "\"}");
            Api.Refused("不允许建立系统默认编号范围！", "archives.skfs.item.edit", "{}", "{\"id\":\"" + b + "\",\"lookid\":\"2600\",\"name\":\"礼品卡" + u + "\"}");

            var list = Api.Rows("archives.skfs.list.get", "{\"filter_search_text\":\"" + u + "\"}");
            Assert.Equal("", list.Single(r => r.GetString("id") == a).GetString("by_shortcut"));
            Assert.Equal("K" + u.Substring(0, 4), list.Single(r => r.GetString("id") == b).GetString("by_shortcut"));
            Assert.Equal("x" + b, list.Single(r => r.GetString("id") == b).GetString("lookid"));
            // Searching 现金 with filter_states 2 returns one row, and its states is 2.
            Assert.Equal(2, Api.Rows("archives.skfs.list.get", "{\"filter_states\":2,\"filter_search_text\":\"现金\"}").Single().GetInt32("states"));
        }

        [Fact]
        public void Extended_attributes_refuse_a_repeated_code_and_change_state()
        {
            string u = Api.Unique();
            Api.Call("archives.styleattset.item.add", "{}", "{\"code\":\"F" + u + "\",\"name\":\"面料" + u + "\",\"d_type\":\"文本\",\"d_size\":\"羊毛,棉\",\"showorder\":1}");
            // A repeated code is refused, and a repeated name under a new code is refused as well.
            Api.Refused("【编号】不能重复！", "archives.styleattset.item.add", "{}", "{\"code\":\"F" + u + "\",\"name\":\"x" + u + "\"}");
            Api.Refused("【名称】不能重复！", "archives.styleattset.item.add", "{}", "{\"code\":\"G" + u + "\",\"name\":\"面料" + u + "\"}");
            using (DbBase db = new DbBase())
            {
                // The attribute's id is not passed to the add, so it is looked up by code before
                // the states edit.
                string id = db.QueryItem("select id from b_styleattrset where code = @code", new { code = "F" + u }).GetString("id");
                Api.Call("archives.styleattset.item.states.edit", "{\"id\":\"" + id + "\",\"states\":-1}");
                Assert.Equal(-1, db.QueryItem("select states from b_styleattrset where id = @id", new { id }).GetInt32("states"));
            }
        }

        [Fact]
        public void Table_field_rules_are_kept_one_per_field()
        {
            string field = "f" + Api.Unique();
            Api.Call("archives.table.fields.item.add", "{}", "{\"code\":100199,\"fieldname\":\"" + field + "\",\"byedit\":0,\"byvisible\":1,\"bynotnull\":1}");
            // A second add for the same code and fieldname replaces the first. One row remains,
            // holding the second call's byedit 1 and bynotnull 0.
            Api.Call("archives.table.fields.item.add", "{}", "{\"code\":100199,\"fieldname\":\"" + field + "\",\"byedit\":1,\"byvisible\":1,\"bynotnull\":0}");
            using (DbBase db = new DbBase())
            {
                var rule = Assert.Single(db.Query("select * from s_tabledit where fieldname = @field", new { field }));
                Assert.Equal(1, rule.GetInt32("byedit"));
                Assert.Equal(0, rule.GetInt32("bynotnull"));
            }
        }
    }
}
