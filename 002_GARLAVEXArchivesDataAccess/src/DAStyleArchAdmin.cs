/*
 * Data-access methods that read and update sync-related flags on styles, depots and employees,
 * plus a helper that creates a temporary table. Each method builds a fresh SqlBuilderEntity from
 * the caller's DbBase and CloudParamEntity, appends T-SQL, and either runs it or returns rows.
 * Batch edits touch only rows that are marked selection = 1 and access = 1 in the global tables
 * ##power@sty or ##power@dpt, so those tables must be filled before the edit and lookup methods
 * run. The column to read or write is named by "field_name" in p.Data, and the value to write
 * comes from "st_ec". The methods bracket-quote every column name taken from input and parse id
 * lists into integers before they are placed into SQL text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;

namespace GARLAVEX.Archives.DataAccess
{
    using System.Diagnostics.CodeAnalysis;
    using Cloud.Public;
    using Cloud.Public.Entity;
    /// <summary>
    /// DataAccess 对应的为query、add、edit、del的数据库部分操做代码
    /// </summary>
    public class DAStyleArchAdmin
    {
        /// <summary>
        /// Wraps a name in brackets and doubles any closing bracket, so it reads as a single T-SQL
        /// identifier; for example "a]b" becomes "[a]]b]", and null becomes "[]".
        /// </summary>
        private static string QuoteName(string name)
        {
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Turns a comma-separated id string into a list of plain integers that can go into an IN
        /// (...) clause; for example " '12', 7,," becomes "12,7".
        /// </summary>
        private static string ToIdList(string ids)
        {
            // Empty entries from repeated or trailing commas are dropped before parsing, and null
            // input is treated as empty.
            var parts = (ids ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var list = new List<string>();
            foreach (var part in parts)
            {
                long id;
                // Each entry is trimmed of spaces and single quotes, then parsed with invariant
                // culture; any entry that is not an integer throws ArgumentException, so nothing
                // is built from bad input.
                if (!long.TryParse(part.Trim().Trim('\''), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                    throw new ArgumentException("ids");
                list.Add(id.ToString(CultureInfo.InvariantCulture));
            }
            return string.Join(",", list);
        }

        public string QueryStyle(DbBase db, CloudParamEntity p)
        {
         
            SqlBuilderEntity se = new SqlBuilderEntity(db, p);

            se.AppendLine(@"select a.id,a.styleid,a.s_name as style_name,a.helpid
into @@temptable 
from b_style a
where a.by_notbi_sync = 1;");
            se.Execute();

            return se.TableName;
        }

        /// <summary>
        /// Sets by_notbi_sync to 1 on every style that is both selected and accessible in
        /// ##power@sty; del reverses this with the same filter.
        /// </summary>
        public void add(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity se = new SqlBuilderEntity(db, p);

            se.AppendLine(@"update a
set a.by_notbi_sync = 1
from b_style a,##power@sty b
where a.id = b.id and b.selection = 1 and b.access=1;");

            se.Execute();

        }

        public void del(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity se = new SqlBuilderEntity(db, p);

            se.AppendLine(@"update a
set a.by_notbi_sync = 0
from b_style a,##power@sty b
where a.id = b.id and b.selection = 1 and b.access=1;");

            se.Execute();
        }

        #region 批量维护款码
        /// <summary>
        /// 查询款式的电商同步设置
        /// </summary>
        public DataTable QueryStyleSyncECSet(DbBase db, CloudParamEntity p, DbObject obj_dl, DbObject obj_xl)
        {
            // The "filed" entry of each DbObject holds the b_style column with the category text,
            // "code" holds the b_looksub code used in the join, and "name" holds the label; the
            // same pattern is used for the major (dl) and minor (xl) category.
            var fd_dl = obj_dl["filed"].ToString();
            var cd_dl = obj_dl["code"].ToString();
            var nm_dl = obj_dl["name"].ToString();

            var fd_xl = obj_xl["filed"].ToString();
            var cd_xl = obj_xl["code"].ToString();
            var nm_xl = obj_xl["name"].ToString();

            SqlBuilderEntity se = new SqlBuilderEntity(db, p);
            var pm = JsonHelper.JsonToDbObject(p.Data);
            // Returns enabled styles (states = 1) whose column named by "field_name" in p.Data is
            // 1. The two category columns are joined to b_looksub by name within their code to get
            // lookid. Each st_ec flag is shown as '同步' when it is 1 and as empty otherwise.
            se.AppendLine(@"
SELECT
	ROW_NUMBER() OVER(ORDER BY a.[styleid]) AS rid,
    A.id ,
    A.styleid ,
    A.s_name AS style_name ,
    ISNULL(A.helpid,'') AS helpid,
    B.lookid AS goodstypecode ,
    A." + QuoteName(fd_dl) + @" as goodstype,
    @dl_name as dl_name,
    C.lookid AS subgoodstypecode ,
    A." + QuoteName(fd_xl) + @" as subgoodstype,
    ISNULL(A.j_price, 0) AS j_price ,
    ISNULL(A.x_price, 0) AS x_price ,
    (CASE WHEN ISNULL(A.[st_ec1], 0)=1 THEN '同步' ELSE '' END) AS st_ec1 ,
    (CASE WHEN ISNULL(A.[st_ec2], 0)=1 THEN '同步' ELSE '' END) AS st_ec2 ,
    (CASE WHEN ISNULL(A.[st_ec3], 0)=1 THEN '同步' ELSE '' END) AS st_ec3 ,
    (CASE WHEN ISNULL(A.[ec_next_set], 0)=1 THEN '同步' ELSE '' END) AS ec_next_set,
    ISNULL(A.image_url, '') AS image_url
FROM
    [dbo].[b_style] A
    LEFT JOIN dbo.b_looksub B ON A." + QuoteName(fd_dl) + @" = B.name AND B.code = @code_dl
    LEFT JOIN dbo.b_looksub C ON A." + QuoteName(fd_xl) + @" = C.name AND C.code = @code_xl
WHERE ISNULL(A.[states],0)=1
and ISNULL(A." + QuoteName(pm.GetString("field_name")) + @", 0) = 1
ORDER BY a.[styleid] ");
            // dl_name joins the two labels with "和", so labels "X" and "Y" give "X和Y" in every
            // row.
            return se.QueryTable(new
            {
                code_dl = cd_dl,
                code_xl = cd_xl,
                dl_name = nm_dl + "和" + nm_xl
            });
        }
        /// <summary>
        /// 查询款式的下游同步设置
        /// </summary>
        public DataTable QueryStyleSyncNext(DbBase db, CloudParamEntity p, DbObject obj_dl, DbObject obj_xl,string flag)
        {
            var fd_dl = obj_dl["filed"].ToString();
            var cd_dl = obj_dl["code"].ToString();
            var nm_dl = obj_dl["name"].ToString();

            var fd_xl = obj_xl["filed"].ToString();
            var cd_xl = obj_xl["code"].ToString();
            var nm_xl = obj_xl["name"].ToString();

            SqlBuilderEntity se = new SqlBuilderEntity(db, p);
            // Run first so that #sty exists for the else branch below.
            se.AddPowerStyle(p);
            se.AppendLine(@"
SELECT
	ROW_NUMBER() OVER(ORDER BY a.[styleid]) AS rid,
    A.id ,
    A.styleid ,
    A.s_name AS style_name ,
    ISNULL(A.helpid,'') AS helpid,
    B.lookid AS goodstypecode ,
    A." + QuoteName(fd_dl) + @" as goodstype,
    @dl_name as dl_name,
    C.lookid AS subgoodstypecode ,
    A." + QuoteName(fd_xl) + @" as subgoodstype,
    ISNULL(A.j_price, 0) AS j_price ,
    ISNULL(A.x_price, 0) AS x_price ,
    (CASE WHEN ISNULL(A.[st_ec1], 0)=1 THEN '同步' ELSE '' END) AS st_ec1 ,
    (CASE WHEN ISNULL(A.[st_ec2], 0)=1 THEN '同步' ELSE '' END) AS st_ec2 ,
    (CASE WHEN ISNULL(A.[st_ec3], 0)=1 THEN '同步' ELSE '' END) AS st_ec3 ,
    (CASE WHEN ISNULL(A.[ec_next_set], 0)=1 THEN '同步' ELSE '' END) AS ec_next_set,
    ISNULL(A.image_url, '') AS image_url
FROM
    [dbo].[b_style] A
    LEFT JOIN dbo.b_looksub B ON A." + QuoteName(fd_dl) + @" = B.name AND B.code = @code_dl
    LEFT JOIN dbo.b_looksub C ON A." + QuoteName(fd_xl) + @" = C.name AND C.code = @code_xl
WHERE ISNULL(A.[states],0)=1");

            // flag "1" lists only styles already marked ec_next_set; any other value lists the
            // styles in #sty instead.
            if (flag.Equals("1"))
            {
                se.AppendLine("and ISNULL(A.ec_next_set, 0) = 1");
            }
            else
            {
                se.AppendLine("and exists(select 1 from #sty aa where aa.id=a.id)");
            }

            se.AppendLine("ORDER BY a.[styleid]");
            
            return se.QueryTable(new
            {
                code_dl = cd_dl,
                code_xl = cd_xl,
                dl_name = nm_dl + "和" + nm_xl
            });
        }

        /// <summary>
        /// Returns the ids of selected, accessible styles whose column named by "field_name" is
        /// still 0 or null.
        /// </summary>
        public DbArray GetChangeStyle(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity se = new SqlBuilderEntity(db, p);
            
            var pm = JsonHelper.JsonToDbObject(p.Data);
            se.AppendLine(string.Format(@"
SELECT a.id
from b_style a,##power@sty b
where a.id = b.id and b.selection = 1 and b.access=1
and ISNULL(a.{0},0)=0
;", QuoteName(pm.GetString("field_name"))));

            return se.Query(new { });
        }
        public DbArray GetChangeStyleStock(DbBase db, CloudParamEntity p, string ids)
        {
            SqlBuilderEntity se = new SqlBuilderEntity(db, p);

            // Pairs each clothing item of the given styles with every depot whose ec_next_set is 1
            // and whose ec_next_stock is 1 or null (null counts as on). The join on 1=1 together
            // with the WHERE on bb gives this cross pairing.
            se.AppendLine(string.Format(@"
SELECT bb.id as depot_id,cc.id as clothing_id 
FROM 
b_clothing cc (NOLOCK)
LEFT JOIN b_depot bb(nolock) on 1=1
LEFT JOIN b_stock aa (NOLOCK) ON (aa.depot_id=bb.id and aa.clothing_id=cc.id)
WHERE ISNULL(bb.ec_next_set,0)=1 and ISNULL(bb.ec_next_stock,1)=1
AND cc.STYLE_ID IN ({0});

", ToIdList(ids)));
            return se.Query(new { });
        }

        /// <summary>
        /// Same pairing as GetChangeStyleStock, but the style ids are read from the id column of
        /// the named table rather than from an id list.
        /// </summary>
        public DbArray GetChangeStyleStockByChecked(DbBase db, CloudParamEntity p,string tmpTablename)
        {
            SqlBuilderEntity se = new SqlBuilderEntity(db, p);

            se.AppendLine(string.Format(@"
SELECT bb.id as depot_id,cc.id as clothing_id 
FROM 
b_clothing cc (NOLOCK)
LEFT JOIN b_depot bb(nolock) on 1=1
LEFT JOIN b_stock aa (NOLOCK) ON (aa.depot_id=bb.id and aa.clothing_id=cc.id)
WHERE ISNULL(bb.ec_next_set,0)=1 and ISNULL(bb.ec_next_stock,1)=1
AND cc.STYLE_ID IN (select mm.id from {0} mm);

", tmpTablename));
            return se.Query(new { });
        }
        public DbArray GetChangeDepotStockByChecked(DbBase db, CloudParamEntity p, string tmpTablename,string flag2)
        {
            SqlBuilderEntity se = new SqlBuilderEntity(db, p);

            // flag2 "0" returns at most one stock row: one in a sync-enabled depot, for a clothing
            // item that is stocked in any of the listed depots.
            if (flag2.Equals("0"))
            {
                se.AppendLine(string.Format(@"
SELECT TOP 1 AA.depot_id,AA.clothing_id 
FROM b_stock aa (NOLOCK) LEFT JOIN B_DEPOT BB(NOLOCK) ON AA.DEPOT_ID=BB.ID
WHERE ISNULL(BB.EC_NEXT_SET,0)=1 AND ISNULL(BB.EC_NEXT_STOCK,1)=1
AND AA.clothing_id IN (
    SELECT A.clothing_id 
    FROM b_stock A (NOLOCK) WHERE A.DEPOT_ID IN(select mm.id from {0} mm)
);
", tmpTablename));
            }

            // flag2 "1" returns every stock row held by the listed depots, keeping only depots
            // that have ec_next_set on and ec_next_stock on or null.
            if (flag2.Equals("1"))
            {
                se.AppendLine(string.Format(@"
SELECT AA.depot_id,AA.clothing_id 
FROM b_stock aa (NOLOCK) LEFT JOIN B_DEPOT BB(NOLOCK) ON AA.DEPOT_ID=BB.ID
WHERE ISNULL(BB.EC_NEXT_SET,0)=1 AND ISNULL(BB.EC_NEXT_STOCK,1)=1
AND AA.DEPOT_ID IN (select mm.id from {0} mm);
", tmpTablename));
            }

            return se.Query(new { });
        }

        /// <summary>
        /// 修改款式的同步标识
        /// </summary>
        public void EditStyleSyncECSet(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity se = new SqlBuilderEntity(db, p);
            
            var pm = JsonHelper.JsonToDbObject(p.Data);

            // Writes the integer "st_ec" from p.Data into the b_style column named by
            // "field_name", for selected and accessible styles only.
            se.AppendLine(@"
update a
set a." + QuoteName(pm.GetString("field_name")) + @" = @st_ec
from b_style a,##power@sty b
where a.id = b.id and b.selection = 1 and b.access=1;");

            se.Execute(new
            {
                st_ec = pm.GetInt32("st_ec")
            });
        }

        /// <summary>
        /// 修改共享库存标识
        /// </summary>
        public void EditStyleStockShare(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity se = new SqlBuilderEntity(db, p);

            var pm = JsonHelper.JsonToDbObject(p.Data);

            // Writes the same "st_ec" value into stock_share_flag instead of a named column.
            se.AppendLine(@"
update a
set a.stock_share_flag = @stock_share_flag
from b_style a,##power@sty b
where a.id = b.id and b.selection = 1 and b.access=1;");

            se.Execute(new
            {
                stock_share_flag = pm.GetInt32("st_ec")
            });
        }

        /// <summary>
        /// Runs the stored procedure with an empty parameter list and returns no result.
        /// </summary>
        public void Exec_proc_calc_stock_share(DbFactory db)
        {
            List<SqlParameter> sp = new List<SqlParameter>();
            db.ExecuteProc("proc_calc_stock_share", sp);
        }
        #endregion
        #region 批量维护多门店款码
        /// <summary>
        /// 查询店铺的电商同步设置
        /// </summary>
        public DataTable QueryDepotSyncECSet(DbBase db, CloudParamEntity p)
        {

            SqlBuilderEntity se = new SqlBuilderEntity(db, p);


            // Lists enabled depots with their merchant and type. The WHERE checks for non-null
            // b.id and c.d_type, so depots without a matching merchant or depot type are dropped
            // even though the joins are LEFT joins. rid follows merchantid and then depotid.
            se.AppendLine(@"
SELECT
		 ROW_NUMBER() OVER(ORDER BY b.merchantid,a.depotid) AS rid,
		 a.states,
		 (CASE ISNULL(A.states, 0) WHEN 1 THEN '已启用' when 0 THEN '草稿' WHEN -1 THEN '已停用' ELSE '未知状态' END) AS states_desc ,
		a.id as depot_id, 
        a.depotid ,
         a.helpid,
		 a.s_name,
         b.merchantid ,
		 b.s_name AS merchant_name ,
		 c.typename,
		 a.st_area,
		 a.st_province,
		 a.st_city,
		 a.st_district,
		 a.st_add,
		 a.st_lx_name,
		 a.st_phone,
		 a.st_tel,
		 a.st_longitude,
		 a.st_latitude,
		 ISNULL(A.ec_vs_set, 0) as ec_vs_set,
		 ISNULL(A.ec_next_set, 0) as ec_next_set,
		 (CASE ISNULL(A.ec_vs_set, 0) WHEN 1 THEN '是' when 0 THEN '否'  ELSE '未知状态' END) AS ec_vs_set_desc,
		 (CASE ISNULL(A.ec_next_set, 0) WHEN 1 THEN '是' when 0 THEN '否'  ELSE '未知状态' END) AS ec_next_set_desc

FROM     b_depot a
         LEFT JOIN b_merchant b ON a.merchant_id = b.id
         LEFT JOIN view_dptype c ON a.d_type = c.d_type
         LEFT JOIN dbo.b_depot_params d ON a.id = d.depot_id
WHERE    b.id IS NOT NULL AND c.d_type IS NOT NULL AND ISNULL(a.states,0)=1
--and exists(select 1 from #dpt t1 where a.id = t1.id)
ORDER BY b.merchantid ,
         a.depotid; ");
            
            return se.QueryTable();
        }
        /// <summary>
        /// 查询店铺的下游同步设置
        /// </summary>
        public DataTable QueryDepotSyncNext(DbBase db, CloudParamEntity p,string flag)
        {

            SqlBuilderEntity se = new SqlBuilderEntity(db, p);
            // Fills #dpt, which the default branch below reads.
            se.AddPowerDepot(p);


            // sync_stock_states is '是' only when ec_next_set is 1 and ec_next_stock is 1 or null.
            // sync_vip_states mirrors ec_next_set.
            se.AppendLine(@"
SELECT
		 ROW_NUMBER() OVER(ORDER BY b.merchantid,a.depotid) AS rid,
		 a.states,
		 (CASE ISNULL(A.states, 0) WHEN 1 THEN '已启用' when 0 THEN '草稿' WHEN -1 THEN '已停用' ELSE '未知状态' END) AS states_desc ,
a.id, 
		a.id as depot_id, 
        a.depotid ,
         a.helpid,
		 a.s_name,
         b.merchantid ,
		 b.s_name AS merchant_name ,
		 c.typename,
		 a.st_area,
		 a.st_province,
		 a.st_city,
		 a.st_district,
		 a.st_add,
		 a.st_lx_name,
		 a.st_phone,
		 a.st_tel,
		 a.st_longitude,
		 a.st_latitude,
		 ISNULL(A.ec_vs_set, 0) as ec_vs_set,
		 ISNULL(A.ec_next_set, 0) as ec_next_set,
		 (CASE ISNULL(A.ec_next_set, 0) WHEN 1 THEN '是' ELSE '否' END) AS sync_states,
         (CASE WHEN ISNULL(A.ec_next_set, 0)=1 and ISNULL(A.ec_next_stock, 1) = 1 THEN '是' ELSE '否' END) AS sync_stock_states,
		 (CASE ISNULL(A.ec_next_set, 0) WHEN 1 THEN '是' ELSE '否' END) AS sync_vip_states,
         (CASE ISNULL(A.no_retail_next, 0) WHEN 1 THEN '不上传' ELSE '上传' END) AS no_retail_next_text

FROM     b_depot a
         LEFT JOIN b_merchant b ON a.merchant_id = b.id
         LEFT JOIN view_dptype c ON a.d_type = c.d_type
         LEFT JOIN dbo.b_depot_params d ON a.id = d.depot_id
WHERE    b.id IS NOT NULL AND c.d_type IS NOT NULL AND ISNULL(a.states,0)=1
--and exists(select 1 from #dpt t1 where a.id = t1.id)
");
            // flag "1" keeps depots with ec_next_set on; "2" also requires ec_next_stock to be 1
            // or null; any other value keeps the depots in #dpt.
            if (flag.Equals("1"))
            {
                se.AppendLine("and ISNULL(A.ec_next_set, 0) = 1");
            }
            else if (flag.Equals("2"))
            {
                se.AppendLine("and ISNULL(A.ec_next_set, 0) = 1 and ISNULL(A.ec_next_stock, 1) = 1");
            }
            else
            {
                se.AppendLine("and exists(select 1 from #dpt aa where aa.id=a.id)");
            }
            // Rows are ordered by depotid alone, while rid is numbered by merchantid and then
            // depotid, so rid may not rise down the result.
            se.AppendLine("ORDER BY a.depotid; ");
            return se.QueryTable();
        }

        /// <summary>
        /// Depot counterpart of GetChangeStyle: returns selected, accessible depots whose column
        /// named by "field_name" is 0 or null.
        /// </summary>
        public DbArray GetChangeDepot(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity se = new SqlBuilderEntity(db, p);

            var pm = JsonHelper.JsonToDbObject(p.Data);
            se.AppendLine(string.Format(@"
SELECT a.id
from b_depot a,##power@dpt b
where a.id = b.id and b.selection = 1 and b.access=1
and ISNULL(a.{0},0)=0
;", QuoteName(pm.GetString("field_name"))));

            return se.Query(new { });
        }
        public DbArray GetChangeDepotStock(DbBase db, CloudParamEntity p,string ids)
        {
            SqlBuilderEntity se = new SqlBuilderEntity(db, p);

            // Returns stock rows in the given depots whose clothing belongs to a style with
            // ec_next_set on; ids pass through ToIdList first.
            se.AppendLine(string.Format(@"
SELECT aa.depot_id,aa.clothing_id 
FROM b_stock aa (NOLOCK) 
LEFT JOIN b_depot bb (NOLOCK) ON aa.depot_id=bb.id 
LEFT JOIN b_clothing cc (NOLOCK) ON aa.clothing_id=cc.id
LEFT JOIN b_style dd (NOLOCK) ON cc.style_id=dd.id
WHERE ISNULL(dd.ec_next_set,0)=1
AND bb.ID IN({0});
",ToIdList(ids)));
            return se.Query(new { });
        }
        public DbArray GetChangeDepotVip(DbBase db, CloudParamEntity p, string ids)
        {
            SqlBuilderEntity se = new SqlBuilderEntity(db, p);

            // Returns the ids of VIP users whose depot is among the given ids.
            se.AppendLine(string.Format(@"
SELECT aa.id
FROM vip_user aa (NOLOCK) 
LEFT JOIN b_depot bb (NOLOCK) ON aa.depot_id=bb.id 
WHERE bb.ID IN({0});
", ToIdList(ids)));
            return se.Query(new { });
        }
        /// <summary>
        /// 修改店铺的同步标识
        /// </summary>
        public void EditDepotSyncECSet(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity se = new SqlBuilderEntity(db, p);

            var pm = JsonHelper.JsonToDbObject(p.Data);

            // Depot counterpart of EditStyleSyncECSet, writing "st_ec" into the named b_depot
            // column for rows in ##power@dpt.
            se.AppendLine(@"
update a
set a." + QuoteName(pm.GetString("field_name")) + @" = @st_ec
from b_depot a,##power@dpt b
where a.id = b.id and b.selection = 1 and b.access=1;");

            se.Execute(new
            {
                st_ec = pm.GetInt32("st_ec")
            });
        }

        /// <summary>
        /// 修改共享库存标识
        /// </summary>
        public void EditDepotStockShare(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity se = new SqlBuilderEntity(db, p);

            var pm = JsonHelper.JsonToDbObject(p.Data);
            // Turning sharing on (st_ec = 1) affects only depots whose ec_next_stock is 1 or null.
            // Any other value is written to every selected, accessible depot.
            if (pm.GetInt32("st_ec") == 1)
            {
                se.AppendLine(@"
update a
set a.stock_share_flag = @stock_share_flag
from b_depot a,##power@dpt b
where a.id = b.id 
and ISNULL(a.ec_next_stock,1)=1
and b.selection = 1 and b.access=1;");
            }
            else
            {
                se.AppendLine(@"
update a
set a.stock_share_flag = @stock_share_flag
from b_depot a,##power@dpt b
where a.id = b.id 
and b.selection = 1 and b.access=1;");
            }

            se.Execute(new
            {
                stock_share_flag = pm.GetInt32("st_ec")
            });
        }

        #endregion

        #region 批量维护店员款码
        /// <summary>
        /// 查询店员的电商同步设置
        /// </summary>
        public DataTable QueryDepotEmpSyncECSet(DbBase db, CloudParamEntity p)
        {

            // The INNER JOIN to #dpt, filled here, limits employees to the depots it lists; only
            // enabled employees (states = 1) are returned.
            SqlBuilderEntity se = new SqlBuilderEntity(db, p);

            se.AddPowerDepot(p);


            // chk starts at 0 for every row. The sex CASE mixes 1, '2' and 0, and SQL Server's
            // type rules make the column an int, so '男' gives 1, '女' gives 2 and anything else
            // gives 0.
            se.AppendLine(@"
SELECT
       CAST (0 AS INT) as chk, 
	   ROW_NUMBER() OVER(ORDER BY b.depotid,a.code) AS rid,
       a.id,
       ISNULL(a.code,'') as code,
       ISNULL(a.name,'') as name,
       (CASE ISNULL(a.st_sex,'') WHEN '男' THEN 1 WHEN '女' THEN '2' ELSE 0 END) AS sex,
       (CASE ISNULL(a.st_sex,'') WHEN '男' THEN '男' WHEN '女' THEN '女' ELSE '保密' END) AS sex_desc,
       ISNULL(a.ec_vs_set, 0) AS ec_vs_set,
       ISNULL(a.ec_next_set, 0) AS ec_next_set,
       (CASE ISNULL(a.ec_vs_set, 0) WHEN 1 THEN '是' when 0 THEN '否'  ELSE '未知状态' END) AS ec_vs_set_desc,
       (CASE ISNULL(a.ec_next_set, 0) WHEN 1 THEN '是' when 0 THEN '否'  ELSE '未知状态' END) AS ec_next_set_desc,
	   isnull(a.helpid,'') as helpid,
       isnull(a.st_phone,'') as st_phone,
       isnull(b.depotid,'') as depotid,
       isnull(b.s_name,'') as s_name,
	   (CASE ISNULL(b.ec_vs_set, 0) WHEN 1 THEN '是' when 0 THEN '否'  ELSE '未知状态' END) AS dptec_vs_set_desc,
	   (CASE ISNULL(b.ec_next_set, 0) WHEN 1 THEN '是' when 0 THEN '否'  ELSE '未知状态' END) AS dptec_next_set_desc,
       isnull(a.st_dut,'') as st_dut,
       isnull(a.states,0) as states,
	   (CASE ISNULL(A.states, 0) WHEN 1 THEN '已启用' when 0 THEN '草稿' WHEN -1 THEN '已停用' WHEN -3 THEN '离职' ELSE '未知状态' END) AS states_desc 
FROM   dbo.b_employe a 
INNER JOIN dbo.b_depot b ON a.depot_id=b.id
INNER JOIN #dpt dpt ON a.[depot_id] = dpt.id
WHERE ISNULL(a.states,0)=1 
--AND ISNULL(b.ec_vs_set, 0)=1 
ORDER BY b.depotid,a.code
 ");

            return se.QueryTable();
        }
        #endregion

        #region 专区商品

        /// <summary>
        /// 按字段定义创建临时表
        /// </summary>
        /// <param name="db">数据库对象</param>
        /// <param name="fields_type">临时表字段定义</param>
        /// <returns>临时表名</returns>
        public string CreateTMP(DbFactory db, string fields_type)
        {

            // This builder is created from the DbFactory alone, with no CloudParamEntity.
            SqlBuilderEntity se = new SqlBuilderEntity(db);
            // fields_type is placed verbatim as the column list, for example "id bigint, name
            // nvarchar(50)". Any existing #tmp is dropped first so the CREATE cannot clash. The
            // empty #tmp is then copied into @@temptable to give it the same columns.
            se.Sql.AppendLine(string.Format(@"
IF OBJECT_ID(N'tempdb.dbo.#tmp') IS NOT NULL DROP TABLE #tmp;
CREATE TABLE #tmp
(
    {0}
)

SELECT *
INTO @@temptable
FROM #tmp
", fields_type));
            se.Execute(new { });


            // The returned name identifies the new empty table, which callers fill and read later.
            return se.TableName;
        }
        #endregion
    }

}
