/*
 * Manages look category records through DALook: add, edit, delete, status change and an unpaged
 * list query, plus GetLookExt, which answers from an enum without touching the database. Add and
 * Edit validate id and name, then call CheckData with the id, code and name before writing; the
 * category code is set at add time and is not part of the edit row.
 */
using Cloud.Public;
using Cloud.Public.BusinessLogic.enums;
using Cloud.Public.DataAccess;
using Cloud.Public.Entity;
using GARLAVEX.Archives.DataAccess;
using System.Data;
using System.Linq;
using System.Text;

namespace GARLAVEX.Archives.BusinessLogic
{
    [ApiAttr("常用资料类别档案业务处理")]
    public class BLLook: BaseBusiness
    {
        #region 增加资料类别档案 archives.look.item.add
        [ApiAttr("archives.look.item.add", "增加资料类别档案")]
        public void Add()
        {
            using (DbBase dbBase = self.GetDbBase())
            {
                DbObject o = self.GetDbObject;
                // id, code, showorder and comment are taken with GetValue as raw objects, so id
                // and code are checked with CheckObjectParams while name, a string, uses
                // CheckStringParams.
                var entity = new
                {
                    id = o.GetValue("id"),
                    _states = 0,
                    code = o.GetValue("code"),
                    name = o.GetString("name"),
                    showorder = o.GetValue("showorder"),
                    comment = o.GetValue("comment"),
                    updator = self.UserName,
                    d_updated = self.GetDate
                };
                self.CheckObjectParams("id", entity.id, true);
                self.CheckObjectParams("类别", entity.code, true);
                self.CheckStringParams("名称", entity.name, true);

                DALook look = new DALook();
                look.CheckData(dbBase, new { id = entity.id, code = entity.code, name = entity.name });
                // Runs only after CheckData returns; the row starts with _states 0, and updator
                // and d_updated come from the session.
                look.add(dbBase, entity);
             
            }//end using
        }
        #endregion

        #region 删除资料类别档案 archives.look.item.del
        [ApiAttr("archives.look.item.del", "删除资料类别档案")]
        public void Del()
        {
            using (DbBase dbBase = self.GetDbBase())
            {
                DALook da = new DALook();
                string id = self.Get("id").Value;
                self.CheckStringParams("id", id, true);
                da.del(dbBase, id);
            }//end using
        }
        #endregion

        #region 编辑资料类别档案 archives.look.item.edit
        [ApiAttr("archives.look.item.edit", "编辑资料类别档案")]
        public void Edit()
        {
            using (DbBase dbBase = self.GetDbBase())
            {
                DbObject o = self.GetDbObject;
                // code is not in the update row, but the posted code is still sent to CheckData
                // below.
                var entity = new
                {
                    name = o.GetString("name"),
                    showorder = o.GetValue("showorder"),
                    comment = o.GetValue("comment"),
                    updator = self.UserName,
                    d_updated = self.GetDate
                };
                // id is read as a string here, unlike Add, which reads it with GetValue, yet both
                // pass it through CheckObjectParams.
                string id = o.GetString("id");
                self.CheckObjectParams("id", id, true);
                self.CheckStringParams("名称", entity.name, true);
                DALook da = new DALook();
                da.CheckData(dbBase, new { id = id,code=o.GetValue("code"),name=entity.name });
                // The record to update is given as an anonymous object holding only id.
                da.edit(dbBase, entity, new { id = id });
            }//end using
        }
        #endregion

        #region 查询资料类别档案 archives.look.list.get
        [ApiAttr("archives.look.list.get", "查询资料类别档案")]
        public CloudDataEntity Query()
        {
            CloudDataEntity entityResult = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                DALook da = new DALook();
                // The result of DALook.Query goes into Data as returned, with no paging and no
                // RecordCount.
                entityResult.Data = da.Query(dbBase, self.Params);
            }//end using
            return entityResult;
        }
        #endregion

        #region 编辑资料类别档案状态 archives.look.state.edit
        [ApiAttr("archives.look.state.edit", "编辑资料类别档案状态")]
        public void EditStates()
        {
            using (DbBase dbBase = self.GetDbBase())
            {
                 // states is converted with ToInt32 and not range-checked; only id is validated.
                 string id = self.Get("id").Value;
                 int states = self.Get("states").ToInt32();
                 self.CheckStringParams("id", id, true);
                DALook da = new DALook();
                da.editstates(dbBase, states, id);
            }//end using
        }
        #endregion

        #region 获取扩展属性类别 archives.look.ext.get 获取扩展属性类别
        [ApiAttr("archives.look.ext.get", "获取扩展属性类别")]
        public CloudDataEntity GetLookExt()
        {
            // Only the EnumLookType item 扩展属性 is returned. This needs no database access.
            var arr = EnumHelper.QueryEnumItemList<EnumLookType>().Where(j => j.value == (int)EnumLookType.扩展属性);
            // The Where filter is lazy, so it runs when ModelToJson serializes arr, and Data gets
            // the matching enum items as JSON.
            CloudDataEntity entity = new CloudDataEntity();
            entity.Data = JsonHelper.ModelToJson(arr);
            return entity;
        }
        #endregion
    }
}
