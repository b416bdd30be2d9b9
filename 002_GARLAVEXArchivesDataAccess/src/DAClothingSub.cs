/*
 * Reads and maintains barcode rows in b_clothingsub, which link a barcode (tmid) to a b_clothing
 * item and its style, colour and size codes. Lookups and single-row inserts and deletes each run
 * one statement through the DbBase passed in. systemClothingSet rebuilds every generated barcode
 * in one batch: it refreshes b_clothing codes, derives merchant barcodes and re-inserts rows with
 * states 0. Two paged queries serve the barcode list and batch barcode printing, with the paging
 * done by DbBase.
 */
using System.Data.SqlClient;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace GARLAVEX.Archives.DataAccess
{
    //条码数据处理
    public class DAClothingSub
    {
        public DbPageTable pageQuery(DbBase db, DbPageTable pt, CloudParamEntity p)
        {
            StringBuilder strSelect = new StringBuilder();
            strSelect.AppendLine(@"SELECT a.tmid,a.states,a.code,a.clothingid,a.styleid,c.s_name,
    a.colorid,d.colorname,a.sizeid,
	f.code +' '+f.name AS rpt_sizegrp_name,
	e.s_name AS supplier_name
FROM dbo.b_clothingsub a
left join dbo.b_clothing b ON a.code = b.id 
LEFT JOIN dbo.b_style c ON b.style_id = c.id 
LEFT JOIN dbo.b_color d ON b.color_id = d.id 
LEFT JOIN dbo.b_sizegroup f ON c.rptsizegrp_id = f.id 
LEFT JOIN dbo.b_supplier e ON c.supplier_id = e.id 
WHERE 1=1 ");
            //款式权限
            if (p.CheckParameter("filter_style"))
            {
                // The style-permission SQL from UserPowerData is nested in EXISTS and correlated
                // through c.id, so only barcodes whose style passes that subquery remain.
                strSelect.AppendLine("and exists(" + UserPowerData.GetStyle(p.UserId, 1, "c.id") + ")");
            }
            if (p.CheckParameter("filter_states"))
                strSelect.AppendLine("and a.states=@filter_states");
            if (p.CheckParameter("filter_search"))
            {
                strSelect.AppendLine("and (a.tmid like '%'+@filter_search+'%' or c.s_name like '%'+@filter_search+'%' or a.clothingid like '%'+@filter_search+'%')");
            }
            pt.Sql = strSelect.ToString();
            pt.PrimaryKey = "states,tmid";

            // Both values are always bound, but the SQL refers only to those whose condition was
            // appended; filter_states is converted to an integer for the comparison with a.states.
            return db.PageQuery(pt, new
            {
                filter_states = p.Get("filter_states").ToInt32(),
                filter_search = p.Get("filter_search").Value
            });
        }

        //判断条码是否存在
        public bool checkClothing(DbBase db, string clothing)
        {
            string sql = "select 1 from b_clothingsub where tmid=@clothing";
            return db.ExistsSql(sql, new { clothing = clothing });
        }
        //新增条码
        public void addClothing(DbBase db, object data)
        {
            db.Insert("b_clothingsub", data);
        }
        //判断系统条码是否已存在
        public bool existsSysClothing(DbBase db, string tmid)
        {
            // states 0 marks the rows that systemClothingSet deletes and regenerates, so this
            // matches only generated barcodes, while checkClothing matches a tmid in any state.
            string sql = "select 1 from b_clothingsub where tmid=@tmid and states=0";
            return db.ExistsSql(sql, new { tmid = tmid });
        }
        //根据条码查询条码档案
        public DbArray queryItem(DbBase db, string tmid)
        {
            StringBuilder strSelect = new StringBuilder();
            // Unlike the left joins in pageQuery, these are inner joins, so a barcode whose item,
            // style or colour row is missing returns no row at all.
            strSelect.AppendLine(@"SELECT a.tmid,a.states,a.code,a.clothingid,a.styleid,c.s_name,a.colorid,d.colorname,a.sizeid 
FROM dbo.b_clothingsub a,dbo.b_clothing b,dbo.b_style c,dbo.b_color d
WHERE a.code=b.id AND b.style_id=c.id AND b.color_id=d.id and tmid=@tmid");
            return db.Query(strSelect.ToString(), new { tmid = tmid });
        }
        //删除条码
        public void del(DbBase db, string tmid)
        {
            db.Delete("b_clothingsub", new { tmid = tmid });
        }

        //生成系统条码
        public void systemClothingSet(DbBase db)
        {
            //先更新到b_clothing

            string execSql = @"SELECT a.id,b.color_id,c.size_id,a.styleid INTO #stylecloth
FROM dbo.b_style a,dbo.b_stylesubc b,dbo.b_stylesubs c
WHERE a.id=b.style_id AND a.id = c.style_id;

SELECT a.*,b.colorid,c.sizeid,a.styleid+b.colorid+c.sizeid AS clothingid
INTO #clothing
FROM #stylecloth a,dbo.b_color b,dbo.b_size c
WHERE a.color_id=b.id AND a.size_id=c.id;

MERGE dbo.b_clothing AS aa
USING
(
	SELECT * 
	FROM #clothing 
	) bb ON aa.style_id=bb.id AND aa.color_id=bb.color_id AND aa.size_id=bb.size_id
WHEN MATCHED
THEN UPDATE SET aa.clothingid=bb.clothingid,aa.styleid=bb.styleid,aa.colorid=bb.colorid,aa.sizeid=bb.sizeid;

DELETE FROM dbo.b_clothingsub WHERE states = 0;

--生成商家条码
--商家条码=款式编码+颜色+尺码组尺码别名
UPDATE a
SET a.oldclothing = case when isnull(c.size_help,'')='' then a.clothingid else a.styleid+a.colorid+ + RTRIM(LTRIM(c.size_help)) end,
    a.rptsize_id = c.rptsize_id
FROM dbo.b_clothing a,dbo.b_style b,dbo.b_sizegroups c
WHERE a.style_id = b.id AND b.rptsizegrp_id=c.code AND a.size_id = c.size_id;

MERGE dbo.b_clothingsub AS aa
USING
(
	SELECT * FROM b_clothing WHERE styleid IS NOT NULL AND colorid IS NOT NULL AND sizeid IS NOT NULL  
        and clothingid not in(select tmid from b_clothingsub)
	) bb ON aa.states=0 AND aa.code= bb.id
WHEN NOT MATCHED
THEN INSERT(tmid,states,code,clothingid,styleid,colorid,sizeid)
VALUES(bb.clothingid,0,bb.id,bb.clothingid,bb.styleid,bb.colorid,bb.sizeid);

--生成oldclothing到条码表
MERGE dbo.b_clothingsub AS aa
USING
(
	SELECT a.id AS code,
		a.oldclothing AS clothingid,
        a.clothingid as new_clothing_id,
		b.styleid,c.colorid,d.sizeid
	FROM b_clothing a,dbo.b_style b,dbo.b_color c,dbo.b_size d
	WHERE a.style_id=b.id		
		AND a.color_id=c.id 
		AND a.size_id=d.id
        AND isnull(oldclothing,'')<>''
        and a.oldclothing not in(select tmid from b_clothingsub)
	) AS bb  ON aa.tmid=bb.clothingid
WHEN NOT MATCHED
THEN INSERT(id,code,clothingid,styleid,colorid,sizeid,states,tmid)
VALUES(dbo.func_newid(),bb.code,bb.new_clothing_id,bb.styleid,bb.colorid,bb.sizeid,0,bb.clothingid);
";
            // The order matters. #stylecloth holds each style's colour and size combinations, and
            // #clothing builds clothingid as styleid+colorid+sizeid (S01, RD, M gives S01RDM). The
            // first MERGE only updates b_clothing rows that already exist. All states 0 barcodes
            // are then deleted, and oldclothing becomes styleid+colorid+trimmed size_help, or
            // clothingid when size_help is blank. A states 0 row is inserted for each coded item
            // whose clothingid is not yet a tmid, and then for each non-blank oldclothing that is
            // not yet a tmid.
            db.Execute(execSql);

        }
        //判断商家条码是否已存在(不能重复)
        public bool existsOldCloth(DbBase db, object where)
        {
            // where must carry id and oldclothing; the item's own row is excluded, so saving an
            // item unchanged is not a clash.
            string sql = "select id from b_clothing where id <>@id and oldclothing=@oldclothing;";
            return db.ExistsSql(sql, where);
        }

        #region 批量打印tmbarcode需要的查询
        public DbPageTable PageGetClothing(DbBase db, DbPageTable page, CloudParamEntity p)
        {
            StringBuilder strSql = new StringBuilder();
            // recNo numbers the items by style code, colour code, size showorder and size code,
            // and it is the column given as the page key.
            strSql.AppendLine(@"SELECT a.id,ROW_NUMBER()OVER(ORDER BY a.styleid,a.colorid,c.showorder,c.sizeid) AS recNo
FROM dbo.b_clothing a
LEFT JOIN dbo.b_size c ON a.size_id = c.id
WHERE a.style_id IN(SELECT id FROM #sty)");


            // Style ids come from the temp table #sty, which this SQL reads but does not create;
            // byPowerStyle is set on the page before the temp-table paging call.
            page.byPowerStyle = true;
            string _filter_search = p.Get("filter_search").Value;
            // A blank or whitespace-only search adds no condition, whereas the other queries here
            // test only CheckParameter.
            if (!string.IsNullOrWhiteSpace(_filter_search))
            {
                strSql.AppendLine(@" and(
    a.clothingid like '%'+@filter_search+'%'
    or a.oldclothing like '%'+@filter_search+'%'
)");
            }

            page.Sql = strSql.ToString();
            page.PrimaryKey = "recNo";
            return db.PageExecTempTable(page, new { filter_search = _filter_search });
        }
        #endregion
    }
}
