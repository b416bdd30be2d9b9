/*
 * Exposes API endpoints for an archives admin screen that read and change which styles and depots
 * take part in e-commerce and NEXT synchronisation, and which depots upload retail sales to NEXT.
 * Each endpoint opens a base database connection and passes the reads and writes to
 * DAStyleArchAdmin. After a change it publishes RabbitMQ messages through ProducterHelper so that
 * consumers refresh styles, depot stock sharing, VIP members and stock. The selection endpoints
 * first copy the posted rows into a table in the temp database with GetTMPtable, then join that
 * table against b_style or b_depot. Several endpoints write depot_id into the shared self.Params
 * inside a loop, so later messages in the same request see the last value written.
 */
using Cloud.Public;
using Cloud.Public.BusinessLogic.RabbitMQ;
using Cloud.Public.Entity;
using GARLAVEX.Archives.DataAccess;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace GARLAVEX.Archives.BusinessLogic
{
    /// <summary>
    /// Endpoints are the methods tagged with ApiAttr. Each takes its input from self.Params,
    /// self.Get, self.GetDbObject or self.SystemParams rather than from method arguments, and
    /// reports failure by throwing, for example ResultException.
    /// </summary>
    [ApiAttr("档案管理-款式档案设置-业务管理")]
    public class BLStyleArchAdmin : BaseBusiness
    {
        /// <summary>
        /// Passes the whole request parameter set to DAStyleArchAdmin.QueryStyle and returns its
        /// result unchanged in Data. The base connection is disposed as soon as that call returns.
        /// </summary>
        [ApiAttr("archives.styleach.admin.data.get", "生成查询的款式临时表")]
        public CloudDataEntity QueryStyle()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                DAStyleArchAdmin styleArchAdmin = new DAStyleArchAdmin();
                result.Data = styleArchAdmin.QueryStyle(db, self.Params);
            }
            return result;
        }

        /// <summary>
        /// One endpoint serves both directions. When self.Params.CheckParameter("del") is true the
        /// rows are removed with ds.del, otherwise they are added with ds.add. The method returns
        /// nothing, so callers learn of errors only through exceptions.
        /// </summary>
        [ApiAttr("archives.styleach.admin.list.add", "设置款式不需同步BI")]
        public void Add()
        {
            using (var db = self.GetDbBase())
            {
                DAStyleArchAdmin ds = new DAStyleArchAdmin();
                if (self.Params.CheckParameter("del"))
                {
                    ds.del(db, self.Params);
                }
                else
                {
                    ds.add(db, self.Params);
                }
            }
        }

        #region 参与同步电商的款式
        /// <summary>
        /// Resolves the two style attributes mapped to NEXT's major and minor categories, validates
        /// them, then runs the query and returns the DataTable serialised to JSON.
        /// </summary>
        [ApiAttr("archives.stylesyncecset.list.query", "查询需要参与同步电商的款式")]
        public CloudDataEntity QueryStyleSyncECSet()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                // System parameters P1001027 and P1001028 name the attributes. When a parameter is
                // empty the literal attribute name is used instead, so the lookup always receives
                // a non-empty name.
                string fileName1 = string.IsNullOrEmpty(self.SystemParams.GetString("P1001027")) ? "款式大类" : self.SystemParams.GetString("P1001027");
                string fileName2 = string.IsNullOrEmpty(self.SystemParams.GetString("P1001028")) ? "款式小类" : self.SystemParams.GetString("P1001028");

                StyleAttributeFiled styleAttributeFiled = new StyleAttributeFiled();
                DbObject styleAttribute1 = styleAttributeFiled.QueryStyleAttribute(fileName1);
                DbObject styleAttribute2 = styleAttributeFiled.QueryStyleAttribute(fileName2);
                // A null or empty lookup result stops the request with a message naming the system
                // parameter to check, before any data query runs.
                if (styleAttribute1 == null || !(styleAttribute1.Count > 0))
                {
                    throw new ResultException("请检查【系统参数】【P1001027 F100商品属性对应Next商品大类】是否设置！");
                }
                if (styleAttribute2 == null || !(styleAttribute2.Count > 0))
                {
                    throw new ResultException("请检查【系统参数】【P1001028 F100商品属性对应Next商品小类】是否设置！");
                }

                // The two attributes must map to different "filed" values. For example, if both
                // parameters resolve to the same column, the request fails here instead of
                // returning a query that groups by one column twice.
                if (styleAttribute1["filed"].ToString().Equals(styleAttribute2["filed"].ToString()))
                {
                    throw new ResultException("【系统参数】【P1001027 F100商品属性对应Next商品大类】和【P1001028 F100商品属性对应Next商品小类】设置重复！");
                }

                DAStyleArchAdmin styleArchAdmin = new DAStyleArchAdmin();
                result.Data = JsonHelper.ModelToJson<DataTable>(styleArchAdmin.QueryStyleSyncECSet(db, self.Params, styleAttribute1, styleAttribute2));
            }
            return result;
        }

        /// <summary>
        /// Reads field_name from the JSON body. It fetches the change set with GetChangeStyle
        /// before EditStyleSyncECSet writes the update, so the change set is read from the rows as
        /// they stood before this request's update.
        /// </summary>
        [ApiAttr("archives.stylesyncecset.sync.edit", "修改是否参与同步电商的款式")]
        public CloudDataEntity EditStyleSyncECSet()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                DAStyleArchAdmin styleArchAdmin = new DAStyleArchAdmin();
                string fieldName = JsonHelper.JsonToDbObject(self.Params.Data).GetString("field_name");
                DbArray changeData = styleArchAdmin.GetChangeStyle(db, self.Params);
                // The changed ids are joined with commas for the stock query. For example, ids 12
                // and 15 give "12,15", and an empty change set gives an empty string.
                List<string> items = changeData.Select(x => x.GetString("id")).ToList();
                string item = string.Join(",", items.ToArray());
                styleArchAdmin.EditStyleSyncECSet(db, self.Params);
                // As in the depot edit, this step runs for ec_next_set even when no style was
                // switched on, so switching one off clears its stock-share flag too.
                if (fieldName == "ec_next_set")//修改
                {
                    styleArchAdmin.EditStyleStockShare(db, self.Params);
                    // Serialising and deserialising self.Params gives each message a new
                    // CloudParamEntity built from the current parameters. No rows are attached
                    // here; the message carries only the parameters.
                    ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson<CloudParamEntity>(self.Params)), EnumProducterType.EcSynNextStyle, "", null, "id");  //刷新电商款式下对应到NEXT的款式
                }
                // The follow-up messages are sent only when st_ec is 1 and at least one style
                // actually changed. Switching styles off, or an edit that changes nothing, sends
                // none of them.
                if (fieldName == "ec_next_set" && JsonHelper.JsonToDbObject(self.Params.Data).GetInt32("st_ec") == 1 && changeData.Count > 0)//点击修改生效
                {
                    ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson<CloudParamEntity>(self.Params)), EnumProducterType.sysncStyleEc, "", changeData, "id");
                    // Blocks the request thread for one second after sysncStyleEc is published and
                    // before the stock rows are read and the per-depot messages go out.
                    System.Threading.Thread.Sleep(1000);
                    DbArray depotstock = styleArchAdmin.GetChangeStyleStock(db, self.Params, item);
                    // Collects the distinct depot_id values in first-seen order. For example, rows
                    // (D1,C1), (D2,C2), (D1,C3) give [D1, D2].
                    List<string> depotItems = new List<string>();
                    foreach (DbObject stock in depotstock)
                    {
                        if (!depotItems.Contains(stock.GetString("depot_id")))
                        {
                            depotItems.Add(stock.GetString("depot_id"));
                        }
                    }
                    // For each depot, builds a list of {id: clothing_id} from that depot's rows
                    // and sends one andStockShareRelationDepotStock message. With the rows above,
                    // D1 gets [{id:C1},{id:C3}] and D2 gets [{id:C2}].
                    foreach (string depotItem in depotItems)
                    {
                        DbArray stockList = new DbArray();
                        foreach (DbObject stock in depotstock)
                        {
                            if (stock.GetString("depot_id").Equals(depotItem))
                            {
                                DbObject s = new DbObject();
                                s.Set("id", stock.GetString("clothing_id"));
                                stockList.Add(s);
                            }
                        }
                        // depot_id stays set in self.Params after the loop ends. The sysncEcStock
                        // message below is therefore built with the last depot's id.
                        self.Params.Set("depot_id", depotItem);
                        ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson<CloudParamEntity>(self.Params)), EnumProducterType.andStockShareRelationDepotStock, "", JsonHelper.JsonToDbArray(JsonHelper.ModelToJson<DbArray>(stockList)), "id");
                    }
                    // When P1001155 is on, one more stock sync message with the same changed style
                    // ids goes out after another one-second pause.
                    if (base.SystemParams.GetBoolean("P1001155"))
                    {
                        System.Threading.Thread.Sleep(1000);
                        ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson<CloudParamEntity>(self.Params)), EnumProducterType.sysncEcStock, "", changeData, "id");
                    }
                }
                // Success is set only after every publish has returned. An exception in any step
                // propagates and skips this line, though database writes made earlier in the
                // method were already executed.
                result.Success = true;
            }
            return result;
        }

        #endregion

        #region 参与同步电商的店铺
        /// <summary>
        /// Unlike the style query, this depot query needs no category attribute check and passes
        /// only the request parameters.
        /// </summary>
        [ApiAttr("archives.depotsyncecset.list.query", "查询需要参与同步电商的店铺")]
        public CloudDataEntity QueryDepotSyncECSet()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                DAStyleArchAdmin styleArchAdmin = new DAStyleArchAdmin();
                result.Data = JsonHelper.ModelToJson<DataTable>(styleArchAdmin.QueryDepotSyncECSet(db, self.Params));
            }
            return result;
        }
        /// <summary>
        /// Follows the same steps as EditStyleSyncECSet, using the depot methods and sysncDepotEc.
        /// When depots are switched on it also publishes their VIP members, and it never sends the
        /// P1001155 stock message.
        /// </summary>
        [ApiAttr("archives.depotsyncecset.sync.edit", "修改是否参与同步电商的店铺")]
        public CloudDataEntity EditDepotSyncECSet()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                DAStyleArchAdmin styleArchAdmin = new DAStyleArchAdmin();
                string fieldName = JsonHelper.JsonToDbObject(self.Params.Data).GetString("field_name");
                DbArray changeData = styleArchAdmin.GetChangeDepot(db, self.Params);
                List<string> items = changeData.Select(x => x.GetString("id")).ToList();
                string item = string.Join(",", items.ToArray());
                styleArchAdmin.EditDepotSyncECSet(db, self.Params);
                // As in the style edit, this step runs for ec_next_set even when no depot
                // changed.
                if (fieldName == "ec_next_set")//修改
                {
                    styleArchAdmin.EditDepotStockShare(db, self.Params);
                    ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson<CloudParamEntity>(self.Params)), EnumProducterType.EcSynNextStyle, "", null, "id");  //刷新电商店铺下对应到NEXT的店铺
                }
                if (fieldName == "ec_next_set" && JsonHelper.JsonToDbObject(self.Params.Data).GetInt32("st_ec") == 1 && changeData.Count > 0)//点击修改生效
                {
                   
                    ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson<CloudParamEntity>(self.Params)), EnumProducterType.sysncDepotEc, "", changeData, "id");
                    System.Threading.Thread.Sleep(1000);
                    // item is the comma-separated list of changed depot ids, read before
                    // EditDepotSyncECSet ran.
                    DbArray depotstock = styleArchAdmin.GetChangeDepotStock(db, self.Params, item);
                    List<string> depotItems = new List<string>();
                    foreach (DbObject stock in depotstock)
                    {
                        if (!depotItems.Contains(stock.GetString("depot_id")))
                        {
                            depotItems.Add(stock.GetString("depot_id"));
                        }
                    }
                    foreach (string depotItem in depotItems)
                    {
                        DbArray stockList = new DbArray();
                        foreach (DbObject stock in depotstock)
                        {
                            if (stock.GetString("depot_id").Equals(depotItem))
                            {
                                DbObject s = new DbObject();
                                s.Set("id", stock.GetString("clothing_id"));
                                stockList.Add(s);
                            }
                        }
                        self.Params.Set("depot_id", depotItem);
                        ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson<CloudParamEntity>(self.Params)), EnumProducterType.andStockShareRelationDepotStock, "", JsonHelper.JsonToDbArray(JsonHelper.ModelToJson<DbArray>(stockList)), "id");
                    }

                    // The VIP rows of the changed depots are published without checking whether
                    // the list is empty. The message carries the depot_id of the last loop
                    // iteration in its parameters.
                    DbArray VIP = styleArchAdmin.GetChangeDepotVip(db, self.Params, item);
                    ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson<CloudParamEntity>(self.Params)), EnumProducterType.SynNextVipFromDepot, "", VIP, "id");
                }
                result.Success = true;
            }
            return result;
        }
        #endregion

        #region 参与同步电商的店铺营业员
        /// <summary>
        /// Read-only: returns the DataTable from QueryDepotEmpSyncECSet as JSON and publishes
        /// nothing.
        /// </summary>
        [ApiAttr("archives.depotempsyncecset.list.query", "查询需要参与同步电商的店铺营业员")]
        public CloudDataEntity QueryDepotEmpSyncECSet()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                DAStyleArchAdmin styleArchAdmin = new DAStyleArchAdmin();
                result.Data = JsonHelper.ModelToJson<DataTable>(styleArchAdmin.QueryDepotEmpSyncECSet(db, self.Params));
            }
            return result;
        }
        #endregion

        #region 参与同步NEXT的款式
        /// <summary>
        /// Applies the same P1001027/P1001028 resolution and validation as QueryStyleSyncECSet.
        /// </summary>
        [ApiAttr("archives.style.next.query", "查询需要参与同步NEXT的款式")]
        public CloudDataEntity QueryStyleSyncNext()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                string fileName1 = string.IsNullOrEmpty(self.SystemParams.GetString("P1001027")) ? "款式大类" : self.SystemParams.GetString("P1001027");
                string fileName2 = string.IsNullOrEmpty(self.SystemParams.GetString("P1001028")) ? "款式小类" : self.SystemParams.GetString("P1001028");

                StyleAttributeFiled styleAttributeFiled = new StyleAttributeFiled();
                DbObject styleAttribute1 = styleAttributeFiled.QueryStyleAttribute(fileName1);
                DbObject styleAttribute2 = styleAttributeFiled.QueryStyleAttribute(fileName2);
                if (styleAttribute1 == null || !(styleAttribute1.Count > 0))
                {
                    throw new ResultException("请检查【系统参数】【P1001027 F100商品属性对应Next商品大类】是否设置！");
                }
                if (styleAttribute2 == null || !(styleAttribute2.Count > 0))
                {
                    throw new ResultException("请检查【系统参数】【P1001028 F100商品属性对应Next商品小类】是否设置！");
                }

                if (styleAttribute1["filed"].ToString().Equals(styleAttribute2["filed"].ToString()))
                {
                    throw new ResultException("【系统参数】【P1001027 F100商品属性对应Next商品大类】和【P1001028 F100商品属性对应Next商品小类】设置重复！");
                }

                DAStyleArchAdmin styleArchAdmin = new DAStyleArchAdmin();
                // The flag used to filter the list comes from self.GetDbObject, not from
                // self.Params, and is passed on to QueryStyleSyncNext as a string.
                result.Data = JsonHelper.ModelToJson<DataTable>(styleArchAdmin.QueryStyleSyncNext(db, self.Params, styleAttribute1, styleAttribute2, self.GetDbObject.GetString("flag")));
            }
            return result;
        }

        /// <summary>
        /// The selected rows arrive as JSON in "items" and are turned into a DataTable. They are
        /// copied to a temp table so the update can join on them instead of listing the ids in the
        /// SQL.
        /// </summary>
        [ApiAttr("archives.style.next.sync", "参与/移除同步NEXT的款式")]
        public CloudDataEntity SetCheckedStyleInNext()
        {
            CloudDataEntity result = new CloudDataEntity();
            //获取标记：1-参与同步Next/2-不参与同步Next
            string flag = self.Get("flag").Value;
            //获取勾选的数据集合
            string Data = self.Get("items").Value;

            string tabName = string.Empty;
            // The temp connection is closed before the base connection opens. The returned table
            // name is then used in SQL on the base connection, so this code relies on that table
            // still being reachable there.
            using (var dbTemp = self.GetDbTemp())
            {
                tabName = GetTMPtable(dbTemp, JsonHelper.JsonToModel<DataTable>(Data));
            }
            //=============update start===================
            using (var db = self.GetDbBase())
            {
                DAStyleArchAdmin styleArchAdmin = new DAStyleArchAdmin();
                //ec_next_set:是否参与同步NEXT
                string sql = string.Format(@"
update a set a.ec_next_set=@ec_next_set,stock_share_flag=@stock_share_flag from b_style a inner join {0} b on a.id=b.id
",
tabName);
                // Writes the same flag to ec_next_set and stock_share_flag for every selected
                // style. For example, flag "2" sets both columns to 2 on each row matched by id.
                db.Execute(sql, new { ec_next_set = flag, stock_share_flag = flag });
                // When P1001108 is on, stock sharing is recalculated right after the flags change
                // and before any message is sent.
                if (base.SystemParams.GetBoolean("P1001108"))
                {
                    styleArchAdmin.Exec_proc_calc_stock_share(db);
                }

                // Only flag "1" publishes messages; removal just updates the rows. Unlike
                // EditStyleSyncECSet, the message list here is every selected id, whether or not
                // its value changed, and there is no pause before the stock read.
                if (flag.Equals("1"))//参与同步
                {
                    DbArray changeData = db.Query("select id from " + tabName);
                    ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson<CloudParamEntity>(self.Params)), EnumProducterType.sysncStyleEc, "", changeData, "id");

                    // Groups stock rows by depot exactly as in EditStyleSyncECSet, with one
                    // andStockShareRelationDepotStock message per distinct depot_id, and again
                    // leaves the last depot_id in self.Params.
                    DbArray depotstock = styleArchAdmin.GetChangeStyleStockByChecked(db, self.Params, tabName);
                    List<string> depotItems = new List<string>();
                    foreach (DbObject stock in depotstock)
                    {
                        if (!depotItems.Contains(stock.GetString("depot_id")))
                        {
                            depotItems.Add(stock.GetString("depot_id"));
                        }
                    }
                    foreach (string depotItem in depotItems)
                    {
                        DbArray stockList = new DbArray();
                        foreach (DbObject stock in depotstock)
                        {
                            if (stock.GetString("depot_id").Equals(depotItem))
                            {
                                DbObject s = new DbObject();
                                s.Set("id", stock.GetString("clothing_id"));
                                stockList.Add(s);
                            }
                        }
                        self.Params.Set("depot_id", depotItem);
                        ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson<CloudParamEntity>(self.Params)), EnumProducterType.andStockShareRelationDepotStock, "", JsonHelper.JsonToDbArray(JsonHelper.ModelToJson<DbArray>(stockList)), "id");
                    }
                    // When P1001155 is on, it sends the stock sync for all selected ids after a
                    // one-second pause. This message carries the last depot_id set in the loop
                    // above.
                    if (base.SystemParams.GetBoolean("P1001155"))
                    {
                        System.Threading.Thread.Sleep(1000);
                        ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson<CloudParamEntity>(self.Params)), EnumProducterType.sysncEcStock, "", changeData, "id");
                    }
                }
                result.Success = true;
            }
            //==============update end=================
            return result;
        }
        #endregion

        #region 参与同步NEXT的店铺
        [ApiAttr("archives.depot.next.query", "查询需要参与同步NEXT的店铺")]
        public CloudDataEntity QueryDepotSyncNext()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                DAStyleArchAdmin styleArchAdmin = new DAStyleArchAdmin();
                result.Data = JsonHelper.ModelToJson<DataTable>(styleArchAdmin.QueryDepotSyncNext(db, self.Params, self.GetDbObject.GetString("flag")));
            }
            return result;
        }

        /// <summary>
        /// flag1 drives ec_next_set. flag2 drives both ec_next_stock and stock_share_flag, so a
        /// depot can join synchronisation without sharing stock, for example flag1 "1" with flag2
        /// "2".
        /// </summary>
        [ApiAttr("archives.depot.next.sync", "参与/移除同步NEXT的店铺")]
        public CloudDataEntity SetCheckedDepotInNext()
        {
            CloudDataEntity result = new CloudDataEntity();
            //获取标记：1-参与同步Next/2-不参与同步Next
            string flag1 = self.Get("flag1").Value;
            string flag2 = self.Get("flag2").Value;
            //获取勾选的数据集合
            string Data = self.Get("items").Value;

            string tabName = string.Empty;
            using (var dbTemp = self.GetDbTemp())
            {
                tabName = GetTMPtable(dbTemp, JsonHelper.JsonToModel<DataTable>(Data));
            }
            //=============update start===================
            using (var db = self.GetDbBase())
            {
                DAStyleArchAdmin styleArchAdmin = new DAStyleArchAdmin();
                //ec_next_set:是否参与同步NEXT

                string sql = string.Format(@"
update a set a.ec_next_set=@ec_next_set,ec_next_stock=@ec_next_stock,stock_share_flag=@stock_share_flag from b_depot a inner join {0} b on a.id=b.id
",
tabName);
                db.Execute(sql, new { ec_next_set = flag1, ec_next_stock = flag2, stock_share_flag = flag2 });
                if (base.SystemParams.GetBoolean("P1001108"))
                {
                    styleArchAdmin.Exec_proc_calc_stock_share(db);
                }

                // changeData holds every selected depot id from the temp table, including
                // duplicates if the posted rows repeat an id.
                DbArray changeData = db.Query("select id from " + tabName);
                if (flag1.Equals("1"))//参与同步
                {
                    ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson<CloudParamEntity>(self.Params)), EnumProducterType.sysncDepotEc, "", changeData, "id");
                }

                // The stock-share messages below are sent whatever flag1 is. flag2 is passed into
                // the stock query, which decides which depot and clothing rows come back.
                DbArray depotstock = styleArchAdmin.GetChangeDepotStockByChecked(db, self.Params, tabName, flag2);
                List<string> depotItems = new List<string>();
                foreach (DbObject stock in depotstock)
                {
                    if (!depotItems.Contains(stock.GetString("depot_id")))
                    {
                        depotItems.Add(stock.GetString("depot_id"));
                    }
                }
                foreach (string depotItem in depotItems)
                {
                    DbArray stockList = new DbArray();
                    foreach (DbObject stock in depotstock)
                    {
                        if (stock.GetString("depot_id").Equals(depotItem))
                        {
                            DbObject s = new DbObject();
                            s.Set("id", stock.GetString("clothing_id"));
                            stockList.Add(s);
                        }
                    }
                    self.Params.Set("depot_id", depotItem);
                    ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson<CloudParamEntity>(self.Params)), EnumProducterType.andStockShareRelationDepotStock, "", JsonHelper.JsonToDbArray(JsonHelper.ModelToJson<DbArray>(stockList)), "id");
                }

                // Removes duplicate depot ids before building the VIP query. For example, selected
                // ids "5", "5", "7" give "5,7".
                List<string> items = new List<string>();
                foreach (DbObject stock in changeData)
                {
                    if (!items.Contains(stock.GetString("id")))
                    {
                        items.Add(stock.GetString("id"));
                    }
                }
                if (flag1.Equals("1"))//参与同步
                {
                    // Skips the VIP lookup when nothing was selected, so GetChangeDepotVip is
                    // never called with an empty list.
                    if (items.Count > 0)
                    {
                        DbArray VIP = styleArchAdmin.GetChangeDepotVip(db, self.Params, string.Join(",", items));
                        ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson<CloudParamEntity>(self.Params)), EnumProducterType.SynNextVipFromDepot, "", VIP, "id");
                    }
                }
                result.Success = true;
            }
            //==============update end=================
            return result;
        }
        #endregion

        #region 参与上传零售单到NEXT的店铺
        /// <summary>
        /// flag "1" sets no_retail_next to 1 and flag "2" sets it to 0 for the selected depots. Any
        /// other value updates nothing and still returns Success true. No message is published.
        /// </summary>
        [ApiAttr("archives.depotretail.next.sync", "参与/移除同步零售单到NEXT的店铺")]
        public CloudDataEntity SetUploadRetailToNext()
        {
            CloudDataEntity result = new CloudDataEntity();
            //获取标记：1零售单不上传NEXT/2零售单上传NEXT
            string flag = self.Get("flag").Value;
            //获取勾选的数据集合
            string Data = self.Get("items").Value;

            string tabName = string.Empty;
            using (var dbTemp = self.GetDbTemp())
            {
                tabName = GetTMPtable(dbTemp, JsonHelper.JsonToModel<DataTable>(Data));
            }
            //=============update start===================
            using (var db = self.GetDbBase())
            {
                if (flag == "1")
                {
                    db.Execute(string.Format("update a set a.no_retail_next=1 from b_depot a where a.id in (select aa.id from {0} aa)", tabName));
                }
                else if (flag == "2")
                {
                    db.Execute(string.Format("update a set a.no_retail_next=0 from b_depot a where a.id in (select aa.id from {0} aa)", tabName));
                }
                result.Success = true;
            }
            //==============update end=================
            return result;
        }
        #endregion


        /// <summary>
        /// Creates a table through CreateTMP with one VARCHAR(333) column per DataTable column,
        /// then bulk-loads the rows. A "]" in a column name is doubled inside the brackets. For
        /// example, columns id and a]b give "[id] VARCHAR(333),[a]]b] VARCHAR(333),", and the
        /// string keeps its trailing comma when passed to CreateTMP.
        /// </summary>
        private string GetTMPtable(DbFactory db, DataTable dt)
        {
            DAStyleArchAdmin styleArchAdmin = new DAStyleArchAdmin();
            //创建临时表
            string str = string.Empty;
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                str += "[" + dt.Columns[i].ColumnName.Replace("]", "]]") + "] VARCHAR(333),";
            }
            string tabName = styleArchAdmin.CreateTMP(db, str);
            //数据导入临时表
            using (SqlBulkCopy sqlBC = new SqlBulkCopy(ConfigHelper.GetValue("DbTemp")))
            {
                // Rows are sent in batches of 100, so 250 posted rows are written as batches of
                // 100, 100 and 50.
                sqlBC.BatchSize = 100;
                sqlBC.DestinationTableName = tabName;
                sqlBC.WriteToServer(dt);
            }
            return tabName;
        }
    }
}
