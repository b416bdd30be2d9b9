/*
 * Reads and maintains barcode label rows in b_clothing_tmlabel and the per-user label tables in
 * the "_Label" database by building SQL text and running it through DbBase, DbFactory and
 * SqlBuilderEntity. GetLabelDetail and addLabel first insert any missing label rows for the chosen
 * styles; the CreateTempDownload methods then copy joined style, colour and size data into a temp
 * table whose xuhao column pageQuery uses as its paging key. In the user-table flow, addBatchTable
 * fills a user table with clothing ids and updateLabel fills in its descriptive columns, labels
 * and tmid serials. addBatchTablerecords1 copies that user table into the records table.
 */
using System;
using System.Data;
using System.Text;
using Cloud.Public;
using System.Data.SqlClient;
using Cloud.Public.Entity;

namespace GARLAVEX.Archives.DataAccess
{
    /// <summary>
    /// 标签详细
    /// </summary>
    public class DALabelDetailFiles
    {
        /// <summary>
        /// 标签详细
        /// </summary>
        public DbArray GetLabelDetail(DbBase db, CloudParamEntity p,string UserName,DateTime time)
        {
            // Runs two statements in one batch so the MERGE's inserts are visible to the SELECT
            // that follows.
            StringBuilder sql = new StringBuilder();
            // Inserts a label row for each clothing of the styles that GetStyle's fragment
            // selects, if none exists yet. There is only a WHEN NOT MATCHED branch, so existing
            // rows keep their cr_name and cr_date and repeat calls add no duplicates.
            sql.AppendFormat(@"MERGE b_clothing_tmlabel AS aa
USING
(
	SELECT a.id AS clothing_id
	FROM dbo.b_clothing a
	WHERE EXISTS({0})
	) bb ON aa.clothing_id=bb.clothing_id 
WHEN NOT MATCHED 
THEN INSERT(clothing_id,cr_name,cr_date)
VALUES(bb.clothing_id,@UserName,@time);
", p.GetStyle(1, "a.style_id"));

            // Because the MERGE runs first, the inner join on b_clothing_tmlabel returns every
            // clothing of the selected styles. The WHERE on look.code makes the LEFT JOIN act as
            // an inner one, so styles without a matching brand row are dropped.
            sql.AppendFormat(@"SELECT b.clothingid,b.oldclothing,c.styleid,c.s_name AS style_name,d.colorid,d.colorname,e.sizeid,e.sizename as size_name,
	c.st_year,c.st_month,c.st_xz,c.st_sex,c.st_type,c.st_dl,c.st_xl,c.st_bd,c.unit,c.helpid,c.j_price,c.x_price,look.name AS brand_name,
	a.*,c.st_form,c.st_selltype,c.st_stylist,c.st_patern,c.st_pitch,c.comment AS style_comment
	 FROM dbo.b_clothing_tmlabel a
	INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	INNER JOIN dbo.b_style c ON b.style_id=c.id
	INNER JOIN dbo.b_color d ON b.color_id=d.id
	INNER JOIN dbo.b_size e ON b.size_id=e.id
	LEFT JOIN b_looksub look ON c.brand_id=look.id 
    where look.code=1000 and  EXISTS({0}) 
    order by c.styleid,d.colorid,e.sizeid;", p.GetStyle(1, "c.id"));
            // UserName and time fill only the MERGE's @UserName and @time; the SELECT's rows are
            // what is returned.
            return db.Query(sql.ToString(), new { UserName, time });
        }
        /// <summary>
        /// 添加标签明细
        /// </summary>
        public void addLabel(DbBase db, CloudParamEntity p,string UserName,DateTime time)
        {
           
            // Holds the same MERGE as GetLabelDetail without the SELECT, for callers that only
            // need the label rows to exist.
            StringBuilder sql = new StringBuilder();
            sql.AppendFormat(@"MERGE b_clothing_tmlabel AS aa
USING
(
	SELECT a.id AS clothing_id
	FROM dbo.b_clothing a
	WHERE EXISTS({0})
	) bb ON aa.clothing_id=bb.clothing_id 
WHEN NOT MATCHED 
THEN INSERT(clothing_id,cr_name,cr_date)
VALUES(bb.clothing_id,@UserName,@time);
", p.GetStyle(1, "a.style_id"));
             // Calling this before a read that joins b_clothing_tmlabel ensures every clothing of
             // the styles has a row.
             db.Execute(sql.ToString(), new { UserName, time });
        }

        /// <summary>
        /// 获取表格数据_分页
        /// </summary>
        /// <returns></returns>
        public DbPageTable pageQuery(DbBase db, DbPageTable pt, CloudParamEntity p, string filter_search_text,string temptable)
        {
            // temptable is placed into the SQL text as is, while the search text goes in as a
            // parameter.
            StringBuilder sqlstr = new StringBuilder();
            sqlstr.AppendFormat(@"SELECT a.* FROM {0} a ",temptable);
            // Only an empty string skips the filter. Any other text, even blank spaces, adds the
            // LIKE condition.
            if (filter_search_text != "")
            {
              // Matches the text anywhere in clothingid or styleid. For example, "A1" matches
              // clothingid "XA10".
              sqlstr.AppendFormat(@" where (a.clothingid like '%'+@filter_search_text+'%' 
or a.styleid like '%'+@filter_search_text+'%')");
            }
            
            pt.Sql = sqlstr.ToString();
            // Names the xuhao column that CreateTempDownloadTB and CreateTempDownloadTB1 number
            // with row_number.
            pt.PrimaryKey = " xuhao";
            // PageQuery runs pt.Sql with xuhao as the key, and the anonymous object binds
            // @filter_search_text.
            return db.PageQuery(pt, new { filter_search_text});
        }
        /// <summary>
        /// Builds the same query as pageQuery. tablename and p take no part in the SQL.
        /// </summary>
        public DbPageTable pageQuery1(DbBase db, DbPageTable pt, CloudParamEntity p, string filter_search_text, string tablename, string temptable)
        {
            // The rows read here are those the temp table already holds. The query does not filter
            // by tablename.
            StringBuilder sqlstr = new StringBuilder();
            sqlstr.AppendFormat(@"SELECT a.* FROM {0} a ", temptable);
            // Uses the same empty-string rule as pageQuery.
            if (filter_search_text != "")
            {
                sqlstr.AppendFormat(@" where (a.clothingid like '%'+@filter_search_text+'%' 
or a.styleid like '%'+@filter_search_text+'%')");
            }

            // Overwrites any Sql already on pt, so one DbPageTable can be reused across calls.
            pt.Sql = sqlstr.ToString();
            pt.PrimaryKey = " xuhao";
            return db.PageQuery(pt, new { filter_search_text });
        }
        //创建导入条码的报表数据temptable(具备多条数据)
        public string CreateTempDownloadTB(DbBase db, CloudParamEntity p, bool states)
        {
            // SqlBuilderEntity resolves the @@temptable and @@dblabel tokens in the text. The name
            // it chose is read back from TableName after Execute.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
             // xuhao numbers rows 1, 2, 3… by style, colour and size showorder, so the page order
             // follows the size sequence and not the size code. SELECT … INTO creates the table,
             // so the name must not already be in use.
             sql.AppendFormat(@"
SELECT row_number() over (order by c.styleid asc,d.colorid asc,e.showorder asc) as xuhao,
b.clothingid,b.oldclothing,c.styleid,c.s_name AS style_name,d.colorid,d.colorname,e.sizeid,e.sizename as size_name,
            c.st_year,c.st_month,c.st_xz,c.st_sex,c.st_type,c.st_dl,c.st_xl,c.st_bd,c.unit,c.helpid,c.j_price,c.x_price,look.name AS brand_name,
            a.*,c.st_form,c.st_selltype,c.st_stylist,c.st_patern,c.st_pitch,c.comment AS style_comment,f.s_name as suppliername
            into @@temptable
            FROM dbo.b_clothing_tmlabel a
            INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
            INNER JOIN dbo.b_style c ON b.style_id=c.id
            INNER JOIN dbo.b_color d ON b.color_id=d.id
            INNER JOIN dbo.b_size e ON b.size_id=e.id
            LEFT JOIN b_looksub look ON c.brand_id=look.id 
            LEFT JOIN dbo.b_supplier f on c.supplier_id=f.id 
            where look.code=1000 and  EXISTS({0}) ", p.GetStyle(1, "c.id"));
            // When states is true, a second statement in the same batch runs after the table
            // exists.
            if (states)
            {
               // Overwrites sizeid and size_name with values from the user's own tm_label table,
               // matched on clothingid. UserId is part of the table name. Rows with no match keep
               // the values from b_size.
               sql.AppendFormat(string.Format(@"update a set sizeid=b.sizeid,size_name=b.size_name from @@temptable a inner join @@dblabel.dbo.tm_label_{0} b on a.clothingid=b.clothingid ", p.UserId));
            }
            // Both the SELECT INTO and the optional UPDATE run in this one call.
            sql.Execute(new { });
            return sql.TableName;
        }
        //创建导入条码的报表数据temptable(具备唯一条数据)
        public string CreateTempDownloadTB1(DbBase db, CloudParamEntity p,string tablename)
        {
            // Builds the same row shape as CreateTempDownloadTB, restricted by a table of clothing
            // ids instead of the style filter.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // The inner join on {0} keeps only clothing ids present in tablename. If that table
            // holds an id twice, the row appears twice with separate xuhao values.
            sql.AppendFormat(@"SELECT row_number() over (order by c.styleid asc,d.colorid asc,e.showorder asc) as xuhao,
b.clothingid,b.oldclothing,c.styleid,c.s_name AS style_name,d.colorid,d.colorname,e.sizeid,e.sizename as size_name,
c.st_year,c.st_month,c.st_xz,c.st_sex,c.st_type,c.st_dl,c.st_xl,c.st_bd,c.unit,c.helpid,c.j_price,c.x_price,look.name AS brand_name,
            a.*,c.st_form,c.st_selltype,c.st_stylist,c.st_patern,c.st_pitch,c.comment AS style_comment,f.s_name as suppliername
            into @@temptable
            FROM dbo.b_clothing_tmlabel a
            INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
            INNER JOIN dbo.b_style c ON b.style_id=c.id
            INNER JOIN dbo.b_color d ON b.color_id=d.id
            INNER JOIN dbo.b_size e ON b.size_id=e.id
            INNER JOIN {0} tab ON a.clothing_id=tab.clothing_id
            LEFT JOIN b_looksub look ON c.brand_id=look.id 
            LEFT JOIN dbo.b_supplier f on c.supplier_id=f.id 
            where look.code=1000 ", tablename);
            // The empty anonymous object means no @ parameters are bound. The only input is the
            // table name formatted into the text.
            sql.Execute(new { });
            return sql.TableName;
        }

        /// <summary>
        /// 编辑标签
        /// </summary>
        /// <param name="db"></param>
        /// <param name="zd">字段名</param>
        /// <param name="zdvalue">字段值</param>
        /// <param name="clothingid">服饰标识</param>
        public void editLabel(DbBase db, string zd, string zdvalue,string clothingid)
        {

            // The column name cannot be bound as a parameter, so it is spliced in quoted, while
            // the value and id are bound.
            StringBuilder sbSql = new StringBuilder();
            // Example: zd "label_3" gives "SET [label_3]=@zdvalue", and only the row whose
            // clothing_id equals clothingid is updated.
            sbSql.AppendFormat("UPDATE b_clothing_tmlabel SET {0}=@zdvalue where clothing_id = @clothingid;", QuoteName(zd));
            db.Execute(sbSql.ToString(), new { zdvalue ,clothingid });
        }

        /// <summary>
        /// 批量编辑
        /// </summary>
        /// <param name="db"></param>
        /// <param name="zd">字段名</param>
        /// <param name="zdvalue">字段值</param>
        public void editbatchLabel(DbBase db, string clothingid, string zd, string zdvalue)
        {

            // Accepts a comma-separated list of ids in one string and updates all matching label
            // rows with one value.
            StringBuilder sbSql = new StringBuilder();
            // Strips quotes and spaces from the list, then wraps the list and each id in commas.
            // Example: "12, 7,'30'" becomes ",12,7,30,". The row with id 7 matches ",7,", but id 1
            // does not, because ",1," is not found even though "12" starts with 1.
            sbSql.AppendFormat("UPDATE b_clothing_tmlabel SET {0}=@zdvalue where CHARINDEX(',' + CAST(clothing_id AS NVARCHAR(100)) + ',', ',' + REPLACE(REPLACE(@clothingid, '''', ''), ' ', '') + ',') > 0;", QuoteName(zd));
            db.Execute(sbSql.ToString(), new { zdvalue, clothingid });
        }

        /// <summary>
        /// 字段名转为带括号的标识符
        /// </summary>
        private static string QuoteName(string name)
        {
            // Doubles any ']' so the name stays inside one bracketed identifier. "a]b" gives
            // "[a]]b]", and null gives "[]".
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        /// 尺寸
        /// </summary>
        public DataTable GetColorSize(DbBase db, string style_id)
        {
            // Lists the colours and sizes of a style's clothing that have label rows, numbering
            // sizes 1.. by showorder then sizeid. Only style_id is passed, while the SQL also
            // names @code.
            return db.QueryTable(@"SELECT c.color_id,e.colorid,e.colorname,d.sizeid,d.sizename
,ROW_NUMBER()OVER(ORDER BY d.showorder,d.sizeid) AS showorder
FROM  b_clothing_tmlabel a,dbo.b_clothing c,dbo.b_size d,dbo.b_color e
WHERE c.style_id=@style_id  AND a.code=@code
AND a.clothing_id=c.id AND c.size_id=d.id  AND c.color_id=e.id", new { style_id });
        }

        /// <summary>
        /// 颜色
        /// </summary>
        public DataTable GetColor(DbBase db,string id)
        {
            // Finds the style of clothing @id and returns that style's colours with states=1,
            // numbered 1.. by colour code.
            return db.QueryTable(@"SELECT a.color_id,b.colorid,b.colorname,
    ROW_NUMBER()OVER(ORDER BY b.colorid) AS showorder
FROM dbo.b_stylesubc a,dbo.b_color b,dbo.b_clothing c
WHERE a.color_id=b.id AND a.style_id=c.style_id and c.id=@id and a.states=1", new { id });
        }

        /// <summary>
        /// 尺寸
        /// </summary>
        public DataTable GetSize(DbBase db,string id)
        {
            // Does the same for sizes, ordered by showorder then sizeid, with at most 30 rows
            // returned.
            return db.QueryTable(@"SELECT TOP 30 a.size_id,b.sizeid,b.sizename,
	ROW_NUMBER()OVER(ORDER BY b.showorder,b.sizeid) AS showorder
FROM dbo.b_stylesubs a,dbo.b_size b,dbo.b_clothing c
WHERE a.size_id=b.id AND a.style_id=c.style_id and c.id=@id and a.states=1;", new { id });
        }
        /// <summary>
        /// 清空用户表
        /// </summary>
        public void clearUserTable(DbFactory db,string usertable)
        {
            // usertable is formatted into the text, and @@dblabel is left for SqlBuilderEntity to
            // resolve.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // Guards the TRUNCATE with an OBJECT_ID check on the same name. TRUNCATE empties the
            // table and keeps its structure.
            sql.AppendFormat(@"--删除用户表
IF OBJECT_ID('@@dblabel.dbo.{0}') <> 0
BEGIN
    TRUNCATE TABLE @@dblabel.dbo.{0};
END;", usertable);
            // No parameters are bound, since the only input is the table name in the text.
            sql.Execute(null);
        }

        /// <summary>
        /// 查询打印标签详细
        /// </summary>
        public DbObject queryPrnstylelabSub(DbBase db, string styleid, string color_id, string sizeid)
        {
            // Looks up the label row for one style, colour and size combination and returns its
            // clothing_id through Single.
            return db.Single(@"SELECT a.clothing_id FROM dbo.b_clothing_tmlabel a
INNER JOIN dbo.b_clothing b ON a.clothing_id = b.id
WHERE b.styleid=@styleid AND b.color_id = @color_id AND b.sizeid = @sizeid", new
            {

                styleid
                ,
                color_id
                ,
                sizeid
            });
        }

        /// <summary>
        /// 查询打印标签详细
        /// </summary>
        public DbArray queryPrnstylelabSub1(DbFactory db, string temptable, string styleid)
        {
            // temptable supplies color_id, sizeid and nums. Each of its rows is paired with the
            // clothing of styleid that has the same colour and size, giving one clothing_id with
            // its nums per match.
            return db.Query(string.Format(@"SELECT a.clothing_id,c.nums AS nums FROM dbo.b_clothing_tmlabel a
                            INNER JOIN dbo.b_clothing b ON a.clothing_id = b.id
                            INNER JOIN {0} c ON b.styleid = @styleid AND b.color_id = c.color_id 
                            AND b.sizeid = c.sizeid;", temptable), new
            {
                styleid
            });
        }
        /// <summary>
        /// 批量新手填写条码表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="usertable"></param>
        /// <param name="dt"></param>
        public void addBatchTable(DbBase db, string usertable, DataTable dt)
        {
            // Qualifies the table with the label database, so usertable must be a bare table name.
            usertable = CloudHelper.BaseDB() + "_Label.dbo." + usertable;

            // Because of the left joins, ids with no clothing are still inserted, and their null
            // sort keys come first in the ORDER BY. The rest are ordered by style, colour and
            // size.
            string sql = string.Format(@"insert into {0}(clothing_id)
select a.value 
from @table a 
left join b_clothing b on a.value = b.id
left join b_style c on b.style_id = c.id
left join b_color d on b.color_id = d.id
left join b_size e on b.size_id = e.id
order by c.styleid,d.colorid,e.showorder,e.sizeid;", usertable);

            // Binds dt as the @table table parameter. The SQL reads its column named value.
            db.AddParameterKeyList("@table", dt);
            // @table is already on db, so no other parameters are passed.
            db.Execute(sql, null);
        }
        /// <summary>
        /// 批量新手填写生产记录
        /// </summary>
        /// <param name="db"></param>
        /// <param name="usertable"></param>
        /// <param name="dt"></param>
        public void addBatchTablerecords1(DbBase db, string usertable, DataTable dt, string crname, DateTime crdate)
        {

            // Every call appends to the shared records table in the label database, without
            // replacing earlier rows.
            string tm_record = CloudHelper.BaseDB() + "_Label.dbo.tm_style_label_records";

            string tm_label = CloudHelper.BaseDB() + "_Label.dbo." + usertable;

            // The insert list and the SELECT list must stay in the same order, since values are
            // matched by position. Only cr_name and cr_date come from parameters, and every other
            // column is copied from the user table.
            string sql = string.Format(@"insert into {0}(
    tmid,
    clothing_id,
    cz_id,
    clothingid,
    oldclothing,
    styleid,
    style_helpid,
    colorid,
    sizeid,
    style_id,
    style_name,
    color_name,
    size_name,
    j_price,
    x_price,
    brand_name,
    st_year,
    st_month,
    st_dl,
    st_xl,
    st_cloth,
    st_xz,
    st_type,
    st_sex,
    st_pitch,
    st_patern,
    st_bd,
    st_selltype,
    st_form,
    st_stylist,
    st_price,
    st_ages,
    label_1,
    label_2,
    label_3,
    label_4,
    label_5,
    label_6,
    label_7,
    label_8,
    label_9,
    label_10,
    label_11,
    label_12,
    label_13,
    label_14,
    label_15,
    label_16,
    label_17,
    label_18,
    label_19,
    label_20,
    label_21,
    label_22,
    label_23,
    label_24,
    label_25,
    label_26,
    label_27,
    label_28,
    label_29,
    label_30,
    label_31,
    label_32,
    label_33,
    label_34,
    label_35,
    label_36,
    label_37,
    label_38,
    label_39,
    label_40,
    label_41,
    label_42,
    label_43,
    label_44,
    label_45,
    label_46,
    label_47,
    label_48,
    label_49,
    label_50,
    st_material,
    cr_name,
    cr_date
)SELECT 
    tmid,
    clothing_id,
    cz_id,
    clothingid,
    oldclothing,
    styleid,
    style_helpid,
    colorid,
    sizeid,
    style_id,
    style_name,
    color_name,
    size_name,
    j_price,
    x_price,
    brand_name,
    st_year,
    st_month,
    st_dl,
    st_xl,
    st_cloth,
    st_xz,
    st_type,
    st_sex,
    st_pitch,
    st_patern,
    st_bd,
    st_selltype,
    st_form,
    st_stylist,
    st_price,
    st_ages,
    label_1,
    label_2,
    label_3,
    label_4,
    label_5,
    label_6,
    label_7,
    label_8,
    label_9,
    label_10,
    label_11,
    label_12,
    label_13,
    label_14,
    label_15,
    label_16,
    label_17,
    label_18,
    label_19,
    label_20,
    label_21,
    label_22,
    label_23,
    label_24,
    label_25,
    label_26,
    label_27,
    label_28,
    label_29,
    label_30,
    label_31,
    label_32,
    label_33,
    label_34,
    label_35,
    label_36,
    label_37,
    label_38,
    label_39,
    label_40,
    label_41,
    label_42,
    label_43,
    label_44,
    label_45,
    label_46,
    label_47,
    label_48,
    label_49,
    label_50,
    st_material,
    @crname as cr_name,
    @crdate as cr_date
	 FROM {1};", tm_record, tm_label);


            // Copies every row of the user table. dt takes no part in this SQL.
            db.Execute(sql, new { crname, crdate });
        }
        /// <summary>
        /// 统一更新条码数据库
        /// </summary>
        /// <param name="db"></param>
        public void updateLabel(DbBase db, string usertable, string tm_label_filter)
        {
            // The same qualified user table is used in every statement below.
            string tm_label = CloudHelper.BaseDB() + "_Label.dbo." + usertable;

            // Runs three updates in one batch. Descriptive columns come from the master tables,
            // but only for rows whose clothing, style, brand, colour and size all join. The label
            // columns come from tm_label_filter, inserted raw after "FROM a,", so it must supply a
            // table aliased b and its WHERE. th_code comes from b_clothing_th.
            string sql = string.Format(@"--更新条码库
UPDATE A
SET a.clothingid = b.clothingid,a.styleid = b.styleid,a.colorid = b.colorid,a.sizeid = b.sizeid,
	a.style_name = c.s_name,a.st_year = c.st_year,a.st_month = c.st_month,
	a.st_dl=c.st_dl,a.st_xl =c.st_xl,a.st_cloth=c.st_xz,a.st_type=c.st_type,
	a.st_sex = c.st_sex,a.st_pitch = c.st_pitch,a.st_patern = c.st_patern,
	a.st_bd = c.st_bd,a.st_selltype = c.st_selltype,a.st_form=c.st_form,a.st_stylist = c.st_stylist,
	a.st_price = c.st_price,a.brand_name = d.name,
	a.color_name=c1.colorname,a.size_name=s1.sizename,
	a.x_price = c.x_price,a.j_price = c.j_price,
	a.style_id = c.id,a.oldclothing = b.oldclothing,
    a.st_material=c.st_material,
    a.st_ages = c.st_ages,a.style_helpid = c.helpid,a.style_label=c.style_label
FROM {0} a,dbo.b_clothing b,b_style c,dbo.view_brand d,
	b_color c1,b_size s1
WHERE a.clothing_id = b.id AND b.style_id = c.id AND c.brand_id = d.id
	AND b.color_id = c1.id AND b.size_id = s1.id;


--更新条码标签
UPDATE a
SET	a.label_1 = b.label_1,
	a.label_2 = b.label_2,
	a.label_3 = b.label_3,
	a.label_4 = b.label_4,
	a.label_5 = b.label_5,
	a.label_6 = b.label_6,
	a.label_7 = b.label_7,
	a.label_8 = b.label_8,
	a.label_9 = b.label_9,
	a.label_10 = b.label_10,
	a.label_11 = b.label_11,
	a.label_12 = b.label_12,
	a.label_13 = b.label_13,
	a.label_14 = b.label_14,
	a.label_15 = b.label_15,
	a.label_16 = b.label_16,
	a.label_17 = b.label_17,
	a.label_18 = b.label_18,
	a.label_19 = b.label_19,
	a.label_20 = b.label_20,
	a.label_21 = b.label_21,
	a.label_22 = b.label_22,
	a.label_23 = b.label_23,
	a.label_24 = b.label_24,
	a.label_25 = b.label_25,
	a.label_26 = b.label_26,
	a.label_27 = b.label_27,
	a.label_28 = b.label_28,
	a.label_29 = b.label_29,
	a.label_30 = b.label_30,
	a.label_31 = b.label_31,
	a.label_32 = b.label_32,
	a.label_33 = b.label_33,
	a.label_34 = b.label_34,
	a.label_35 = b.label_35,
	a.label_36 = b.label_36,
	a.label_37 = b.label_37,
	a.label_38 = b.label_38,
	a.label_39 = b.label_39,
	a.label_40 = b.label_40,
	a.label_41 = b.label_41,
	a.label_42 = b.label_42,
	a.label_43 = b.label_43,
	a.label_44 = b.label_44,
	a.label_45 = b.label_45,
	a.label_46 = b.label_46,
	a.label_47 = b.label_47,
	a.label_48 = b.label_48,
	a.label_49 = b.label_49,
	a.label_50 = b.label_50
FROM {1} a,{2}

--更新国标码
UPDATE a
SET	a.th_code = cloth.th_code
FROM {3} a,b_clothing_th cloth
WHERE a.clothing_id=cloth.clothing_id;"
                 ,tm_label, tm_label, tm_label_filter, tm_label);

            // This batch must finish before the serials are built, because it fills the clothingid
            // column that tmid is built from.
            db.Execute(sql, null);

            // Each row gets a serial from ROW_NUMBER per clothing_id by boxid, plus the max_number
            // already stored. For clothingid "A100" with max_number 7 and two rows, tmid becomes
            // "A1000008" and "A1000009". RIGHT keeps the last four digits, so 12345 gives "2345".
            // The MERGE then stores the highest number per clothing, and it must come after the
            // UPDATE so the UPDATE reads the old maximum.
            sql = string.Format(@"WITH sub AS
(
	SELECT a.boxid,ROW_NUMBER()OVER(PARTITION BY a.clothing_id ORDER BY a.boxid) + ISNULL(b.max_number,0) AS r_num
	FROM {0} a
	LEFT JOIN " + CloudHelper.BaseDB() + @"_Label.[dbo].[tm_clothing_list] b ON a.clothing_id = b.clothing_id
	)
UPDATE a
--取4位置流水号（默认）
SET a.tmid = a.clothingid + RIGHT('00000'+LTRIM(b.r_num),4)
FROM {0} a,sub b 
WHERE a.boxid = b.boxid;

WITH sub AS
(
	SELECT a.clothing_id,ROW_NUMBER()OVER(PARTITION BY a.clothing_id ORDER BY a.boxid) + ISNULL(b.max_number,0) AS r_num
	FROM {0} a
	LEFT JOIN " + CloudHelper.BaseDB() + @"_Label.[dbo].[tm_clothing_list] b ON a.clothing_id = b.clothing_id
	)
MERGE INTO " + CloudHelper.BaseDB() + "_Label.dbo.[tm_clothing_list] AS a\r\nUSING\r\n(\r\n\tSELECT clothing_id,MAX(r_num) AS max_number\r\n\tFROM sub\r\n\tGROUP BY sub.clothing_id\r\n\t) b ON a.clothing_id = b.clothing_id\r\nWHEN MATCHED THEN UPDATE SET a.max_number=b.max_number\r\nWHEN NOT MATCHED THEN INSERT(clothing_id,max_number)\r\nVALUES(b.clothing_id,b.max_number);", tm_label);
            // The next call continues numbering after the max_number saved here.
            db.Execute(sql, null);

           

        }

        /// <summary>
        /// 批量录入入mes临时表
        /// </summary>
        public void adddaybulk(DbFactory db, string temptable, DataTable dt)
        {
            // Passes through to InsertBulk with the temp table as the destination.
            InsertBulk(db, temptable, dt);
        }
        /// <summary>
        /// Bulk-loads dt over its own connection, built from the "DbBase" config value, so db is
        /// not used. With UseInternalTransaction and the default single batch, a failure rolls back
        /// the whole write.
        /// </summary>
        public void InsertBulk(DbFactory db, string tableName, DataTable dt)
        {
            using (SqlBulkCopy sqlBC = new System.Data.SqlClient.SqlBulkCopy(
                ConfigHelper.GetValue("DbBase"),
                SqlBulkCopyOptions.UseInternalTransaction))
            {
                // tableName is the target for every row of dt.
                sqlBC.DestinationTableName = tableName;

                // Allows up to 600 seconds before the copy times out.
                sqlBC.BulkCopyTimeout = 600;

                //列对应关系  
                foreach (DataColumn col in dt.Columns)
                {
                    // Maps columns by name, so the column order of dt does not matter, but each dt
                    // column name must exist in the destination.
                    sqlBC.ColumnMappings.Add(col.ColumnName, col.ColumnName);
                }

                //开始导入  
                sqlBC.WriteToServer(dt);
            }
        }

        /// <summary>
        /// 获取标签项目设置
        /// </summary>
        public DataTable Getlabel(DbBase db)
        {
            // Returns at most 30 label-setting rows, ordered by boxid.
            return db.QueryTable("select top 30 * from b_style_tmlabelset order by boxid", new { });
        }

        /// <summary>
        /// 获取用户是否有权限
        /// </summary>
        public DbArray GetUserPower(DbBase db, CloudParamEntity p)
        {
            // A non-empty result means the user holds a role with an active grant (states>0) on
            // the menu. MenuId binds to @itemid and User_Id binds to @code.
            return db.Query(@"SELECT DISTINCT * FROM plat_rolemenu a
INNER JOIN dbo.plat_menusub b ON a.menusub_id=b.id
INNER JOIN plat_role c ON a.role_id=c.id
INNER JOIN plat_userrole d ON c.id=d.role_id
WHERE a.states>0 AND b.itemid=@itemid AND d.code=@code", new { itemid= p.MenuId,code= p.User_Id });
        }

    }
}
