/*
 * Tests colour, shape and size records through the API: uniqueness refusals, edits, text search,
 * paging by state and deletion. Disabling a colour or size is refused while another table still
 * refers to it; those references are inserted straight into b_stylesubc and b_sizegroups with
 * Api.Sql.
 */
using Cloud.Public;
using Xunit;

namespace GARLAVEX.Archives.Tests
{
    public class ColorShapeSizeTests
    {
        [Fact]
        public void Colours_are_added_edited_found_by_text_and_guarded()
        {
            string u = Api.Unique();
            Api.Call("archives.color.item.add", "{}", "{\"id\":\"r" + u + "\",\"colorid\":\"R" + u + "\",\"colorname\":\"红" + u + "\"}");
            Api.Call("archives.color.item.add", "{}", "{\"id\":\"b" + u + "\",\"colorid\":\"B" + u + "\",\"colorname\":\"蓝" + u + "\"}");
            Api.Call("archives.color.item.edit", "{}", "{\"id\":\"b" + u + "\",\"colorid\":\"B" + u + "\",\"colorname\":\"深蓝" + u + "\"}");

            // Searching "蓝"+u finds the colour renamed to "深蓝"+u, so the text search matches a
            // part of the name. Only colour "b" has it.
            var found = Api.Rows("archives.color.page.get", "{\"filter_states\":-2,\"filter_search_text\":\"蓝" + u + "\"}");
            Assert.Equal("深蓝" + u, Assert.Single(found).GetString("colorname"));
            Assert.Equal("r" + u, Assert.Single(Api.Rows("archives.color.page.get", "{\"filter_search_text\":\"红" + u + "\"}")).GetString("id"));

            // A new id with an existing colour number is refused.
            Api.Refused("颜色编号不能重复！", "archives.color.item.add", "{}", "{\"id\":\"x" + u + "\",\"colorid\":\"R" + u + "\"}");

            // Inserts a style-colour row that refers to colour "r"+u, so disabling it is refused.
            // The unreferenced colour "b"+u can be disabled.
            Api.Sql("insert into b_stylesubc (id, color_id) values (@id, @id)", new { id = "r" + u });
            Api.Refused("已有款式使用此颜色，不允许停用！", "archives.color.states.edit", "{\"id\":\"r" + u + "\",\"states\":-1}");
            Api.Call("archives.color.states.edit", "{\"id\":\"b" + u + "\",\"states\":-1}");
            // A search on u alone with filter_states -1 finds only the disabled colour.
            Assert.Single(Api.Rows("archives.color.page.get", "{\"filter_states\":-1,\"filter_search_text\":\"" + u + "\"}"));
        }

        [Fact]
        public void Shapes_are_added_paged_by_state_and_deleted()
        {
            string u = Api.Unique();
            Api.Call("archives.shape.item.add", "{}", "{\"id\":\"" + u + "\",\"shapeid\":\"S" + u + "\",\"name\":\"修身\",\"showorder\":1}");
            Api.Refused("版型编码不能重复！", "archives.shape.item.add", "{}", "{\"id\":\"x" + u + "\",\"shapeid\":\"S" + u + "\",\"name\":\"修身\"}");
            Api.Refused("名称不能为空！", "archives.shape.item.edit", "{}", "{\"id\":\"" + u + "\",\"shapeid\":\"S" + u + "\"}");
            Api.Call("archives.shape.states.edit", "{\"id\":\"" + u + "\",\"states\":-1}");

            var page = Api.Call("archives.shape.page.get", "{\"states\":-1}");
            Assert.Contains(page.Data.JsonToDbArray(), r => r.GetString("shapeid") == "S" + u);
            // Rows from other runs can also be disabled, so only a lower bound on RecordCount is
            // checked.
            Assert.True(page.RecordCount >= 1);

            Api.Call("archives.shape.item.del", "{\"id\":\"" + u + "\"}");
            // After the delete, the shape number no longer appears anywhere in the page Data.
            Assert.DoesNotContain("S" + u, Api.Call("archives.shape.page.get", "{\"states\":-1}").Data);
        }

        [Fact]
        public void Sizes_are_kept_unique_and_not_disabled_while_in_a_size_group()
        {
            string u = Api.Unique();
            Api.Call("archives.size.item.add", "{}", "{\"id\":\"" + u + "\",\"sizeid\":\"Z" + u + "\",\"sizename\":\"小码\",\"adv_nums\":\"3\"}");
            Api.Refused("尺码重复！", "archives.size.item.add", "{}", "{\"id\":\"x" + u + "\",\"sizeid\":\"Z" + u + "\"}");
            Api.Call("archives.size.item.update", "{}", "{\"id\":\"" + u + "\",\"sizeid\":\"Z" + u + "\",\"sizename\":\"中码\",\"adv_nums\":2}");

            var size = Assert.Single(Api.Rows("archives.size.page.query", "{\"states\":-2,\"filter_search_text\":\"Z" + u + "\"}"));
            Assert.Equal("中码", size.GetString("sizename"));
            Assert.Equal(2, size.GetInt32("adv_nums"));

            Api.Sql("insert into b_sizegroups (id, code, size_id) values (@id, 'G', @id)", new { id = u });
            Api.Refused("已有尺码组关联，不允许停用！", "archives.size.states.update", "{\"id\":\"" + u + "\",\"states\":-1}");
            Api.Call("archives.size.item.del", "{\"id\":\"" + u + "\"}");
            Assert.Empty(Api.Rows("archives.size.page.query", "{\"states\":-2,\"filter_search_text\":\"Z" + u + "\"}"));
        }
    }
}
