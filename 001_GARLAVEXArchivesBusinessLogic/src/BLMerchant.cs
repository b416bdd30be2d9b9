/*
 * Exposes settlement-party archive operations as API endpoints: add, delete, edit, status change
 * and two paged queries. Each endpoint opens a database handle from self.GetDbBase in a using
 * block, reads request parameters through self, checks the required ones and passes the work to a
 * new DAMerchant. Add and Edit build the same set of fields from the request, stamp them with the
 * current user name and date, and run DAMerchant.CheckData before writing. EditStates may also
 * push a status to depot records, then refreshes user data-range nodes through BLUserDataPower.
 * The two query endpoints serialize the returned DbArray into the entity's Data.
 */
using System.Text;

using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using GARLAVEX.Archives.DataAccess;
using Cloud.DataService.BusinessLogic;
using Cloud.Params.BusinessLogic;
using Cloud.Public.BusinessLogic.system;

namespace GARLAVEX.Archives.BusinessLogic
{
    /// <summary>
    /// 结算方档案
    /// </summary>
    [ApiAttr("结算方档案业务处理")]
    public class BLMerchant : BaseBusiness
    {
        #region 新增

        [ApiAttr("archives.merchant.item.add", "新增结算方档案")]
        public void Add()
        {
            using (DbBase dbase = self.GetDbBase())
            {
                DAMerchant dao = new DAMerchant();
                DbObject parms = self.GetDbObject;

                // fdept_id is always written as 0 on insert. The fields read with GetString or
                // GetInt32 are the ones checked below or given to CheckData. The rest use GetValue
                // and go to the DAO as the request supplied them.
                var model = new
                {
                    id = parms.GetString("id"),
                    fdept_id=0,
                    merchantid = parms.GetString("merchantid"),
                    s_name = parms.GetString("s_name"),
                    f_name = parms.GetValue("f_name"),
                    m_type = parms.GetInt32("m_type"),
                    s_type = parms.GetInt32("s_type"),
                    parentid = parms.GetValue("parentid"),
                    setdepot_id = parms.GetValue("setdepot_id"),
                    getdepot_id = parms.GetValue("getdepot_id"),
                    helpid = parms.GetString("helpid"),
                    st_area = parms.GetValue("st_area"),
                    st_province = parms.GetValue("st_province"),
                    st_city = parms.GetValue("st_city"),
                    st_district = parms.GetValue("st_district"),
                    st_lx_name = parms.GetValue("st_lx_name"),
                    st_phone = parms.GetValue("st_phone"),
                    st_tel = parms.GetValue("st_tel"),
                    st_fax = parms.GetValue("st_fax"),
                    st_mail = parms.GetValue("st_mail"),
                    st_number = parms.GetValue("st_number"),
                    st_add = parms.GetValue("st_add"),
                    st_bank = parms.GetValue("st_bank"),
                    comment = parms.GetValue("comment"),
                    op_user = self.UserName,
                    op_date = self.GetDate,
                    by_back_control = parms.GetValue("by_back_control"),
                    back_control_type = parms.GetValue("back_control_type")
                };

                // These checks come before CheckData and Add, so the required-field checks run
                // before any DAMerchant call. The id field is required here as well, so the caller
                // supplies the key.
                self.CheckStringParams("id", model.id);
                self.CheckStringParams("结算方编号", model.merchantid);
                self.CheckStringParams("结算方名称", model.s_name);
                self.CheckIntParams("结算方类别", model.m_type);
                // Only id, merchantid, s_name and helpid go to CheckData. A new field that needs
                // the same check must be added to this object.
                dao.CheckData(dbase, new { model.id, model.merchantid, model.s_name, model.helpid });

                dao.Add(dbase, model);
            }
        }

        #endregion

        #region 删除

        [ApiAttr("archives.merchant.item.del", "删除结算方档案")]
        public void Del()
        {
            using (DbBase dbase = self.GetDbBase())
            {
                // Del reads id through self.Get rather than GetDbObject, and the id check runs
                // before the DAO is created.
                string id = self.Get("id").Value;

                self.CheckStringParams("id", id);

                DAMerchant dao = new DAMerchant();
                dao.Del(dbase, id);
            }
        }

        #endregion

        #region 编辑

        [ApiAttr("archives.merchant.item.edit", "编辑结算方档案")]
        public void Edit()
        {
            using (DbBase dbase = self.GetDbBase())
            {
                DAMerchant dao = new DAMerchant();
                DbObject parms = self.GetDbObject;
                // id is kept out of the model and given to Edit as a separate argument. The model
                // also has no fdept_id, so an edit sends neither column as data.
                string id = parms.GetString("id");

                var model = new
                {
                    merchantid = parms.GetString("merchantid"),
                    s_name = parms.GetString("s_name"),
                    f_name = parms.GetValue("f_name"),
                    m_type = parms.GetInt32("m_type"),
                    s_type = parms.GetInt32("s_type"),
                    parentid = parms.GetValue("parentid"),
                    setdepot_id = parms.GetValue("setdepot_id"),
                    getdepot_id = parms.GetValue("getdepot_id"),
                    helpid = parms.GetString("helpid"),
                    st_area = parms.GetValue("st_area"),
                    st_province = parms.GetValue("st_province"),
                    st_city = parms.GetValue("st_city"),
                    st_district = parms.GetValue("st_district"),
                    st_lx_name = parms.GetValue("st_lx_name"),
                    st_phone = parms.GetValue("st_phone"),
                    st_tel = parms.GetValue("st_tel"),
                    st_fax = parms.GetValue("st_fax"),
                    st_mail = parms.GetValue("st_mail"),
                    st_number = parms.GetValue("st_number"),
                    st_add = parms.GetValue("st_add"),
                    st_bank = parms.GetValue("st_bank"),
                    comment = parms.GetValue("comment"),
                    op_user = self.UserName,
                    op_date = self.GetDate,
                    by_back_control = parms.GetValue("by_back_control"),
                    back_control_type = parms.GetValue("back_control_type")
                };

                self.CheckStringParams("id", id);
                self.CheckStringParams("结算方编号", model.merchantid);
                self.CheckStringParams("结算方名称", model.s_name);
                self.CheckIntParams("结算方类别", model.m_type);
                // The separate id variable is passed here because this model has no id property,
                // unlike the one in Add.
                dao.CheckData(dbase, new { id, model.merchantid, model.s_name, model.helpid });

                dao.Edit(dbase, model, id);
            }
        }
        #endregion

        /// <summary>
        /// 设置状态
        /// </summary>
        [ApiAttr("archives.merchant.states.edit", "编辑结算方档案状态")]
        public void EditStates()
        {
            using (DbBase dbase = self.GetDbBase())
            {
                string id = self.Get("id").Value;
                // states is converted with ToInt32 and is not range-checked here. Any integer
                // reaches EditStates.
                int states = self.Get("states").ToInt32();

                self.CheckStringParams("id", id);


                DAMerchant dao = new DAMerchant();
                dao.EditStates(dbase, states, id);

                //更改状态后同时更新核算点状态
                if (states == -1)
                {
                    // The depot cascade needs both values to be -1. For example, states = -1 and
                    // filter_depot_states = 0 changes only the merchant row, while both at -1 also
                    // sets depot status to -1. Any other states value skips the cascade.
                    if (self.Get("filter_depot_states").AsInt32 == -1)
                    {
                        dao.updatedptStates(dbase, -1, id);
                    }
                }

                //更新用户数据范围节点
                BLUserDataPower powerBL = new BLUserDataPower(self.Params);
                // This runs after every status change, whatever the value, so user data-range
                // nodes follow the new merchant status.
                powerBL.ApplyMerchant(dbase, id);
            }
        }

        #region 查询

        [ApiAttr("archives.merchant.page.get", "分页查询结算方档案")]
        public CloudDataEntity Query()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbBase dbase = self.GetDbBase())
            {
                DAMerchant dao = new DAMerchant();

                // The full request parameter set goes to the DAO, so paging and filter values pass
                // through unchanged.
                DbArray dt = dao.Query(dbase, self.Params);
                entity.Data = JsonHelper.ModelTofastJSON(dt);
            }
            // Data is already serialized inside the using block, so returning after dbase is
            // disposed leaves no open handle behind.
            return entity;
        }
        #endregion

        [ApiAttr("archives.merchantsub.page.get", "分页查询二级结算方档案")]
        public CloudDataEntity QuerySub()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbBase dbase = self.GetDbBase())
            {
                DAMerchant dao = new DAMerchant();

                // Same flow as Query, but it calls QuerySub to list second-level settlement
                // parties.
                DbArray dt = dao.QuerySub(dbase, self.Params);
                entity.Data = JsonHelper.ModelTofastJSON(dt);
            }
            return entity;
        }
    }
}
