/*
 * Maintains the shape archive: add, edit, delete, status change and a paged query. Each operation
 * goes through a new DAShape on a handle from GetDbBase that a using block disposes. Add and Edit
 * build the row from the request body, require id, shapeid and name, and then pass the id and
 * shapeid pair to DAShape.CheckData before writing. None of the methods opens a transaction.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using GARLAVEX.Archives.DataAccess;
using System.Data;
using System.Text;

namespace GARLAVEX.Archives.BusinessLogic
{
    [ApiAttr("版型业务操作")]
    public class BLShape : BaseBusiness
    {
        [ApiAttr("archives.shape.item.add", "增加版型档案")]
        public void Add()
        {
            using (var dbb = GetDbBase())
            {
                var dbo = self.GetDbObject;
                // New records start with used = 0, and update_user and update_time come from the
                // base class, not from the request.
                var item = new
                {
                    id = dbo.GetString("id"),
                    used = 0,
                    shapeid = dbo.GetString("shapeid"),
                    name = dbo.GetString("name"),
                    showorder = dbo.GetValue("showorder"),
                    comment = dbo.GetValue("comment"),
                    update_user = UserName,
                    update_time = GetDate
                };
                DAShape da = new DAShape();
                // The checks run after item is built but before any database call, so a failed
                // check stops the request before DAShape is used.
                CheckStringParams("id", item.id, true, 301);
                CheckStringParams("板型编码", item.shapeid, true, 301);
                CheckStringParams("名称", item.name, true, 301);
                // CheckData receives only id and shapeid, the same pair Edit sends, so whatever it
                // enforces applies equally to adding and editing.
                da.CheckData(dbb, new { id = item.id, shapeid = item.shapeid });
                da.Add(dbb, item);
            }
        }

        [ApiAttr("archives.shape.item.del", "删除版型档案")]
        public void Del()
        {
            using (var dbb = GetDbBase())
            {
                string id = Get("id").Value;
                CheckStringParams("id", id, true, 301);
                DAShape da = new DAShape();
                da.Del(dbb, id);
            }
        }

        [ApiAttr("archives.shape.item.edit", "编辑版型档案")]
        public void Edit()
        {
            using (var dbb = GetDbBase())
            {
                var dbo = self.GetDbObject;
                // Holds the same fields as Add except used, so an edit does not send the used
                // value.
                var item = new
                {
                    id = dbo.GetString("id"),
                    shapeid = dbo.GetString("shapeid"),
                    name = dbo.GetString("name"),
                    showorder = dbo.GetValue("showorder"),
                    comment = dbo.GetValue("comment"),
                    update_user = UserName,
                    update_time = GetDate
                };
                DAShape da = new DAShape();
                CheckStringParams("id", item.id, true, 301);
                CheckStringParams("板型编码", item.shapeid, true, 301);
                CheckStringParams("名称", item.name, true, 301);
                da.CheckData(dbb, new { id = item.id, shapeid = item.shapeid });
                // item.id is both a field of the update object and the key argument that selects
                // the row.
                da.Update(dbb, item, item.id);
            }
        }

        [ApiAttr("archives.shape.states.edit", "编辑版型档案状态")]
        public void EditStates()
        {
            using (var dbb = GetDbBase())
            {
                var id = Get("id").Value;
                // states is converted with ToInt32 and passed on unchecked; only the id goes
                // through CheckStringParams.
                var states = self.Get("states").ToInt32();
                CheckStringParams("id", id, true, 301);
                DAShape da = new DAShape();
                da.EditStates(dbb, states, id);
            }
        }

        [ApiAttr("archives.shape.page.get", "分页查询版型档案")]
        public CloudDataEntity Query()
        {
            var ret = new CloudDataEntity();
            using (var dbb = self.GetDbBase())
            {
                DbPageTable pager = new DbPageTable();
                // Only the page index is set here from the request. DAShape.Query receives the
                // pager with all parameters and returns the filled pager, which replaces the local
                // one.
                pager.PageIndex = self.Get("pageindex").ToInt32();
                DAShape da = new DAShape();
                pager = da.Query(dbb, pager, self.Params);
                ret.Data = pager.ToJson();
                // RecordCount is copied out beside the page data so the caller can build its
                // paging from it.
                ret.RecordCount = pager.RecordCount;
            }
            return ret;
        }
    }
}
