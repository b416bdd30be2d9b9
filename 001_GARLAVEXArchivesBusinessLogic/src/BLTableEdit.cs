/*
 * Stores one table field permission row: Add reads the posted code, field name and the edit,
 * visible and not-null flags, and passes them to DATableEdit.add with the current user and time as
 * both creator and last updater.
 */
using Cloud.Public;
using GARLAVEX.Archives.DataAccess;

namespace GARLAVEX.Archives.BusinessLogic
{ 
    /// <summary>
    /// 表格编辑权限字段设置
    /// </summary>
    [ApiAttr("档案管理-表格字段权限编辑-业务处理")]
    public  class BLTableEdit : Cloud.Public.Entity.BaseBusiness
    {
        #region 增加权限
        /// <summary>
        /// 增加权限
        /// </summary>
        [ApiAttr("archives.table.fields.item.add", "表格字段编辑权限设置")]
        public void Add()
        { 
            using(DbBase db = self.GetDbBase() )
            {
                var dbItem = self.GetDbObject;
                DATableEdit da = new DATableEdit();
                // code is read as an integer, while the three flags and the field name are passed
                // on as raw values.
                da.add(db, new
                {
                    code = dbItem.GetInt32("code"),
                    fieldname = dbItem.GetValue("fieldname"),
                    byedit = dbItem.GetValue("byedit"),
                    byvisible = dbItem.GetValue("byvisible"),
                    bynotnull = dbItem.GetValue("bynotnull"),
                    cr_name = self.UserName,
                    cr_date = self.GetDate,
                    update_name = self.UserName,
                    update_date = self.GetDate
                });
            }
        }
        #endregion
    }
}
