/*
 * Provides API operations to list, initialize, add, edit, delete, enable and disable
 * payment-method records. Each operation reads its input from the inherited self context, opens a
 * DbBase connection inside a using block, and hands storage work to a new DASkfs instance. Add and
 * Edit run validation before writing, raise messages for reserved lookid ranges, and call
 * refreshShortCut with the record id after the write.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using GARLAVEX.Archives.DataAccess;
using System.Text;
using System.Data;

namespace GARLAVEX.Archives.BusinessLogic
{
    /// <summary>
    /// The ApiAttr attributes on the class and its methods pair each public operation with its API
    /// key.
    /// </summary>
    [ApiAttr("档案管理-收款方式-业务")]
    /// <summary>
    /// 档案-收款方式管理
    /// </summary>
    public class BLSkfs : Cloud.Public.Entity.BaseBusiness
    {
        #region 查询收款方式
        /// <summary>
        /// Returns a CloudDataEntity whose Data holds the DASkfs query result serialized to JSON.
        /// </summary>
        [Cloud.Public.ApiAttr("archives.skfs.list.get", "查询收款方式列表")]
        public CloudDataEntity Query()
        {
            CloudDataEntity entity = new CloudDataEntity();

            using (DbBase db = self.GetDbBase())
            {
                DASkfs da = new DASkfs();
                // The full request parameter set is passed as the query input, and serialization
                // happens while the connection is still open.
                entity.Data = JsonHelper.ModelToJson(da.query(db, self.Params));
            }

            return entity;
        }
        #endregion

        #region 初始化收款方式——系统预设（暂时不属于档案中的业务）
        /// <summary>
        /// 系统收款方式名称
        /// </summary>
        private string[] sys_skfs = new string[] {
            "现金",
            "微信支付",
            "支付宝",
            "刷卡支付",
            "储值支付",
            "储值抵扣",
            "优惠券",
            "促销优惠",
            "订金支付",
            "积分抵扣",
            "抹零",
            "商场促销"
        };

        /// <summary>
        /// Returns nothing; all work is done by DASkfs.initSysSkfs on the opened connection.
        /// </summary>
        [Cloud.Public.ApiAttr("archives.skfs.system.init", "初始化系统收款方式")]
        /// <summary>
        /// 初始化系统收款方式
        /// </summary>
        public void InitSysSkfs()
        {
            using (DbBase db = self.GetDbBase())
            {
                DASkfs da = new DASkfs();

                da.initSysSkfs(db);
            }
        }
        #endregion

        #region 新增、编辑收款方式
        [Cloud.Public.ApiAttr("archives.skfs.item.add", "增加收款方式")]
        public void Add()
        {
            DbObject obj = self.GetDbObject;

            // lookid and name are checked before any database work starts.
            self.CheckStringParams("编号", obj.GetString("lookid"), true, 301);
            self.CheckStringParams("名称", obj.GetString("name"), true, 301);

            using (DbBase db = self.GetDbBase())
            {
                DASkfs da = new DASkfs();

                // A lookid/name pair that matches a system default throws ResultException before
                // checkValue runs.
                if (da.existsSysSKFS(db, obj.GetString("lookid"), obj.GetString("name")))
                {
                    throw new ResultException("不允许建立系统默认收款方式！");
                }

                da.checkValue(db, obj);

                int _lkid = 0;

                // A non-numeric lookid leaves _lkid at 0, so it passes both range checks below.
                // The bounds are exclusive: 2500 triggers the first message, but 2000 and 2999 do
                // not.
                int.TryParse(obj.GetString("lookid"), out _lkid);

                // 系统预留收款方式编号 2000 - 2999 
                if (_lkid > 2000 && _lkid < 2999)
                {
                    self.ShowRaiseMessage("不允许建立系统默认编号范围！");
                }

                // 系统内置收款方式编号 9000 - 9999
                if (_lkid > 9000 && _lkid < 9999)
                {
                    self.ShowRaiseMessage("不允许建立系统内置编号范围！");
                }

                // New items always start with states 0 and code 2001; the incoming bysys flag is
                // stored as by_set.
                var item = new
                {
                    id = obj.GetString("id"),
                    states = 0,
                    code = "2001",
                    lookid = obj.GetString("lookid"),
                    name = obj.GetString("name"),
                    showorder = obj.GetInt32("showorder"),
                    by_set = obj.GetBoolean("bysys"),
                    byout = obj.GetBoolean("byout"),
                    value_bit = obj.GetBoolean("value_bit"),
                    comment = obj.GetString("comment"),
                    username = self.UserName,
                    opdate = self.GetDate,
                    by_set2 = obj.GetBoolean("by_set2"),
                    by_set3 = obj.GetBoolean("by_set3"),
                    by_not_vsb = obj.GetBoolean("by_not_vsb"),
                    by_shortcut = obj.GetString("by_shortcut")
                };

                // The id written here comes straight from the request and is reused for the
                // shortcut refresh.
                da.add(db, item);

                da.refreshShortCut(db, item.id);
            }
        }

        [Cloud.Public.ApiAttr("archives.skfs.item.edit", "编辑收款方式")]
        public void Edit()
        {
            DbObject _obj = self.GetDbObject;

            self.CheckStringParams("编号", _obj.GetString("lookid"), true, 301);
            self.CheckStringParams("名称", _obj.GetString("name"), true, 301);

            using (DbBase db = self.GetDbBase())
            {
                DASkfs _da = new DASkfs();

                // checkValue runs before the stored record is loaded, so it sees only the incoming
                // values.
                _da.checkValue(db, _obj);

                // The stored item is looked up by its id, so a changed code is compared with the stored one.
                DbObject original = _da.getSkfsItem(db, _obj.GetString("id"));

                // An empty result means no stored record has the request id.
                if (original.IsEmpty())
                {
                    self.ShowRaiseMessage("收款方式不存在！");
                }

                // Range checks run only when lookid changes, so a record that already sits in a
                // reserved range can be saved with its code unchanged. The upper check has no
                // ceiling here: 12000 triggers the message in Edit, although Add lets it through.
                if (original.GetString("lookid") != _obj.GetString("lookid"))
                {
                    int _lkid = 0;

                    int.TryParse(_obj.GetString("lookid"), out _lkid);

                    if (_lkid > 2000 && _lkid < 2999)
                    {
                        self.ShowRaiseMessage("不允许建立系统默认编号范围！");
                    }

                    // 系统内置收款方式编号 9000 以上
                    if (_lkid > 9000)
                    {
                        self.ShowRaiseMessage("不允许建立系统默认编号范围！");
                    }
                }

                // Unlike Add, this object has no id or code, and states comes from the request.
                // The id is passed to edit separately.
                var item = new
                {
                    states = _obj.GetInt32("states"),
                    lookid = _obj.GetString("lookid"),
                    name = _obj.GetString("name"),
                    showorder = _obj.GetInt32("showorder"),
                    value_bit = _obj.GetBoolean("value_bit"),
                    byout = _obj.GetBoolean("byout"),
                    comment = _obj.GetString("comment"),
                    username = self.UserName,
                    opdate = self.GetDate,
                    by_set = _obj.GetBoolean("bysys"),
                    by_set2 = _obj.GetBoolean("by_set2"),
                    by_set3 = _obj.GetBoolean("by_set3"),
                    by_not_vsb = _obj.GetBoolean("by_not_vsb"),
                    by_shortcut = _obj.GetString("by_shortcut")
                };

                // 确认是系统预置
                var sys = _da.getsysSkfs(db, item.lookid);

                // 系统预置收款方式
                if (!sys.IsEmpty())
                {
                    // 任何收款方式，由系统预置为不允许修改为退货，则显示提示信息

                    if (!item.by_set)// 是否允许部分退货
                    {
                        // The message is raised only when the request clears bysys and the
                        // matching preset has byout set.
                        if (sys.GetBoolean("byout"))
                        {
                            self.ShowRaiseMessage(string.Format("收款方式【{0}】不可部份退货！", sys.GetString("name")));
                        }
                    }


                }



                if (item.by_not_vsb)
                {
                    // The check compares against the literal cash name, so it follows the name
                    // being saved rather than the id.
                    if (item.name == "现金")
                    {
                        self.ShowRaiseMessage("不允许隐藏当前收款方式！");
                    }
                }

                // The edit and shortcut refresh both use the request id.
                _da.edit(db, item, _obj.GetString("id"));

                _da.refreshShortCut(db, _obj.GetString("id"));
            }
        }
        #endregion

        #region 删除收款方式
        [Cloud.Public.ApiAttr("archives.skfs.item.del", "删除收款方式")]
        public void Del()
        {
            // The id is read from the raw request parameter instead of the DbObject.
            string id = self.Get("id").Value;

            self.CheckStringParams("收款方式", id, true, 301);

            using (DbBase db = self.GetDbBase())
            {
                DASkfs _da = new DASkfs();

                // This layer deletes by id with no existence or preset check of its own.
                _da.del(db, id);
            }
        }
        #endregion

        #region 停用 / 启用
        [Cloud.Public.ApiAttr("archives.skfs.states.edit", "编辑收款方式状态")]
        public void EditStates()
        {
            string id = self.Get("id").Value;

            self.CheckStringParams("收款方式", id, true, 301);

            // ToInt32 converts the requested state; -1 is the value guarded below.
            int _states = self.Get("states").ToInt32();

            using (DbBase db = self.GetDbBase())
            {
                DASkfs _da = new DASkfs();

                if (_states == -1)
                {
                    // The guard compares the record id with "2001" rather than comparing lookid or
                    // code. Any other id, or any state other than -1, goes straight to the update.
                    if (id == "2001")
                    {
                        self.ShowRaiseMessage("不允许停用【现金】收款方式！");
                    }
                }

                // Only the states column is sent for the record with this id.
                _da.editStates(db, new { states = _states }, id);
            }
        }
        #endregion
    }
}
