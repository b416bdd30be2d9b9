/*
 * Serves common data items that belong to a look category, through DALooksub. The two list queries
 * differ only in the DALooksub method they call. Add and Edit share one shape: build an anonymous
 * row with value_str, value_int, value_float, value_date and value_bit slots, require code,
 * lookid, name and id, pass those four to CheckData, then write. SetDefault marks one item as the
 * default for its category by handing id, name, lookid and code to updateDefaultLook.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using GARLAVEX.Archives.DataAccess;
using System.Text;

namespace GARLAVEX.Archives.BusinessLogic
{
    [ApiAttr("常用资料业务处理")]
    public class BLLooksub: BaseBusiness
    {
        #region 查询常用资料 archives.looksub.list.get
        [ApiAttr("archives.looksub.list.get", "查询常用资料")]
        public CloudDataEntity Query()
        {
            // Request parameters pass straight to DALooksub.Query, and its result goes into Data
            // as is, with no paging.
            CloudDataEntity entityResult = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                DALooksub da = new DALooksub();
                entityResult.Data = da.Query(dbBase, self.Params);
            }//end using
            return entityResult;
        }
        #endregion
        #region 查询常用资料(必须有字符值) archives.looksubhasvalue.list.get
        [ApiAttr("archives.looksubhasvalue.list.get", "查询常用资料(必须有字符值)")]
        public CloudDataEntity QueryHasValue()
        {
            // Same flow as Query but through QueryHasValue; the ApiAttr text limits it to items
            // that have a character value, and that filter lives in QueryHasValue.
            CloudDataEntity entityResult = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                DALooksub da = new DALooksub();
                entityResult.Data = da.QueryHasValue(dbBase, self.Params);
            }//end using
            return entityResult;
        }
        #endregion
        #region 增加常用资料 archives.looksub.item.add
        [ApiAttr("archives.looksub.item.add", "增加常用资料")]
        public void Add()
        {
            using (DbBase dbBase = self.GetDbBase())
            {
                DALooksub da = new DALooksub();
                DbObject o = self.GetDbObject;
                // Each value_ slot is copied as a raw object with GetValue, so type handling is
                // left to DALooksub; only d_type is converted, with GetInt32, and _states starts
                // at 0.
                var entity = new
                {
                    id = o.GetString("id"),
                    _states = 0,
                    code = o.GetString("code"),
                    lookid = o.GetString("lookid"),
                    name = o.GetString("name"),
                    showorder = o.GetValue("showorder"),
                    value_str = o.GetValue("value_str"),
                    value_int = o.GetValue("value_int"),
                    value_float = o.GetValue("value_float"),
                    value_date = o.GetValue("value_date"),
                    value_bit = o.GetValue("value_bit"),
                    comment = o.GetValue("comment"),
                    updator = self.UserName,
                    d_updated = self.GetDate,
                    d_type=o.GetInt32("d_type"),
                    by_filter = o.GetValue("by_filter")
                };
                // All four identifiers are checked after the row is built, so a missing one stops
                // the add before CheckData or any write.
                self.CheckStringParams("类别", entity.code, true);
                self.CheckStringParams("编号", entity.lookid, true);
                self.CheckStringParams("名称", entity.name, true);
                self.CheckStringParams("id", entity.id, true);
                // CheckData receives exactly the four required fields, and Add runs only after it
                // returns.
                da.CheckData(dbBase, new {
                    id=entity.id,
                    lookid=entity.lookid,
                    name=entity.name,
                    code=entity.code
                });
                da.Add(dbBase, entity);
            }//end using
        }
        #endregion

        #region 删除常用资料 archives.looksub.item.del
        [ApiAttr("archives.looksub.item.del", "删除常用资料")]
        public void Del()
        {
            using (DbBase dbBase = self.GetDbBase())
            {
                string id = self.Get("id").Value;
                self.CheckStringParams("id", id, true);
                DALooksub da = new DALooksub();
                da.Del(dbBase, id);
            }//end using
        }
        #endregion

        #region 编辑常用资料 archives.looksub.item.edit
        [ApiAttr("archives.looksub.item.edit", "编辑常用资料")]
        public void Edit()
        {
            using (DbBase dbBase = self.GetDbBase())
            {
                DALooksub da = new DALooksub();
                DbObject o = self.GetDbObject;
                string id = o.GetString("id");
                // Unlike the look category edit, code and lookid are written by this update; id
                // stays out of the row and is passed to Edit as the key.
                var entity = new
                {
                    code = o.GetString("code"),
                    lookid = o.GetString("lookid"),
                    name = o.GetString("name"),
                    showorder = o.GetValue("showorder"),
                    value_str = o.GetValue("value_str"),
                    value_int = o.GetValue("value_int"),
                    value_float = o.GetValue("value_float"),
                    value_date = o.GetValue("value_date"),
                    value_bit = o.GetValue("value_bit"),
                    comment = o.GetValue("comment"),
                    updator = self.UserName,
                    d_updated = self.GetDate,
                    d_type = o.GetInt32("d_type"),
                    by_filter = o.GetValue("by_filter")
                };
                self.CheckStringParams("类别", entity.code, true);
                self.CheckStringParams("编号", entity.lookid, true);
                self.CheckStringParams("名称", entity.name, true);
                self.CheckStringParams("id", id, true);
                // Runs with the same four fields as in Add, before the update.
                da.CheckData(dbBase, new
                {
                    id = id,
                    lookid = entity.lookid,
                    name = entity.name,
                    code = entity.code
                });
                da.Edit(dbBase, entity, id);
            }//end using
        }
        #endregion

        #region 编辑常用资料状态 archives.looksub.states.edit
        [ApiAttr("archives.looksub.states.edit", "编辑常用资料状态")]
        public void EditStates()
        {
            using (DbBase dbBase = self.GetDbBase())
            {
                string id = self.Get("id").Value;
                int states = self.Get("states").ToInt32();
                self.CheckStringParams("id", id, true);
                // This is the only status edit in these archives that also checks states, with
                // CheckIntParams, before writing.
                self.CheckIntParams("状态", states, true);
                DALooksub da = new DALooksub();
                da.EditStates(dbBase, states,id);
            }//end using
        }
        #endregion

        #region 设置常用资料的默认值 archives.looksub.default.value.set
        [ApiAttr("archives.looksub.default.value.set", "设置常用资料的默认值")]
        public void SetDefault()
        {
            // The posted object is read before the database is opened, so the code check below
            // runs without a connection.
            DbObject obj = self.GetDbObject;
            // When the posted code is empty, ShowRaiseMessage is called with a no-linked-data
            // message before any database work.
            if (obj.GetString("code") == "")
            {
                self.ShowRaiseMessage("没有关联常用资料！");
            }
            using (DbBase dbBase = self.GetDbBase())
            {
                DALooksub da = new DALooksub();
                string id = obj.GetString("id");
                string name = obj.GetString("name");
                string code =obj.GetString("code");
                string lookid = obj.GetString("lookid");
                // id, name (as the value), lookid and code are passed together to updateDefaultLook to mark the
                // default entry.
                da.updateDefaultLook(dbBase, new { id = id, value = name,lookid=lookid,code=code});
            }//end using
        }
        #endregion
    }
}
