/*
 * Handles the create, update, delete, query, lock-date and parameter operations for depot records
 * in B_DEPOT, each exposed as an API method. Every method opens its own database connection from
 * self.GetDbBase inside a using block, reads request values from self, and hands the SQL work to a
 * new DADepot. Write paths keep a fixed order: they validate required fields, run
 * DADepot.CheckData, write the row, then remove the depot's Redis parameter key and publish a
 * RabbitMQ message. Per-depot settings live as a JSON object in the paramjson column, which
 * several methods fill from registered defaults or from user input.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;

using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using Cloud.Public.BusinessLogic;
using Cloud.Public.BusinessLogic.system;
using GARLAVEX.Archives.BusinessLogic;
using GARLAVEX.Archives.DataAccess;
using Cloud.Public.BusinessLogic.RabbitMQ;

namespace GARLAVEX.Archives.BusinessLogic
{	    
    /**
    * @date 2013-08-10
    * @brief 仓店档案业务处理类
    */	
    [ApiAttr("仓店档案业务处理")]
    public class BLDepot : BaseBusiness
    {
        #region 仓店档案业务处理类方法
        /**
        * @date 2013-08-10
        * @brief 添加仓店档案
        * @return void
        */
        [ApiAttr("archives.depot.item.add", "添加仓店档案")]
        public void Add()
        {
            // Builds the full insert object from the request before any check runs. The connection
            // is disposed when the block ends, so every database call here must stay inside it.
            using (DbBase db = self.GetDbBase())
            {
                /* 生成数据库操作对象 */
                DADepot da = new DADepot();

                DbObject para = self.GetDbObject;
                // Some values are fixed here rather than taken from the request. ls_count starts
                // at 0, zmlockdate starts at "1900-01-01", and paramjson starts as the JSON of an
                // empty DbObject. creator and creationdate come from the session user and clock,
                // not from the caller.
                var obj = new
                {
                    /* ID */
                    id = para.GetString("id"),
                    ls_count = 0,
                    /* 仓店编号 */
                    depotid = para.GetString("depotid"),
                    /* 店铺名称 */
                    s_name = para.GetString("s_name"),
                    /* 法定名称 */
                    f_name = para.GetValue("f_name"),
                    /* 商户类型 */
                    d_type = para.GetValue("d_type"),
                    /* 上级结算方 */
                    merchant_id = para.GetString("merchant_id"),
                    /* 上级店铺编号 */
                    parentid = para.GetString("parentid"),
                    /* 助记码 */
                    helpid = para.GetString("helpid"),
                    /* 联系地址 */
                    st_area = para.GetValue("st_area"),
                    /* 省份 */
                    st_province = para.GetValue("st_province"),
                    /* 地级市 */
                    st_city = para.GetValue("st_city"),
                    /* 县区 */
                    st_district = para.GetValue("st_district"),
                    /* 联系人 */
                    st_lx_name = para.GetValue("st_lx_name"),
                    /* 手机号 */
                    st_phone = para.GetValue("st_phone"),
                    /* 电话 */
                    st_tel = para.GetValue("st_tel"),
                    /* 传真 */
                    st_fax = para.GetValue("st_fax"),
                    /* 邮政编码 */
                    st_number = para.GetValue("st_number"),
                    /* 店铺地址 */
                    st_add = para.GetValue("st_add"),
                    /* 银行 */
                    st_bank = para.GetValue("st_bank"),
                    /* 备注 */
                    comment = para.GetValue("comment"),
                    /* 创建人 */
                    creator = self.UserName,
                    /* 创建时间 */
                    creationdate = self.GetDate,
                    /* 锁账日期 */
                    zmlockdate = "1900-01-01",
                    /* 经度 */
                    st_longitude = para.GetValue("st_longitude"),
                    /* 纬度 */
                    st_latitude = para.GetValue("st_latitude"),
                    /* 默认开始时间 */
                    st_sale_begdate = para.GetValue("st_sale_begdate"),
                    /* 默认结束时间 */
                    st_sale_enddate = para.GetValue("st_sale_enddate"),
                    /* 默认收货人 */
                    st_sale_name = para.GetValue("st_sale_name"),
                    /* 仓店分类 */
                    st_depotclassify = para.GetValue("st_depotclassify"),
                    /* 仓店面积 */
                    st_depotarea = para.GetValue("st_depotarea"),
                    /* 巡店员 */
                    st_commissioner = para.GetValue("st_commissioner"),
                    st_level = para.GetValue("st_level"),
                    st_mail = para.GetValue("st_mail"),
                    st_sup_area = para.GetValue("st_sup_area"),
                    //仓店参数
                    wms_depot_set = para.GetValue("wms_depot_set"),
                    //仓店参数json
                    paramjson = JsonHelper.AsJson(new DbObject()),
                    st_take = para.GetValue("st_take")
                };

                /* 参数检查 */
                self.CheckStringParams("仓店编号", obj.depotid, true, 301);
                // The three required-field checks use code 301 and sit before CheckData and the
                // insert. A missing code, name or settlement party is therefore reported before
                // the database is touched.
                self.CheckStringParams("仓店名称", obj.s_name, true, 301);
                self.CheckStringParams("上级结算方", obj.merchant_id, true, 301);

                /* 业务检查 */
                da.CheckData(db, new { id = obj.id, depotid = obj.depotid, helpid = obj.helpid });

                /* 添加仓店档案记录 */
                da.Add(db, obj);

                //通讯商品档案推送
                ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson(self.Params)),
                                         EnumProducterType.BASE_CHANNEL, obj.id);
            }
        }

        /**
        * @date 2013-08-10
        * @brief 删除仓店档案
        * @return void
        */
        [ApiAttr("archives.depot.item.del", "删除仓店档案")]
        public void Del()
        {
            // Delete reads only the "id" request value and passes it to DADepot.Del. Unlike Add
            // and Edit, it clears no Redis key and publishes no message.
            using (DbBase db = self.GetDbBase())
            {
                /* 获取需要删除的仓店档案 */
                string depotid = self.Get("id").Value;

                /* 检查参数id */
                self.CheckStringParams("id", depotid, true, 301);

                /* 生成数据库操作对象 */
                DADepot da = new DADepot();

                /* 删除对应的仓店档案 */
                da.Del(db, depotid);
            }
        }

        /**
        * @date 2013-08-10
        * @brief 编辑仓店档案信息
        * @return void
        */
        [ApiAttr("archives.depot.item.edit", "编辑仓店档案")]
        public void Edit()
        {
            // Update runs in this order: detect an ec_depot_set change, rebuild the row object,
            // validate, CheckData, write the row and the stock limits, clear the Redis key, sync
            // user depot codes, then publish. The first step must read the stored value before
            // da.Edit overwrites it.
            using (DbBase db = self.GetDbBase())
            {
                /* 获取需要修改的数据信息 */
                DbObject para = self.GetDbObject;
                // id is the row key used for the WHERE clauses below. depotid in the object is the
                // business code, and it may change in this edit.
                string id = para.GetString("id");

                //增加一个开关，判断是否有修改ec_depot_set，那么推送基础档案到PopStore
                int oldecset = db.QueryItem("SELECT CAST(ec_depot_set AS INT) AS ec_depot_set "
                    + "FROM B_DEPOT WHERE id=@id", new { id = id }).GetInt32("ec_depot_set");
                // The stored flag is read with CAST AS INT, so it compares as 0 or 1 against the
                // requested boolean. Two transitions publish BASE_ECSET_CANCEL with an empty id
                // before the row is saved: stored 1 with requested false, and stored 0 with
                // requested true. When stored and requested values match, nothing is sent.
                if (oldecset == 1 && para.GetBoolean("ec_depot_set") == false)
                {
                    //通讯商品档案推送
                    ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson(self.Params)),
                                                 EnumProducterType.BASE_ECSET_CANCEL, "");
                }
                else if (oldecset == 0 && para.GetBoolean("ec_depot_set") == true)
                {
                    //通讯商品档案推送
                    ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson(self.Params)),
                                                 EnumProducterType.BASE_ECSET_CANCEL, "");
                }

                // The update object holds many fields Add does not set, such as floor, rent, bond,
                // back-rates and ec_* ordering settings. It records the modifier and modified date
                // from the session, and it omits id, creator and zmlockdate, so those columns are
                // not part of this write.
                var obj = new
                {
                    /* 门店编号 */
                    depotid = para.GetString("depotid"),
                    /* 店铺名称 */
                    s_name = para.GetString("s_name"),
                    /* 法定名称 */
                    f_name = para.GetValue("f_name"),
                    /* 商户类型 */
                    d_type = para.GetValue("d_type"),
                    /* 上级结算方 */
                    merchant_id = para.GetString("merchant_id"),
                    /* 上级店铺编号 */
                    parentid = para.GetString("parentid"),
                    /* 助记码 */
                    helpid = para.GetString("helpid"),
                    /* 联系地址 */
                    st_area = para.GetValue("st_area"),
                    /* 省份 */
                    st_province = para.GetValue("st_province"),
                    /* 地级市 */
                    st_city = para.GetValue("st_city"),
                    /* 县区 */
                    st_district = para.GetValue("st_district"),
                    /* 联系人 */
                    st_lx_name = para.GetValue("st_lx_name"),
                    /* 手机号 */
                    st_phone = para.GetValue("st_phone"),
                    /* 电话 */
                    st_tel = para.GetValue("st_tel"),
                    /* 传真 */
                    st_fax = para.GetValue("st_fax"),
                    /* 邮政编码 */
                    st_number = para.GetValue("st_number"),
                    /* 店铺地址 */
                    st_add = para.GetValue("st_add"),
                    /* 银行 */
                    st_bank = para.GetValue("st_bank"),
                    /* 备注 */
                    comment = para.GetValue("comment"),

                    /* 楼层 */
                    st_floor = para.GetValue("st_floor"),
                    /* 所占比例 */
                    st_proportion = para.GetValue("st_proportion"),
                    /* 楼层主管 */
                    st_floor_manager = para.GetValue("st_floor_manager"),
                    /* 集装箱类型 */
                    st_container_type = para.GetValue("st_container_type"),
                    /* 商圈 */
                    st_buss_circle = para.GetValue("st_buss_circle"),
                    /* 档口数量 */
                    st_disp_num = para.GetValue("st_disp_num"),
                    /* 店铺规模 */
                    st_shop_scale = para.GetValue("st_shop_scale"),
                    /* 品牌数量 */
                    st_shop_bdsums = para.GetValue("st_shop_bdsums"),
                    /* 进场日期 */
                    st_entry_date = para.GetValue("st_entry_date"),
                    /* 撤场日期 */
                    st_take_date = para.GetValue("st_take_date"),
                    /* 账户名 */
                    st_bank_name = para.GetValue("st_bank_name"),
                    /* 账号 */
                    st_bank_account = para.GetValue("st_bank_account"),
                    /* 业务人数 */
                    st_buss_empcount = para.GetValue("st_buss_empcount"),
                    /* 合同有效开始时间 */
                    st_contract_bgdate = para.GetValue("st_contract_bgdate"),
                    /* 合同有效结束时间 */
                    st_contract_eddate = para.GetValue("st_contract_eddate"),
                    /* 店铺编码 */
                    st_store_code = para.GetValue("st_store_code"),
                    /* 财政商户号码 */
                    st_finan_code = para.GetValue("st_finan_code"),
                    /* 修改人 */
                    modifier = self.UserName,
                    /* 修改时间 */
                    modifieddate = self.GetDate,
                    /* 经度 */
                    st_longitude = para.GetValue("st_longitude"),
                    /* 纬度 */
                    st_latitude = para.GetValue("st_latitude"),
                    /* 通讯商品翻新 */
                    ec_depot_set = para.GetValue("ec_depot_set"),
                    /* 收货仓库编号 */
                    ec_depotid = para.GetValue("ec_depotid"),
                    /* 缺货比例 */
                    ec_stock_scale = para.GetValue("ec_stock_scale"),
                    /* 安全库存量 */
                    safe_num = para.GetValue("safe_num"),
                    //缺货订货
                    ec_stock_set = para.GetValue("ec_stock_set"),
                    //调货订货
                    ec_vs_set = para.GetValue("ec_vs_set"),
                    //调出仓位
                    ec_vs_depotid = para.GetValue("ec_vs_depotid"),
                    //调货比例
                    ec_vs_scale = para.GetValue("ec_vs_scale"),
                    //默认开始时间
                    st_sale_begdate = para.GetValue("st_sale_begdate"),
                    //默认结束时间
                    st_sale_enddate = para.GetValue("st_sale_enddate"),
                    //默认收货人
                    st_sale_name = para.GetValue("st_sale_name"),
                    /* 仓店分类 */
                    st_depotclassify = para.GetValue("st_depotclassify"),
                    /* 仓店面积 */
                    st_depotarea = para.GetValue("st_depotarea"),
                    /* 巡店员 */
                    st_commissioner = para.GetValue("st_commissioner"),
                    st_level = para.GetValue("st_level"),
                    st_mail = para.GetValue("st_mail"),
                    st_sup_area = para.GetValue("st_sup_area"),
                    //仓店参数
                    wms_depot_set = para.GetValue("wms_depot_set"),
                    //店铺折扣
                    p_dh_backrate = para.GetValue("p_dh_backrate"),
                    p_bh_backrate = para.GetValue("p_bh_backrate"),
                    p_ph_backrate = para.GetValue("p_ph_backrate"),
                    p_dx_backrate = para.GetValue("p_dx_backrate"),
                    p_md_backrate = para.GetValue("p_md_backrate"),
                    st_take = para.GetValue("st_take"),
                    //水电费
                    st_hydropower_sums = para.GetValue("st_hydropower_sums"),
                    //摊位租金
                    st_rent_sums = para.GetValue("st_rent_sums"),
                    st_rent_mode = para.GetValue("st_rent_mode"),
                    //保证金
                    st_bond_sums = para.GetValue("st_bond_sums"),
                    st_exp_comment = para.GetValue("st_exp_comment")
                };

                /* 参数检查 */
                self.CheckStringParams("仓店编号", obj.depotid, true, 301);
                // Same required-field rules as Add. CheckData then receives the existing id so it
                // can tell the row being edited apart from other rows that share its code or help
                // code.
                self.CheckStringParams("仓店名称", obj.s_name, true, 301);
                self.CheckStringParams("上级结算方", obj.merchant_id, true, 301);

                /* 生成数据库操作对象 */
                DADepot da = new DADepot();

                /* 业务检查 */
                da.CheckData(db, new { id = id, depotid = obj.depotid, helpid = obj.helpid });

                /* 修改仓店档案记录 */
                da.Edit(db, obj, id);

                //保存门店参数设置，最大库存数，最大库款
                da.SaveDepotParams(db, new {
                    p_max_kc_num = para.GetValue("p_max_kc_num"),
                    p_max_kc_sum = para.GetValue("p_max_kc_sum"),
                    update_date = DateTime.Now,
                    update_name = self.UserName
                }, para.GetString("id"));
                                
                // The cache key is the prefix plus the database name and the row id, e.g. database
                // "d1" and id "12" give "cloudstore.depot.params:d1.depot.12". Removing it after
                // the save means the next reader cannot get the old cached parameters.
                string key = "cloudstore.depot.params:" + self.DbNameBase() + ".depot." + id;
                using (RedisHelper rh = new RedisHelper())
                {
                    // The key is removed only if it exists, so an uncached depot costs one lookup
                    // and no error.
                    if (rh.ExistsKey(key)) rh.Remove(key);
                }

                // Copies the possibly changed depot code onto every plat_user row linked to this
                // depot's id. isnull(depot_id,0) makes users with a null depot_id compare as 0.
                string sql = "update plat_user set depotid = @depotid where isnull(depot_id,0) = @depot_id;";
                db.Execute(sql, new { depotid = obj.depotid, depot_id = para.GetString("id") });

                //通讯商品档案推送
                ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson(self.Params)),
                                         EnumProducterType.BASE_CHANNEL, id);
            }
        }

        /**
        * @date 2013-08-10
        * @brief 根据仓店编号获取仓店信息
        * @return CloudDataEntity
        */
        [ApiAttr("archives.depot.list.get", "查询仓店档案")]
        public CloudDataEntity Query()
        {
            /* 定义服务器端返回JSON对象 */
            CloudDataEntity returnValue = new CloudDataEntity();

            // All request parameters go straight to PageQuery, so paging and filters (including
            // the settlement-party id) are read there. The DbArray result is serialized with
            // ModelTofastJSON into Data.
            using (DbBase db = self.GetDbBase())
            {
                // The id (the settlement party) reaches PageQuery through the full parameter set.

                /* 生成数据库操作对象*/
                DADepot query = new DADepot();
                DbArray depot = query.PageQuery(db, self.Params);

                returnValue.Data = JsonHelper.ModelTofastJSON(depot);
            }
            /* 返回结果 */
            return returnValue;
        }

        /**
        * @date 2013-08-10
        * @brief 编辑仓店档案状态
        * @remark 1:启用状态为1
        *          2，其它为禁用状态（0)
        * @return void
        */
        [ApiAttr("archives.depot.states.edit", "编辑仓店档案状态")]
        public void EditStates()
        {
            // Status change looks up the depot first and raises a message when the record is
            // missing or has an empty code or name. Only after these checks does it write the
            // status.
            using (DbBase db = self.GetDbBase())
            {
                /* 获取界面传递的参数信息 */
                string depotid = self.Get("id").Value;
                // ToInt32 turns the states value into the integer written to the row.
                int states = self.Get("states").ToInt32();
                /* 检查参数id */
                self.CheckStringParams("id", depotid, true, 301);

                /* 生成数据库操作对象 */
                DADepot da = new DADepot();

                // GetDepot loads the row by id. An empty object means no row was found.
                DbObject obj = da.GetDepot(db, depotid);
                if (obj.IsEmpty()) 
                {
                    self.ShowRaiseMessage("店铺资料已删除，不允许此操作！");
                }
                if (obj.IsNullOrEmpty("depotid"))
                {
                    self.ShowRaiseMessage("店铺编号为空，不允许此操作！");
                }
                if (obj.IsNullOrEmpty("s_name"))
                {
                    self.ShowRaiseMessage("店铺名称为空，不允许此操作！");
                }

                // The status write comes before ApplyDepot on the same connection. The user
                // data-permission refresh for this depot, the cache removal and the publish all
                // follow it.
                da.EditStates(db, states, depotid);

                /* 应用所有仓店档案 */
                BLUserDataPower userpower = new BLUserDataPower(self.Params);
                userpower.ApplyDepot(db, depotid);

                // Same key format as Edit, built from the row id, so a status change also drops
                // any cached parameters.
                string key = "cloudstore.depot.params:" + self.DbNameBase() + ".depot." + depotid;
                using (RedisHelper rh = new RedisHelper())
                {
                    if (rh.ExistsKey(key)) rh.Remove(key);
                }

                //通讯商品档案推送
                ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson(self.Params)),
                                         EnumProducterType.BASE_CHANNEL, depotid);
            }
        }

        /**
        * @date 2013-08-12
        * @brief 根据个人信息获取仓店信息
        * @return CloudDataEntity
        */
        [ApiAttr("archives.depot.page.get", "查询仓店档案列表")]
        public CloudDataEntity QueryDpt()
        {
            /* 定义服务器端返回数据对象*/
            CloudDataEntity returnValue = new CloudDataEntity();
            // The result format depends on whether the request has filter_data. With filter_data,
            // queryDptdata's result is serialized with ModelToJson; without it, queryDpt's return
            // value is assigned to Data as is.
            using (DbBase db = self.GetDbBase())
            {
                /*生成数据库操作对象*/
                DADepot query = new DADepot();
                // CheckParameter tests only whether filter_data is present among the request
                // parameters.
                if (self.Params.CheckParameter("filter_data"))
                {
                    returnValue.Data = JsonHelper.ModelToJson(query.queryDptdata(db, self.Params));
                }
                else
                {
                    returnValue.Data = query.queryDpt(db,self.Params);
                }
            }
            /* 返回结果 */
            return returnValue;
        }

        /**
        * @date 2013-08-12
        * @brief 批量设置店铺锁定日期
        * @return void
        */
        [ApiAttr("archives.depot.zmlockdate.list.set", "批量锁定店铺帐目日期")]
        public void LockDepotDate()
        {
            // One date, read from filter_date, is applied to every depot object in the request
            // array. All edits run inside one transaction.
            DateTime date = self.Get("filter_date").ToDateTime();
            using (DbBase db = self.GetDbBase())
            {
                DbArray d = self.GetDbArray;
                // The transaction opens before the loop and Commit is called only after the last
                // row. If a row throws, Commit is never reached, even for rows already edited. For
                // example, with three rows where the second fails, only the first has been edited
                // when the exception leaves.
                db.BeginTransaction();
                DADepot da = new DADepot();
                foreach (DbObject list in d)
                {                    
                    // A true result from CheckMerchantLock stops the loop. The depot is then
                    // reloaded only to put its code and name into the error text.
                    if (da.CheckMerchantLock(db, list.GetString("id"), date))
                    {
                        /* 获取仓店档案 */
                        var depot = da.GetDepot(db, list.GetString("id"));
                        throw new ResultException(depot.GetString("depotid") + "[" + depot.GetString("s_name") +"] 店铺锁账日期不能锁账到当前结算方之前！");
                    }

                    // Only the lock date and the modifier fields are passed. This shows da.Edit
                    // accepts a partial object and updates just the properties it is given.
                    var st_zmlockdate = new
                    {
                        zmlockdate = date,
                        modifier = self.UserName,
                        modifieddate = self.GetDate
                    };
                    da.Edit(db, st_zmlockdate, list.GetString("id"));
                }
                db.Commit();
            }
        }

        /**
        * @date 2013-08-12
        * @brief 设置店铺锁定日期
        * @return void
        */
        [ApiAttr("archives.depot.zmlockdate.item.set", "锁定店铺帐目日期")]
        public void LockDepotItemDate()
        {
            // Single-depot form of the lock: the id and zmlockdate come from the request object
            // instead of a shared filter date, with the same check and the same transaction
            // pattern.
            using (DbBase db = self.GetDbBase())
            {
                db.BeginTransaction();
                DbObject obj = self.GetDbObject;
                DADepot da = new DADepot();

                // GetDateTime converts the request's zmlockdate once for the check and again for
                // the update. Both uses read the same key, so they get the same value.
                if (da.CheckMerchantLock(db, obj.GetString("id"), obj.GetDateTime("zmlockdate")))
                {
                    /* 获取仓店档案 */
                    var depot = da.GetDepot(db, obj.GetString("id"));
                    throw new ResultException(depot.GetString("depotid") + "[" + depot.GetString("s_name") + "] 店铺锁账日期不能锁账到当前结算方之前！");
                }

                var st_zmlockdate = new
                {
                    zmlockdate = obj.GetDateTime("zmlockdate"),
                    modifier = self.UserName,
                    modifieddate = self.GetDate
                };
                da.Edit(db, st_zmlockdate, obj.GetString("id"));
                db.Commit();
            }
        }

        /**
        * @date 2014-02-22
        * @brief 重新应用参数
        * @return void
        */
        [ApiAttr("archives.depot.params.apply", "重新应用所有店铺参数")]
        public void ParamsApply()
        {
            // Writes nothing to the database. It lists all depots and removes each depot's Redis
            // parameter key, so every depot reloads its parameters on next use.
            using (DbBase db = self.GetDbBase())
            {
                DADepot da = new DADepot();
                DbArray depot = da.getdptList(db);
                foreach (DbObject d in depot)
                {
                    // This key uses CloudHelper.BaseDB() for the database part, while Edit and
                    // EditStates use self.DbNameBase(). The removal only matches those keys when
                    // both give the same name.
                    string key = "cloudstore.depot.params:" + CloudHelper.BaseDB() + ".depot." + d.GetString("id");
                    // A new RedisHelper is created and disposed for each depot, so a long list
                    // opens that many connections in turn.
                    using (RedisHelper rh = new RedisHelper())
                    {
                        if (rh.ExistsKey(key)) rh.Remove(key);
                    }
                }
            }
        }

        /**
        * @date 2014-02-22
        * @brief 批量更新店铺参数
        * @return void
        */
        [ApiAttr("archives.depot.params.batch.set", "批量设置店铺参数")]
        public void BatchSetParams()
        {
            // filter_params is passed to batchSetParams as a raw string, along with the full
            // request parameters. VarIsEmpty checks it under the label shown to the user.
            string filter_params = self.Get("filter_params").Value;
            self.VarIsEmpty("店铺参数", filter_params);
            using (DbBase db = self.GetDbBase())
            {
                DADepot da = new DADepot();
                da.batchSetParams(db, filter_params, self.Params);
            } 
        }

        /**
        * @date 2014-02-26
        * @brief 设置店铺默认参数
        * @return void
        */
        [ApiAttr("archives.depot.params.default.set", "设置店铺默认参数")]
        public void SetDefaultDepotParams()
        {
            // A null, empty or whitespace-only depot_id raises a message before any connection is
            // opened.
            string depot_id = self.Get("depot_id").Value;
            if (string.IsNullOrWhiteSpace(depot_id)) { self.ShowRaiseMessage("店铺编号不能为空！");}

            using (DbBase db = self.GetDbBase())
            {                
                // The shared private helper does the work, so this endpoint and any other caller
                // write identical default JSON.
                setDefaultDptParams(db, depot_id);                                                
            } 
        }


        /**
        * @date 2014-02-22
        * @brief 获取店铺默认参数
        * @return CloudDataEntity
        */
        [ApiAttr("archives.depot.params.default.get", "获取店铺默认参数")]
        public CloudDataEntity GetdefaultDepotParams()
        {           
            // Returns the registered defaults without saving them. Each registered parameter
            // becomes one property, from FieldName to DefaultValue, in a JSON object.
            using (DbBase db = self.GetDbBase())
            {
                CloudDataEntity rs = new CloudDataEntity();
                // ArchivesDepotParamRegister supplies the list of depot parameters and their
                // defaults. Its GetParams call reads through the open connection.
                Cloud.Params.BusinessLogic.ArchivesDepotParamRegister ap = new Cloud.Params.BusinessLogic.ArchivesDepotParamRegister();
                List<BusinessParamEntity> defaultdata = ap.GetParams(db);
                DbObject jsondata = new DbObject();
                foreach (BusinessParamEntity bpe in defaultdata)
                {
                    jsondata.Add(bpe.FieldName, bpe.DefaultValue);
                }
                rs.Data = JsonHelper.AsJson(jsondata);

                return rs;
            }
        }

        /**
        * @date 2014-02-26
        * @brief 批量设置店铺参数
        * @return void
        */
        [ApiAttr("archives.depot.params.batch.user.set", "批量设置选定店铺的参数")]
        public void UserBatchSetParams()
        {
            // Sets one key in paramjson for every depot the current user may see. The request
            // object carries key, value and fieldtype, and the value must not be blank.
            DbObject filter_params = self.GetDbObject;
            if (string.IsNullOrWhiteSpace(filter_params.GetString("value"))) { self.ShowRaiseMessage("没有修改参数值，不允许此操作！"); }   

            string key = filter_params.GetString("key");
            // fieldtype chooses how the raw value is converted before it is stored, as set below.
            int fieldtype = filter_params.GetInt32("fieldtype");
            using (DbBase db = self.GetDbBase())
            {
                // AddPowerDepot prepares the #dpt temp table from the request parameters. The
                // following select joins it to b_depot, so only depots listed there are updated.
                SqlBuilderEntity sb = new SqlBuilderEntity(db, self.Params);
                sb.AddPowerDepot(self.Params);
                sb.AppendLine("select b.id,b.paramjson from #dpt a,b_depot b where a.id = b.id;");
                DbArray queryrs = sb.Query();

                foreach (DbObject depot in queryrs)
                {
                    DbObject paramjson = new DbObject();
                    // A blank paramjson column, or one that parses to null, starts from an empty
                    // object. This keeps the Set calls below working on a non-null value.
                    if (!string.IsNullOrWhiteSpace(depot.GetString("paramjson")))
                    {
                        paramjson = JsonHelper.JsonToDbObject(depot.GetString("paramjson"));
                    }
                    if (paramjson == null) { paramjson = new DbObject(); }

                    // The value is first stored as a string, and known field types then overwrite
                    // it with a converted value. The mapping is 0 date, 1 and 4 string, 2 int, 3
                    // decimal and 5 boolean; any other type keeps the string. For example,
                    // fieldtype 2 with value "5" stores the number 5.
                    paramjson.Set(key, filter_params.GetString("value"));
                    if (fieldtype == 0) { paramjson.Set(key, filter_params.GetDateTime("value"));}
                    if (fieldtype == 1) { paramjson.Set(key, filter_params.GetString("value"));}
                    if (fieldtype == 2) { paramjson.Set(key, filter_params.GetInt32("value"));}
                    if (fieldtype == 3) { paramjson.Set(key, filter_params.GetDecimal("value"));}
                    if (fieldtype == 4) { paramjson.Set(key, filter_params.GetString("value"));}
                    if (fieldtype == 5) { paramjson.Set(key, filter_params.GetBoolean("value"));}

                    // The whole JSON is written back, so other keys already in the column are
                    // kept. Each depot is updated on its own without a transaction, and no Redis
                    // key is cleared here.
                    db.Update("b_depot", new {paramjson = JsonHelper.AsJson(paramjson)},new { id = depot.GetString("id")});
                }
            }
        }

        #region 私有方法

        /// <summary>
        /// Builds the same FieldName-to-DefaultValue object as GetdefaultDepotParams, but writes it
        /// into b_depot.paramjson for one depot. Every earlier key in that column is replaced, not
        /// merged. The method takes a DbFactory, and the DbBase from SetDefaultDepotParams is
        /// passed as that.
        /// </summary>
        private void setDefaultDptParams(DbFactory db, string depot_id)
        {
            Cloud.Params.BusinessLogic.ArchivesDepotParamRegister ap = new Cloud.Params.BusinessLogic.ArchivesDepotParamRegister();
            List<BusinessParamEntity> defaultdata = ap.GetParams(db);
            DbObject jsondata = new DbObject();
            foreach (BusinessParamEntity bpe in defaultdata)
            {
                jsondata.Add(bpe.FieldName, bpe.DefaultValue);
            }   
            db.Update("b_depot", new { paramjson = JsonHelper.AsJson(jsondata) }, new { id = depot_id });
        }

        #endregion

        #endregion
    }
}
