/*
 * Serves sales settings per merchant: a list of merchants with their active quota totals, saving
 * merchant fields, per-brand discounts kept in b_merchantdis, and the edit and discount logs. The
 * merchant list joins #jms, and AddPowerMerchant is called on the same builder before any SQL that
 * reads it. The brand list pairs each active brand with an existing discount row or with a new id
 * for one.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System.Linq;

namespace GARLAVEX.Archives.DataAccess
{
    /// <summary>
    /// 销售参数
    /// </summary>
    public class DASellParams
    {
        public DbArray query(DbFactory db,CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerMerchant(p);
            // Totals count only approved quota rows (chk_sure above 0) that have not ended before
            // today. sell_sums adds sqsums where by_sell is 1, and quota_sums adds it where d_type
            // is 0. With rows (by_sell 1, d_type 0, 100) and (by_sell 0, d_type 0, 50), the totals
            // come to 100 and 150. A merchant with no matching rows gets null, not 0.
            sb.AppendLine("IF OBJECT_ID('tempdb..#merch_sums1')<>0 DROP TABLE #merch_sums1;\r\nSELECT a.merchant_id,SUM(CASE a.by_sell WHEN 1 THEN a.sqsums END) AS sell_sums,\r\n\tSUM(CASE a.d_type WHEN 0 THEN a.sqsums END ) AS quota_sums\r\nINTO #merch_sums1\r\nFROM dbo.u_quota_sp a,#jms t1\r\nWHERE a.merchant_id  = t1.id\r\n\tAND a.chk_sure > 0\r\n\tAND a.end_date >= CAST(GETDATE() AS DATE)\r\nGROUP BY a.merchant_id;\r\n\t");
            sb.Sql.Append("select a.*,\r\n    t2.sell_sums as jx_sell_sums,\r\n    t2.quota_sums as jx_quota_sums\r\nfrom b_merchant a\r\ninner join #jms t1 on a.id = t1.id \r\nleft join #merch_sums1 t2 on a.id = t2.merchant_id\r\nwhere 1 = 1\r\n");
            if (p.UserType == EnumUserType.加盟商)
            {
                // Franchisee users see only their own child merchants of m_type 51.
                sb.AppendLine(" and a.parentid = @parentid and a.m_type in(51)");
            }
            if (p.CheckParameter("filter_search_text"))
            {
                if (p.Get("filter_search_text").Value != "")
                {
                    sb.AppendLine(" and (a.merchantid like '%'+@filter_search_text+'%' \r\nor a.helpid like '%'+@filter_search_text+'%' \r\nor a.s_name like '%'+@filter_search_text+'%' \r\nor a.comment like '%'+@filter_search_text+'%')");
                }
            }
            sb.Sql.AppendLine(" order by a.merchantid");
            return sb.Query(new {filter_search_text=p.Get("filter_search_text").Value,parentid=p.Parent_Id });
        }
        public void save(DbFactory db,object data,string id)
        {
            db.Update("b_merchant",data,new { id});
        }
        public DbArray queryBrandDis(DbFactory db, string code)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // Lists every active brand (b_looksub entries of code 1000 with states 1) for the
            // given code. A brand without a discount row gets a fresh lower-case id and null
            // discount columns. ExistsBranddis on that id tells whether the row must still be
            // inserted or can be updated.
            sb.Sql.Append("SELECT ISNULL(b.id,LOWER(dbo.func_newid())) AS id,ISNULL(b.brand_id,a.id) AS brand_id,a.lookid as brand_code,a.name as brand_name,@code as code,\r\n\tb.p_dh_dis,b.p_bh_dis,b.p_ph_dis,b.p_dx_dis,b.p_md_dis,\r\n\tb.p_th_day,b.p_dh_backrate,b.p_bh_backrate,b.p_ph_backrate,b.p_dx_backrate,b.p_md_backrate,\r\n\tb.cr_name,b.cr_date,b.update_name,b.update_date\r\nFROM dbo.b_looksub a\r\nLEFT JOIN b_merchantdis b ON a.id=b.brand_id AND b.code=@code\r\nWHERE a.code='1000' AND a.states = 1\r\nORDER BY a.lookid");
            return sb.Query(new { code });
        }
        public bool ExistsBranddis(DbFactory db, string id)
        {
            string sql = "select 1 from b_merchantdis where id=@id";
            return db.ExistsSql(sql, new { id });
        }
        public void updateDiscount(DbFactory db, object data, string id)
        {
            db.Update("b_merchantdis",data, new { id=id});
        }
        public void insertDiscount(DbFactory db, object data)
        {
            db.Insert("b_merchantdis",data);
        }

        public void insertEditLog(DbFactory db, object data)
        {
            db.Insert("b_merchantlog",data);
        }

        public DbArray getEditLog(DbFactory db,string merchant_id)
        {
            // d_type 0 is labelled as the state before the edit and any other value as after. Rows
            // are matched by code against the merchant id and ordered by boxid.
            string sql = "SELECT CASE d_type WHEN 0 THEN '修改前' ELSE '修改后' END AS d_type_name, * \r\nFROM dbo.b_merchantlog \r\nWHERE code = @id\r\nORDER BY code,boxid;";
            return db.Query(sql,new { id=merchant_id});
        }

        public DbObject getbrandDis(DbFactory db,string id)
        {
            return db.QueryItem("select * from b_merchantdis where id = @id",new {id });
        }
        public void writedisLog(DbFactory db,object data)
        {
            db.Insert("b_merchantdis_log",data);
        }
    }
}
