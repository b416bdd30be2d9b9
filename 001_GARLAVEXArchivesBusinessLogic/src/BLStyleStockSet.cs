/*
 * Handles target-stock setup. GetDepot and GetStyle return DAStyleStockSet results directly as
 * Data. SetStyle runs a stored procedure on the stock database, and the type-query methods supply
 * fixed column definitions plus paged data. SetStyle is the only method that uses the stock
 * connection from GetDbStock instead of the base one. It goes through ChksureExecute, which
 * serializes executions behind a static lock.
 */
using Cloud.Public;
using Cloud.Public.DataAccess.fields;
using Cloud.Public.Entity;
using GARLAVEX.Archives.DataAccess;
using System.Collections.Generic;

namespace GARLAVEX.Archives.BusinessLogic
{
    /// <summary>
    /// 档案管理-目标库存-业务
    /// </summary>
    [ApiAttr("档案管理-目标库存-业务")]
    public class BLStyleStockSet : BaseBusiness
    {
        /// <summary>
        /// Lock object for ChksureExecute; being static, it is shared by every BLStyleStockSet
        /// instance in the process, but it does not coordinate separate processes.
        /// </summary>
        private static object ChksureExecuteobj = new object();

        /// <summary>
        /// 添加店铺
        /// </summary>
        [ApiAttr("archives.style.stock.depot.get", "添加店铺")]
        public CloudDataEntity GetDepot()
        {
            CloudDataEntity cde = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                DAStyleStockSet da = new DAStyleStockSet();
                // addDepot's return value is assigned to Data without passing through JsonHelper,
                // unlike the query methods further down.
                cde.Data = da.addDepot(db, self.Params);
            }
            return cde;
        }

        /// <summary>
        /// 添加款式
        /// </summary>
        [ApiAttr("archives.style.stock.style.get", "添加款式")]
        public CloudDataEntity GetStyle()
        {
            CloudDataEntity cde = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                DAStyleStockSet da = new DAStyleStockSet();
                cde.Data = da.addStyle(db, self.Params);
            }
            return cde;
        }
        
        /// <summary>
        /// 更新店铺目标库存
        /// </summary>
        [ApiAttr("archives.style.stock.style.set", "更新店铺目标库存")]
        public void SetStyle()
        {
            using (var db = self.GetDbStock())
            {
                // depot_table and style_table are supplied as named parameters of the anonymous
                // object, matching @depot_table and @style_table, rather than being spliced into
                // the SQL text.
                ChksureExecute(db, "exec proc_sure_sync_stocknot @depot_table,@style_table", new { depot_table = self.Get("depot_table").Value, style_table = self.Get("style_table").Value });
            }
        }

        /// <summary>
        /// 按品类查询目标库存字段列表
        /// </summary>
        [ApiAttr("archives.style.stock.typeqfields.get", "按品类查询目标库存字段列表")]
        public CloudDataEntity GetTypeQueryFields()
        {
            CloudDataEntity cde = new CloudDataEntity();
            List<CloudFieldEntity> colList = new List<CloudFieldEntity>();
            // Ten hard-coded column definitions with ids 100001 to 100010; only depotid is grouped
            // under 单据 and the rest under 明细, so adding a column means editing this list.
            colList.AddRange(new[]{
                new CloudFieldEntity(100001, "depotid", "店铺编号", 100, "单据", "", true, false, 0),
                new CloudFieldEntity(100002, "depot_name", "店铺名称", 150, "明细", "", true, false, 0),
                new CloudFieldEntity(100003, "helpid", "助记码", 100, "明细", "", true, false, 0),
                new CloudFieldEntity(100004, "st_type", "款式种类", 150, "明细", "", true, false, 0),
                new CloudFieldEntity(100005, "st_year", "款式年份", 150, "明细", "", true, false, 0),
                new CloudFieldEntity(100006, "st_month", "款式季节", 150, "明细", "", true, false, 0),
                new CloudFieldEntity(100007, "st_xl", "款式小类", 150, "明细", "", true, false, 0),
                new CloudFieldEntity(100008, "m_num", "目标库存", 100, "明细", "", true, false, 0),
                new CloudFieldEntity(100009, "k_num", "目前库存", 100, "明细", "", true, false, 0),
                new CloudFieldEntity(100010, "c_num", "差异数量", 100, "明细", "", true, false, 0)
            });
            cde.Data = JsonHelper.ModelToJson<List<CloudFieldEntity>>(colList);
            return cde;
        }
        
        /// <summary>
        /// 按品类查询目标库存数据
        /// </summary>
        [ApiAttr("archives.style.stock.typepage.get", "按品类查询目标库存数据")]
        public CloudDataEntity GetTypeStockPage()
        {
            CloudDataEntity cde = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                DAStyleStockSet da = new DAStyleStockSet();
                // getTypeStockPage receives the whole Params; unlike the DbPageTable-based page
                // queries, RecordCount is not set here.
                cde.Data = JsonHelper.ModelToJson(da.getTypeStockPage(db, self.Params));
            }
            return cde;
        }

        [ApiAttr("archives.style.stock.type.data.set", "生成店铺品类目标库存数据")]
        public void AddTypeStockData()
        {
            using (var db = self.GetDbBase())
            {
                // Each of these parameters is a JSON array string, parsed into a DbArray before
                // the loops run.
                DbArray data_type = JsonHelper.JsonToDbArray(self.Get("data_type").Value);
                DbArray data_year = JsonHelper.JsonToDbArray(self.Get("data_year").Value);
                DbArray data_month = JsonHelper.JsonToDbArray(self.Get("data_month").Value);
                DbArray data_xl = JsonHelper.JsonToDbArray(self.Get("data_xl").Value);
                foreach (DbObject type in data_type)
                {
                    foreach (DbObject year in data_year)
                    {
                        foreach (DbObject month in data_month)
                        {
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Runs sql with parameters taken from where on the given connection while holding the
        /// static lock, so only one thread in this process executes through here at a time; if
        /// Execute throws, leaving the lock statement releases the lock.
        /// </summary>
        private void ChksureExecute(DbFactory db, string sql, object where)
        {
            lock (ChksureExecuteobj)
            {
                db.Execute(sql, where);
            }
        }
    }

}
