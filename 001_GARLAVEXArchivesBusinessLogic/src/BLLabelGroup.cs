/*
 * Handles label group records through DALabelGroup: add, edit, delete, status change and paged
 * query, each opening its own DbBase. Add and Edit build an anonymous row from the posted object,
 * require id and name, and call Checkdata with the id and name before writing; Del and EditStates
 * need only an id from the request.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using GARLAVEX.Archives.DataAccess;
using System.Text;

namespace GARLAVEX.Archives.BusinessLogic
{
    [ApiAttr("标签组档案业务处理")]
    public class BLLabelGroup: BaseBusiness
    {
        #region 添加标签组档案 archives.labelgroup.item.add
        [ApiAttr("archives.labelgroup.item.add", "添加标签组档案")]
        public void Add()
        {
            using (DbBase dbBase = self.GetDbBase())
            {
                DALabelGroup da = new DALabelGroup();
                DbObject o = self.GetDbObject;
                // The row is built before validation, so the checks below read entity.id and
                // entity.name; showorder is converted with GetInt32, while d_type and comment pass
                // through as raw values.
                var entity = new
                {
                    id=o.GetString("id"),
                    _states =0,
                    name=o.GetString("name"),
                    d_type=o.GetValue("d_type"),
                    showorder=o.GetInt32("showorder"),
                    comment=o.GetValue("comment"),
                    updator =self.UserName,
                    d_updated =self.GetDate
                };
                self.CheckStringParams("ID", entity.id, true);
                self.CheckStringParams("标签组名称", entity.name, true);
                
                // Checkdata receives the id along with the name. It runs before the
                // insert, so any conflict it raises stops the add.
                da.Checkdata(dbBase, new {
                    id=entity.id,
                    name=entity.name
                });

                // The new row starts with _states 0, and updator and d_updated come from the
                // session rather than the request.
                da.Add(dbBase, entity);
            }//end using
        }
        #endregion

        #region 编辑标签组档案 archives.labelgroup.item.edit
        [ApiAttr("archives.labelgroup.item.edit", "编辑标签组档案")]
        public void Edit()
        {
            using (DbBase dbBase = self.GetDbBase())
            {
                DALabelGroup da = new DALabelGroup();
                DbObject o = self.GetDbObject;
                string id = o.GetString("id");
                // The update row has no id or _states; the id is passed to Edit separately as the
                // key of the record to change.
                var entity = new
                {
                    name = o.GetString("name"),
                    d_type = o.GetValue("d_type"),
                    showorder = o.GetInt32("showorder"),
                    comment = o.GetValue("comment"),
                    updator = self.UserName,
                    d_updated = self.GetDate
                };
                self.CheckStringParams("ID", id, true);
                self.CheckStringParams("标签组名称", entity.name, true);
                
                // As in Add, the id travels with the new name, and the update runs only after
                // Checkdata returns.
                da.Checkdata(dbBase, new
                {
                    id = id,
                    name = entity.name
                });
                da.Edit(dbBase, entity, id);
            }//end using
        }
        #endregion

        #region 删除标签组档案 archives.labelgroup.item.del
        [ApiAttr("archives.labelgroup.item.del", "删除标签组档案")]
        public void Del()
        {
            using (DbBase dbBase = self.GetDbBase())
            {
                DALabelGroup da = new DALabelGroup();
                // The id is read through the Params indexer rather than Get, and it must be
                // non-empty before Del runs.
                string id = self.Params["id"].Value;
                self.CheckStringParams("ID", id, true);
                da.Del(dbBase, id);
            }//end using
        }
        #endregion

        #region 编辑标签组档案状态 archives.labelgroup.states.edit
        [ApiAttr("archives.labelgroup.states.edit", "编辑标签组档案状态")]
        public void EditStates()
        {
            using (DbBase dbBase = self.GetDbBase())
            {
                DALabelGroup da = new DALabelGroup();
                string id = self.Get("id").Value;
                // states is converted with ToInt32 and passed on without a range check; only id is
                // validated.
                int states = self.Get("states").ToInt32();
                self.CheckStringParams("ID", id, true);
                da.EditStates(dbBase, states, id);
            }//end using
        }
        #endregion

        #region 分页查询标签组档案 archives.labelgroup.page.get
        [ApiAttr("archives.labelgroup.page.get", "分页查询标签组档案")]
        public CloudDataEntity Query()
        {
            CloudDataEntity entityResult = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                DALabelGroup da = new DALabelGroup();
                // Only the page number is set here; DALabelGroup.Query applies the request
                // parameters and fills the page, whose JSON and total count go back to the caller.
                DbPageTable pagingIndex = new DbPageTable();
                pagingIndex.PageIndex = self.Get("pageindex").ToInt32();
                pagingIndex = da.Query(dbBase, pagingIndex, self.Params);
                entityResult.Data = pagingIndex.ToJson();
                entityResult.RecordCount = pagingIndex.RecordCount;
            }//end using
            return entityResult;
        }
        #endregion
    }
}
