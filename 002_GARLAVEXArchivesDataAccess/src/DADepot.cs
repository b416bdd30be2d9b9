/*
 * Maintains warehouse and store rows in b_depot and their parameter rows in b_depot_params.
 * queryDpt, queryDptdata and batchSetParams first add the user's depot permission through
 * SqlBuilderEntity.AddPowerDepot and then refer to the temp table #dpt, so their SQL must follow
 * that call. CheckMerchantLock tells whether a depot's merchant has locked business up to a date.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace GARLAVEX.Archives.DataAccess
{
    public class DADepot
    {
        public void CheckData(DbBase db, object p)
        {
            // p must carry id, depotid and helpid; excluding the row's own id lets an edit keep
            // its codes.
            if (db.ExistsSql("select 1 from b_depot where id<>@id and depotid=@depotid", p))
            {
                throw new ResultException("仓店编号不能重复！");
            }
            // The isnull test skips the check when helpid is null or empty, so any number of
            // depots may have no help code.
            if (db.ExistsSql("select 1 from b_depot where id<>@id and isnull(@helpid,'')<>'' and helpid=@helpid", p))
            {
                throw new ResultException("仓店助记码不能重复！");
            }
        }

        public void Add(DbBase db, object data)
        {
            db.Insert("b_depot", data);
        }

        public void Del(DbBase db, string id)
        {
            db.Delete("b_depot", new { id = id });
        }

        public void Edit(DbBase db, object data, string id)
        {
            db.Update("b_depot", data, new { id = id });
        }

        public string Query(DbBase db, object p)
        {
            return Cloud.Public.JsonHelper.ModelToJson(db.QueryTable("select * from b_depot where merchant_id=@merchant_id order by depotid", p));
        }
        public void EditStates(DbBase db, int states, string id)
        {
            db.Update("b_depot", new { states = states }, new { id = id });
        }

        public DbArray PageQuery(DbBase db, CloudParamEntity p)
        {
            StringBuilder strSelect = new StringBuilder();
            // merchant_id is bound from the parameter named id and the state from states; rows are
            // ordered by type, then code, and are returned unpaged.
            strSelect.AppendLine("select * from b_depot a where merchant_id=@merchant_id");
            if (p.CheckParameter("states"))
            {
                strSelect.AppendLine(" and states=@filter_states");
            }
            if (p.CheckParameter("filter_search_text"))
            {
                strSelect.AppendLine(" and (depotid like '%'+@filter_search_text+'%' or s_name like '%'+@filter_search_text+'%' or helpid like '%'+@filter_search_text+'%' or f_name like '%'+@filter_search_text+'%' or st_phone like '%'+@filter_search_text+'%' or st_lx_name like '%'+@filter_search_text+'%')");
            }
            strSelect.AppendLine("order by d_type,depotid;");
            return db.Query(strSelect.ToString(), new { filter_states = p.Get("states").ToInt32(), merchant_id = p.Get("id").Value, filter_search_text = p.Get("filter_search_text").Value });
        }

         /// <summary>
        /// 查询门店返回SQL
        /// </summary>
        public string queryDpt(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            //仓店权限
            sb.AddPowerDepot(p);
            // The where tests on b.id and c.d_type drop depots without a merchant or a known type,
            // so those joins act as inner joins. b_depot_params stays a left join, so a depot
            // without a parameter row gets nulls for p_max_kc_num and p_max_kc_sum. The SQL is
            // returned, not executed.
            sb.AppendLine(@"select a.*,b.merchantid,b.s_name as merchant_name,
	c.typename AS d_type_name,
    d.p_max_kc_num,d.p_max_kc_sum
from b_depot a
LEFT JOIN b_merchant b ON a.merchant_id = b.id
LEFT JOIN view_dptype c ON a.d_type = c.d_type
LEFT JOIN dbo.b_depot_params d ON a.id=d.depot_id
where b.id IS NOT NULL 
	AND c.d_type IS NOT NULL
    and exists(select 1 from #dpt t1 where a.id = t1.id)
order by b.merchantid,a.depotid;");
            return sb.ToSql();
        }

        /// <summary>
        /// 查询门店返回dataTable
        /// </summary>
        public DbArray queryDptdata(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            //增加仓店权限
            sb.AddPowerDepot(p);
            sb.AppendLine(@"select a.*,b.merchantid,b.s_name as merchant_name,
	c.typename AS d_type_name
from b_depot a,b_merchant b,view_dptype c
where a.merchant_id=b.id
	AND a.d_type = c.d_type
    and exists(select 1 from #dpt t1 where a.id = t1.id)");

            if (p.CheckParameter("filter_search_text"))
            {
                sb.AppendLine(@"and (a.depotid like '%'+@filter_text+'%' 
or a.s_name like '%'+@filter_text+'%' )");
            }
            sb.AppendLine("order by b.merchantid,a.depotid;");
            return db.Query(sb.ToSql(), new { filter_text = p.Get("filter_search_text").Value });
        }
        #region 批量处理仓参数
        public void batchSetParams(DbBase db, string pj, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            //增加门店权限
            sb.AddPowerDepot(p);
            // Every permitted depot in #dpt gets the same paramjson, overwriting its previous
            // value.
            sb.AppendLine(@"update a set paramjson  = @paramjson from b_depot a,#dpt b 
where a.id = b.id;");
            sb.Execute(new { paramjson = pj });
        }
        #endregion

        /// <summary>
        /// 结账日期，日结验证
        /// 返回true 管理组日结锁单，不能操作
        /// 返回false 可操作
        /// </summary>
        public bool CheckMerchantLock(DbBase db,string depot_id,DateTime date)
        {
            // A null zmlockdate is read as 1900-01-01, so it never locks. The test is strictly
            // greater, so a date equal to the lock date is still allowed. If the depot does not
            // exist, the subquery yields null and the result is false.
            return db.ExistsSql(@"
SELECT TOP 1 1
FROM b_merchant AS a
WHERE id = (SELECT TOP 1 merchant_id FROM b_depot WHERE id = @depot_id)
AND ISNULL(a.zmlockdate,'1900-01-01') > @date", new
            {
                depot_id = depot_id,
                date = date
            });
        }

        public DbObject GetDepot(DbBase db, string depot_id)
        {
            return db.QueryItem(@"select depotid,s_name from b_depot where id = @depot_id", new
            {
                depot_id = depot_id
            });
        }

        public void SaveDepotParams(DbBase db, object data, string depot_id)
        {
            // Updates when a parameter row for the depot exists and inserts otherwise. The insert
            // names its columns, so data must carry p_max_kc_num, p_max_kc_sum, update_name and
            // update_date, with depot_id given in a second parameter object.
            if (db.ExistsSql("select depot_id from b_depot_params where depot_id = @depot_id", new
            {
                depot_id = depot_id
            }))
            {
                db.Update("b_depot_params", data, new { depot_id = depot_id });
            }
            else
            {
                db.Execute(@"insert into b_depot_params(depot_id,p_max_kc_num,p_max_kc_sum,update_name,update_date)
values(@depot_id,@p_max_kc_num,@p_max_kc_sum,@update_name,@update_date);", data, new { depot_id = depot_id });
            }
        }

        //获取门店列表
        public DbArray getdptList(DbBase db)
        {
            // Returns every depot id, with no merchant, state or permission filter.
            return db.Query("select id from b_depot");
        }
    }
}
