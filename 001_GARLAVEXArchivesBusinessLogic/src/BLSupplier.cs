/*
 * Serves the supplier archive API: each public method opens a database connection from the
 * session, reads request fields, and hands them to a DASupplier instance that runs the SQL. Add
 * and Edit build one anonymous object of supplier columns, call CheckData on the id, supplier
 * number and short name before writing, and stamp the current user and time from the session.
 * PageQuery passes all request parameters to the query and returns the rows as JSON, while
 * EditStates changes the status and then updates user data permissions on the same connection.
 */
using System.Text;
using Cloud.Public;
using System.Data;
using Cloud.Public.BusinessLogic.param; 

namespace GARLAVEX.Archives.BusinessLogic
{
    /// <summary>
    /// 供应商档案
    /// </summary>
    [ApiAttr("供应商档案业务处理")]
    public class BLSupplier : Cloud.Public.Entity.BaseBusiness
    {
        #region 增加供应商
        /// <summary>
        /// 增加供应商
        /// </summary>
        [ApiAttr("archives.supplier.item.add", "增加供应商档案")]
        public void Add()
        {
            // The using block disposes the connection when the method ends, including when
            // CheckData or Add raises an error.
            using (DbBase db = self.GetDbBase())
            {
                GARLAVEX.Archives.DataAccess.DASupplier da = new DataAccess.DASupplier();
                DbObject dbItem = self.GetDbObject;
                // New suppliers always start with states 0, and Edit does not touch it; EditStates
                // is the method here that sets it. supplierid, s_name and st_type are read as
                // strings, the other columns as raw values.
                var data = new
                {
                    id = dbItem.GetString("id"),
                    states = 0,
                    supplierid = dbItem.GetString("supplierid"),
                    s_name = dbItem.GetString("s_name"),
                    f_name = dbItem.GetValue("f_name"),
                    helpid = dbItem.GetValue("helpid"),
                    st_area = dbItem.GetValue("st_area"),
                    st_phone = dbItem.GetValue("st_phone"),
                    st_tel = dbItem.GetValue("st_tel"),
                    st_fax = dbItem.GetValue("st_fax"),
                    st_add = dbItem.GetValue("st_add"),
                    st_bank = dbItem.GetValue("st_bank"),
                    st_lx_name = dbItem.GetValue("st_lx_name"),
                    comment = dbItem.GetValue("comment"),
                    st_type = dbItem.GetString("st_type"),
                    
                    st_mail = dbItem.GetValue("st_mail"),
                    st_bank_name = dbItem.GetValue("st_bank_name"),
                    st_bank_account = dbItem.GetValue("st_bank_account"),
                    st_scale = dbItem.GetValue("st_scale"),
                    st_acc_name = dbItem.GetValue("st_acc_name"),
                    st_draw_bill = dbItem.GetValue("st_draw_bill"),

                    cr_name = self.UserName,
                    cr_date = self.GetDate
                };

                // CheckData receives only id, supplierid and s_name, and runs before the insert.
                da.CheckData(db, new { data.id, data.supplierid, data.s_name });

                // The record also carries cr_name and cr_date, which are taken from the
                // session and not from the request.
                da.Add(db, data);

            }
        }
        #endregion
        #region 删除供应商
        /// <summary>
        /// 删除供应商
        /// </summary>
        [ApiAttr("archives.supplier.item.del", "删除供应商档案")]
        public void Del()
        {
            using (DbBase db = self.GetDbBase())
            {
                GARLAVEX.Archives.DataAccess.DASupplier da = new DataAccess.DASupplier();
                // The id comes from the request parameters, not from the posted object that Add
                // and Edit read.
                var key = new { id = self.Params["id"].Value };
                da.Del(db, key);
            }
        }
        #endregion
        #region 修改供应商
        /// <summary>
        /// 修改供应商
        /// </summary>
        [ApiAttr("archives.supplier.item.edit", "修改供应商档案")]
        public void Edit()
        {
            using (DbBase db = self.GetDbBase())
            {
                GARLAVEX.Archives.DataAccess.DASupplier da = new DataAccess.DASupplier();
                DbObject dbItem = self.GetDbObject;

                // This object has no id and no states: the id read below goes to da.Edit
                // separately as the key, and the status stays as EditStates last set it.
                var data = new
                {
                    supplierid = dbItem.GetString("supplierid"),
                    s_name = dbItem.GetString("s_name"),
                    f_name = dbItem.GetValue("f_name"),
                    helpid = dbItem.GetValue("helpid"),
                    st_area = dbItem.GetValue("st_area"),
                    st_phone = dbItem.GetValue("st_phone"),
                    st_tel = dbItem.GetValue("st_tel"),
                    st_fax = dbItem.GetValue("st_fax"),
                    st_add = dbItem.GetValue("st_add"),
                    st_bank = dbItem.GetValue("st_bank"),
                    st_lx_name = dbItem.GetValue("st_lx_name"),
                    comment = dbItem.GetValue("comment"),
                    st_type = dbItem.GetString("st_type"),

                    st_mail = dbItem.GetValue("st_mail"),
                    st_bank_name = dbItem.GetValue("st_bank_name"),
                    st_bank_account = dbItem.GetValue("st_bank_account"),
                    st_scale = dbItem.GetValue("st_scale"),
                    st_acc_name = dbItem.GetValue("st_acc_name"),
                    st_draw_bill = dbItem.GetValue("st_draw_bill"),


                    edited_by = self.UserName,
                    edited_at = self.GetDate
                };

                string id = dbItem.GetString("id");

                // The same three values as in Add are checked, here with the id of the existing
                // record.
                da.CheckData(db, new { id, data.supplierid, data.s_name });

                da.Edit(db, data, id);

            }
        }
        #endregion
        #region 分页查询
        /// <summary>
        /// 分页查询
        /// </summary>
        [ApiAttr("archives.supplier.page.get", "分页查询供应商档案")]
        public CloudDataEntity PageQuery()
        {
            CloudDataEntity dataEnitity = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                GARLAVEX.Archives.DataAccess.DASupplier da = new DataAccess.DASupplier();

                // All request parameters go to da.Query as they are, so paging and filter fields
                // are whatever DASupplier reads from them.
                DbArray dbArray = da.Query(db, self.Params);
                // Data holds the rows serialized to a JSON string rather than the DbArray itself.
                dataEnitity.Data = JsonHelper.ModelTofastJSON(dbArray);

            }
            return dataEnitity;
        }
        #endregion
        #region 编辑供应商档案状态
        /// <summary>
        /// 编辑供应商档案状态
        /// </summary>
        [ApiAttr("archives.supplier.states.edit","编辑供应商档案状态")]
        public void EditStates()
        {
            using(DbBase db = self.GetDbBase())
            {
                GARLAVEX.Archives.DataAccess.DASupplier da = new DataAccess.DASupplier();
                string id = self.Get("id").Value;
                int states = self.Get("states").ToInt32();
                // The status update runs first, and ApplySupplier then works on the same
                // connection with the same id.
                da.EditStates(db, states, id);
                /* 启用的供应商的权限打开 */
                Cloud.Public.BusinessLogic.system.BLUserDataPower user = new Cloud.Public.BusinessLogic.system.BLUserDataPower(self.Params);

                user.ApplySupplier(db, id);
            }
        }
        #endregion
    }
}
