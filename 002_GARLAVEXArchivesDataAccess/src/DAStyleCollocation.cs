/*
 * Manages pairings of clothing items within styles: a main item (clothing_id) and the items paired
 * with it (dp_clothing_id, each with a dp_nums quantity). Pairings live at two levels. Drafts are
 * tied to a bill through code in u_quotadpc and u_quotadpcsub, and their bill headers sit in
 * u_quotadp. Confirmed lists sit in b_quotadp and b_quotadpsub and carry a sure flag. Several
 * methods work on a bill's drafts when code is non-empty and on the confirmed lists otherwise. The
 * style selection text from p.GetStyle(1, "t1.id") is formatted into EXISTS clauses over t1, the
 * b_style row, and checkeditdpsure copies a bill's draft pairs into the confirmed list and marks
 * them.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Text;

namespace GARLAVEX.Archives.DataAccess
{
    public class DAStyleCollocation
    {
        /// <summary>
        /// Sets sure on every row of both confirmed tables, because neither UPDATE has a WHERE
        /// clause.
        /// </summary>
        public void editStylezkList(DbBase db, CloudParamEntity p, int sure)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(@" UPDATE b_quotadp SET sure=@sure;");
            sb.AppendFormat(@" UPDATE b_quotadpsub SET sure=@sure;");
            db.Execute(sb.ToString(), new { sure = sure });
        }
        /// <summary>
        /// Marks confirmed main rows whose clothing appears in the bill's draft. Their confirmed
        /// pairs are marked only where dp_nums is above 0, so a pair with quantity 0 keeps its
        /// previous sure value.
        /// </summary>
        public void editdpsure(DbBase db, CloudParamEntity p, string code)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(@" UPDATE b_quotadp SET sure=1 WHERE EXISTS(SELECT b.clothing_id FROM u_quotadpc b WHERE b.clothing_id=b_quotadp.clothing_id and b.code=@code);");
            sb.AppendFormat(@" UPDATE b_quotadpsub SET sure=1 WHERE dp_nums > 0 and EXISTS(SELECT b.clothing_id FROM u_quotadpcsub b WHERE b.clothing_id=b_quotadpsub.clothing_id AND b.code=@code);");
            db.Execute(sb.ToString(), new { code = code });
        }
        public void checkeditdpsure(DbBase db, CloudParamEntity p, string code, DateTime cr_date, string cr_name)
        {
            StringBuilder sb = new StringBuilder();
            // Clears every confirmed pair whose main item is in this bill. The MERGE below only
            // inserts, so this step makes it replace the old pairs with the bill's draft pairs
            // instead of mixing old and new.
            sb.AppendFormat(@" DELETE dbo.b_quotadpsub WHERE clothing_id in (SELECT clothing_id FROM u_quotadpc WHERE code=@code);");
            // Copied pairs start with sure 0 and the caller's creation stamp, and dbo.func_newid
            // supplies each id.
            sb.AppendFormat(@" MERGE dbo.b_quotadpsub AS T
USING
(
	SELECT t1.clothing_id,t1.dp_clothing_id,t1.dp_nums FROM u_quotadpcsub t1 WHERE t1.code=@code
) S ON T.clothing_id=S.clothing_id AND T.dp_clothing_id=S.dp_clothing_id
WHEN NOT MATCHED THEN 
INSERT(id,clothing_id,dp_clothing_id,dp_nums,sure,cr_date,cr_name)
VALUES(dbo.func_newid(),S.clothing_id,S.dp_clothing_id,S.dp_nums,0,@cr_date,@cr_name);");
            // This is the same marking as editdpsure. For example, a copied pair with dp_nums 2
            // becomes sure 1, while one with dp_nums 0 stays at the 0 it was inserted with.
            sb.AppendFormat(@" UPDATE b_quotadp SET sure=1 WHERE EXISTS(SELECT b.clothing_id FROM u_quotadpc b WHERE b.clothing_id=b_quotadp.clothing_id and b.code=@code);");
            sb.AppendFormat(@" UPDATE b_quotadpsub SET sure=1 WHERE dp_nums > 0 and EXISTS(SELECT b.clothing_id FROM u_quotadpcsub b WHERE b.clothing_id=b_quotadpsub.clothing_id AND b.code=@code);");
            db.Execute(sb.ToString(), new { code = code, cr_date = cr_date, cr_name = cr_name });
        }
        /// <summary>
        /// Adds each clothing item of the selected styles as a main item, both to the bill's draft
        /// and to the confirmed list. A style is skipped when any of its items is already a paired
        /// item in that level's pair table; for drafts this check covers all codes. The draft MERGE
        /// matches on clothing_id and code, the confirmed one on clothing_id alone, and both only
        /// insert, so repeat calls add nothing new.
        /// </summary>
        public void addStyleZK(DbBase db, CloudParamEntity p, DateTime cr_date, string cr_name, string code)
        {
            StringBuilder sb = new StringBuilder();
            // The text goes through AppendFormat, so any literal brace in this SQL would have to
            // be doubled.
            sb.AppendFormat(@"MERGE u_quotadpc AS aa
USING
(
	SELECT t1.id,t2.id AS clothing_id FROM b_style t1,b_clothing t2 where t1.id=t2.style_id and exists({0}) AND NOT EXISTS(SELECT a.dp_clothing_id FROM dbo.u_quotadpcsub AS a,dbo.b_clothing b WHERE a.dp_clothing_id=b.id and b.style_id=t1.id)
	) bb ON aa.clothing_id=bb.clothing_id and aa.code=@code
WHEN NOT MATCHED THEN INSERT(id,code,clothing_id)
VALUES(dbo.func_newid(),@code,bb.clothing_id);", p.GetStyle(1, "t1.id"));
            // Confirmed main rows start with sure 0 and states 0.
            sb.AppendFormat(@"MERGE b_quotadp AS aa
USING
(
	SELECT t1.id,t2.id AS clothing_id FROM b_style t1,b_clothing t2 where t1.id=t2.style_id and exists({0}) AND NOT EXISTS(SELECT a.dp_clothing_id FROM dbo.b_quotadpsub AS a,dbo.b_clothing b WHERE a.dp_clothing_id=b.id and b.style_id=t1.id)
	) bb ON aa.clothing_id=bb.clothing_id
WHEN NOT MATCHED THEN INSERT(clothing_id,sure,cr_date,cr_name,states)
VALUES(bb.clothing_id,0,@cr_date,@cr_name,0);", p.GetStyle(1, "t1.id"));
            db.Execute(sb.ToString(), new { cr_date = cr_date, cr_name = cr_name,code= code });
        }
        public DbArray GetStyleDP(DbBase db, CloudParamEntity p)
        {
            // Reads the selected and accessible style ids from a per-user table in the database
            // named by PowerDb_name, whose table name ends with the user id; for example, user id
            // 12 reads power_sty12.
            string sql_str = "SELECT id FROM " + p.PowerDb_name + ".dbo.power_sty" + p.UserId + " WHERE selection=1 AND access = 1;";
            return db.Query(sql_str);
        }
        public DbArray CheckStyleDP(DbBase db, string clothing_id)
        {
            // Joins each confirmed pair of one main item to the b_clothing row of its main item
            // (b) and of its paired item (c).
            string sql_str = "\r\nSELECT * FROM b_quotadpsub a,b_clothing b,dbo.b_clothing c WHERE a.clothing_id=b.id AND a.dp_clothing_id=c.id\r\nAND b.id=@clothing_id";
            return db.Query(sql_str, new { clothing_id = clothing_id });
        }
        /// <summary>
        /// Adds the items of the selected styles as paired items of one main clothing item, first
        /// to the bill's draft and then to the confirmed list. A style is skipped when any of its
        /// items is a main item in a draft under any code.
        /// </summary>
        public void addStyleDP(DbBase db, CloudParamEntity p, string clothing_id, string code, DateTime cr_date, string cr_name)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(@"MERGE dbo.u_quotadpcsub AS T
USING
(
	SELECT @clothing_id AS clothing_id,t2.id AS dp_clothing_id FROM b_style t1,b_clothing t2 where t1.id=t2.style_id and exists({0}) AND NOT EXISTS(SELECT a.clothing_id FROM dbo.u_quotadpc AS a,dbo.b_clothing b WHERE a.clothing_id=b.id AND b.style_id=t1.id)
	) S ON T.clothing_id=S.clothing_id AND T.dp_clothing_id=S.dp_clothing_id and T.code=@code
WHEN NOT MATCHED 
THEN INSERT(id,code,clothing_id,dp_clothing_id,dp_nums)
VALUES(dbo.func_newid(),@code,@clothing_id,S.dp_clothing_id,0);", p.GetStyle(1, "t1.id"));
            #region
            // Copies only this main item's draft pairs for the bill into the confirmed list. New
            // pairs are inserted with dp_nums 0 and sure 0 rather than the draft quantity, and
            // existing confirmed pairs are left as they are.
            sb.AppendFormat(@"
MERGE dbo.b_quotadpsub AS T
USING
(
	SELECT t1.clothing_id,t1.dp_clothing_id,t1.dp_nums FROM u_quotadpcsub t1,dbo.b_clothing t2 WHERE t1.dp_clothing_id=t2.id AND t1.clothing_id=@clothing_id and t1.code=@code AND NOT EXISTS(SELECT a.clothing_id FROM dbo.u_quotadpc AS a,dbo.b_clothing b WHERE a.clothing_id=b.id AND b.style_id=t2.style_id)
) S ON T.clothing_id=S.clothing_id AND T.dp_clothing_id=S.dp_clothing_id
--WHEN MATCHED THEN
--UPDATE SET T.dp_nums=S.dp_nums,T.sure=0
WHEN NOT MATCHED THEN 
INSERT(id,clothing_id,dp_clothing_id,dp_nums,sure,cr_date,cr_name)
VALUES(dbo.func_newid(),@clothing_id,S.dp_clothing_id,0,0,@cr_date,@cr_name);");
            #endregion
            db.Execute(sb.ToString(), new { clothing_id = clothing_id, code = code, cr_date = cr_date, cr_name = cr_name });
        }
        /// <summary>
        /// With a bill code, removes the selected styles' main items from that bill's draft; without
        /// one, removes the selected styles from the confirmed lists.
        /// </summary>
        public void delStyleZK(DbBase db, CloudParamEntity p, string code)
        {
            StringBuilder sb = new StringBuilder();
            // Both null and an empty string take the confirmed branch. Pairs are removed by their
            // main clothing_id, so only pairs in which a selected style is the main item are
            // deleted.
            if (!string.IsNullOrEmpty(code))
            {
                sb.AppendLine(string.Format("delete a from u_quotadpc a where a.code=@code and a.clothing_id in (SELECT t2.id AS clothing_id FROM b_style t1,b_clothing t2 where t1.id=t2.style_id and exists({0}))", p.GetStyle(1, "t1.id")));
                sb.AppendLine(string.Format("delete a from u_quotadpcsub a where a.code=@code and a.clothing_id in (SELECT t2.id AS clothing_id FROM b_style t1,b_clothing t2 where t1.id=t2.style_id and exists({0}))", p.GetStyle(1, "t1.id")));
            }
            else
            {
                sb.AppendLine(string.Format("delete a from b_quotadp a where a.clothing_id in (SELECT t2.id AS clothing_id FROM b_style t1,b_clothing t2 where t1.id=t2.style_id and exists({0}))", p.GetStyle(1, "t1.id")));
                sb.AppendLine(string.Format("delete a from b_quotadpsub a where a.clothing_id in (SELECT t2.id AS clothing_id FROM b_style t1,b_clothing t2 where t1.id=t2.style_id and exists({0}))", p.GetStyle(1, "t1.id")));
            }
            // The batch of deletes runs between a transaction begun on db here and the commit
            // after it.
            db.BeginTransaction();
            db.Execute(sb.ToString(), new { code = code });
            db.Commit();
        }
        public DbArray getclothing(DbBase db, CloudParamEntity p)
        {
            StringBuilder sb = new StringBuilder();
            // Lists every clothing item that belongs to the selected styles.
            sb.AppendFormat("SELECT t2.id AS clothing_id FROM b_style t1,b_clothing t2 where t1.id=t2.style_id and exists({0})",p.GetStyle(1,"t1.id"));
            return db.Query(sb.ToString());
        }

        /// <summary>
        /// Removes the pairs of one main item whose paired item belongs to a selected style, from
        /// the bill's draft when code is given and from the confirmed list otherwise.
        /// </summary>
        public void delStyleDP(DbBase db, CloudParamEntity p, string clothing_id, string code)
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(code))
            {
                sb.AppendFormat("delete a from u_quotadpcsub a where a.code=@code and  a.clothing_id=@clothing_id and a.dp_clothing_id in (SELECT t2.id AS clothing_id FROM b_style t1,b_clothing t2 where t1.id=t2.style_id and exists({0}))", p.GetStyle(1, "t1.id"));
            }
            else
            {
                sb.AppendFormat("delete a from b_quotadpsub a where a.clothing_id=@clothing_id and a.dp_clothing_id in (SELECT t2.id AS clothing_id FROM b_style t1,b_clothing t2 where t1.id=t2.style_id and exists({0}))", p.GetStyle(1, "t1.id"));
            }
            db.Execute(sb.ToString(), new { clothing_id = clothing_id, code = code });
        }
        public void editsub(DbBase db, string dp_nums, string clothing_id, string dp_clothing_id, string code)
        {
            StringBuilder sb = new StringBuilder();
            // Writes the same quantity to this bill's draft pair and to the confirmed pair with
            // the same main and paired items. A row missing from either table is simply not
            // updated.
            sb.AppendFormat("UPDATE u_quotadpcsub SET dp_nums=@dp_nums where clothing_id=@clothing_id AND dp_clothing_id=@dp_clothing_id and code=@code;");
            sb.AppendFormat("UPDATE b_quotadpsub SET dp_nums=@dp_nums where clothing_id=@clothing_id AND dp_clothing_id=@dp_clothing_id;");
            db.Execute(sb.ToString(), new { dp_nums = dp_nums, clothing_id = clothing_id, dp_clothing_id = dp_clothing_id, code = code });
        }
        public DbArray getStylezkList(DbBase db, CloudParamEntity p, string code)
        {
            SqlBuilderEntity sqlBuilder = new SqlBuilderEntity(db);
            if (!string.IsNullOrEmpty(code))
            {
                // Lists the distinct styles of the bill's main items; grouping makes a style with
                // several items appear once.
                sqlBuilder.Sql.AppendLine(@"SELECT c.styleid,c.s_name as style_name,c.x_price,c.id AS style_id FROM u_quotadpc a
             LEFT JOIN dbo.b_clothing b ON a.clothing_id=b.id
             LEFT JOIN dbo.b_style c ON b.style_id=c.id
             WHERE a.code=@code
             GROUP BY c.styleid,c.s_name,c.x_price,c.id");
            }
            else
            {
                // The #sty temp table read by the confirmed query below must be defined by the SQL
                // added here, ahead of that query in the same batch.
                sqlBuilder.AddPowerStyle(p);
                // Only styles found in #sty and only confirmed rows with sure 1 are listed.
                sqlBuilder.Sql.AppendLine(@"SELECT c.styleid,c.s_name as style_name,c.x_price,c.id AS style_id,a.sure FROM b_quotadp a
             LEFT JOIN dbo.b_clothing b ON a.clothing_id=b.id
             LEFT JOIN dbo.b_style c ON b.style_id=c.id
             WHERE exists(select 1 from #sty t2 where t2.id=c.id) and a.sure=1
             GROUP BY c.styleid,c.s_name,c.x_price,c.id,a.sure ");
            }

            return db.Query(sqlBuilder.Sql.ToString(), new { code = code });
        }
        /// <summary>
        /// Lists the distinct styles paired with one main item, from the bill's draft when code is
        /// given, or else from confirmed pairs with sure 1.
        /// </summary>
        public DbArray getStyledpList(DbBase db, string clothing_id, string code)
        {
            string sqlStr = "";
            if (!string.IsNullOrEmpty(code))
            {
                sqlStr = @" SELECT c.styleid,c.s_name as style_name,c.x_price,c.id AS style_id 
 FROM u_quotadpcsub a
 LEFT JOIN dbo.b_clothing b ON a.dp_clothing_id=b.id
 LEFT JOIN dbo.b_style c ON b.style_id=c.id
 WHERE a.clothing_id=@clothing_id and a.code=@code
 GROUP BY c.styleid,c.s_name,c.x_price,c.id
";
            }
            else
            {
                sqlStr = @" SELECT c.styleid,c.s_name as style_name,c.x_price,c.id AS style_id 
 FROM b_quotadpsub a
 LEFT JOIN dbo.b_clothing b ON a.dp_clothing_id=b.id
 LEFT JOIN dbo.b_style c ON b.style_id=c.id
 WHERE a.clothing_id=@clothing_id and a.sure=1
 GROUP BY c.styleid,c.s_name,c.x_price,c.id
";
            }
            return db.Query(sqlStr, new { clothing_id = clothing_id, code = code });
        }
        /// <summary>
        /// Returns the colour and size grid of one style's main items, one row per clothing item,
        /// ordered by colorid and then by the size showorder. The confirmed branch ignores code.
        /// </summary>
        public DbArray getStylezkcolorsizeList(DbBase db, string style_id, string code)
        {
            string sqlStr = "";
            if (!string.IsNullOrEmpty(code))
            {
                sqlStr = @" SELECT d.colorid,d.colorname,e.sizeid,e.showorder,d.id AS color_id,e.id AS size_id,b.id AS clothing_id FROM u_quotadpc a
 LEFT JOIN dbo.b_clothing b ON a.clothing_id=b.id
 LEFT JOIN dbo.b_color d ON b.color_id=d.id
 LEFT JOIN dbo.b_size e ON b.size_id=e.id
 WHERE b.style_id=@style_id and a.code=@code
 GROUP BY d.colorid,d.colorname,e.sizeid,d.id,e.id,e.showorder,b.id
 ORDER BY d.colorid,e.showorder
";
            }
            else
            {
                sqlStr = @" SELECT d.colorid,d.colorname,e.sizeid,e.showorder,d.id AS color_id,e.id AS size_id,b.id AS clothing_id FROM b_quotadp a
 LEFT JOIN dbo.b_clothing b ON a.clothing_id=b.id
 LEFT JOIN dbo.b_color d ON b.color_id=d.id
 LEFT JOIN dbo.b_size e ON b.size_id=e.id
 WHERE b.style_id=@style_id
 GROUP BY d.colorid,d.colorname,e.sizeid,d.id,e.id,e.showorder,b.id
 ORDER BY d.colorid,e.showorder
";
            }

            return db.Query(sqlStr, new { style_id = style_id, code = code });
        }
        public DbArray getStyledpcolorsizeList(DbBase db, string style_id, string clothing_id, string code)
        {
            string sqlStr = "";
            if (!string.IsNullOrEmpty(code))
            {
                // MAX collapses the grouped rows of one paired item into a single dp_nums.
                sqlStr = @" SELECT d.colorid,d.colorname,e.sizeid,e.showorder,d.id AS color_id,e.id AS size_id,b.id AS clothing_id,MAX(a.dp_nums) as dp_nums  FROM u_quotadpcsub a
 LEFT JOIN dbo.b_clothing b ON a.dp_clothing_id=b.id
 LEFT JOIN dbo.b_color d ON b.color_id=d.id
 LEFT JOIN dbo.b_size e ON b.size_id=e.id
 WHERE a.clothing_id=@clothing_id AND b.style_id=@style_id and a.code=@code
 GROUP BY d.colorid,d.colorname,e.sizeid,d.id,e.id,e.showorder,b.id
 ORDER BY d.colorid,e.showorder
";
            }
            else
            {
                // Confirmed pairs with a quantity of zero or less are left out.
                sqlStr = @" SELECT d.colorid,d.colorname,e.sizeid,e.showorder,d.id AS color_id,e.id AS size_id,b.id AS clothing_id,MAX(a.dp_nums) as dp_nums  FROM b_quotadpsub a
 LEFT JOIN dbo.b_clothing b ON a.dp_clothing_id=b.id
 LEFT JOIN dbo.b_color d ON b.color_id=d.id
 LEFT JOIN dbo.b_size e ON b.size_id=e.id
 WHERE a.clothing_id=@clothing_id AND b.style_id=@style_id  AND a.dp_nums>0
 GROUP BY d.colorid,d.colorname,e.sizeid,d.id,e.id,e.showorder,b.id
 ORDER BY d.colorid,e.showorder
";
            }
            return db.Query(sqlStr, new { style_id = style_id, clothing_id = clothing_id, code = code });
        }
        /// <summary>
        ///  导入搭配
        /// </summary>
        /// <param name="fileName">excel路径</param>
        /// <param name="sheet">excel 工作簿名称</param>
        public void GetExcelData(string fileName, string sheet = "sheet1")
        {
            // HDR=No makes the first sheet row come back as data rather than as column names, and
            // IMEX=1 reads mixed-type columns as text.
            string strConn = "Provider =Microsoft.ACE.OLEDB.12.0;Data Source=" + fileName + ";Extended Properties='Excel 8.0;HDR=No;IMEX=1';";
            using OleDbConnection conn = new OleDbConnection(strConn);
            conn.Open();
            // Doubling each closing bracket keeps a sheet name such as a]b inside the bracketed
            // table name [a]]b$].
            string strExcel = string.Format("select * from [{0}$]", sheet == null ? sheet : sheet.Replace("]", "]]"));
            OleDbDataAdapter mycommand = new OleDbDataAdapter(strExcel, conn);
            DataSet myDataSet = new DataSet();
            mycommand.Fill(myDataSet);
            conn.Close();
            // Only the first filled table is read; each row's cells are written to the console
            // separated by spaces, one line per row.
            DataTable dt = myDataSet.Tables[0];
            foreach (DataRow row in dt.Rows)
            {
                foreach (var item in row.ItemArray)
                {
                    Console.Write(item + " ");
                }
                Console.WriteLine("");
            }
        }

        public DbArray Getindent(DbBase db, string code, int menuid, string tabelname)
        {
            // The table name is formatted into the SQL as passed, so it must name a table with a
            // code column; every row matching the code is returned.
            string sql = string.Format(@"SELECT * FROM {0}  WHERE code=@code;", tabelname);
            return db.Query(sql, new { code = code });
        }

        public DbArray Getindentsub(DbBase db, string code, int menuid, string tabelnamesub)
        {
            string sql = string.Format(@"SELECT * FROM {0}  WHERE code=@code;", tabelnamesub);
            return db.Query(sql, new { code = code });
        }

        public DbObject GetindentBoxid(DbBase db, string code, int menuid, string tabelname)
        {
            // With no rows for the code, the returned boxid is NULL.
            string sql = string.Format(@"SELECT MAX(boxid) as boxid FROM {0} WHERE code=@code;", tabelname);
            return db.QueryItem(sql, new { code = code });
        }

        public DbArray Getquotadpzk(DbBase db)
        {
            // Returns one row per style and sure value among confirmed main rows with sure above
            // 0, so a style whose items carry different sure values appears more than once.
            string sql = @"SELECT c.id AS style_id,a.sure FROM b_quotadp a
 LEFT JOIN dbo.b_clothing b ON a.clothing_id=b.id
 LEFT JOIN dbo.b_style c ON b.style_id=c.id
 WHERE a.sure > 0
 GROUP BY c.id,a.sure;";
            return db.Query(sql);
        }
        public DbArray Getquotadpdp(DbBase db, string code, string tabelname)
        {
            // Sums dp_nums per paired style over confirmed pairs with sure above 0 and a non-zero
            // quantity. A pair is counted only when its main item belongs to a style listed under
            // the code in the table named by tabelname, which therefore needs code and style_id
            // columns. NULL cost and price values come back as 0.
            string sql = string.Format(@"SELECT c.styleid,c.s_name AS style_name,c.id AS style_id,SUM(a.dp_nums) AS nums,isnull(c.j_cost,0) as j_cost,isnull(c.j_price,0) as j_price,isnull(c.x_price,0) as x_price,c.comment,a.sure
            FROM b_quotadpsub a
            LEFT JOIN dbo.b_clothing b ON a.dp_clothing_id=b.id
            LEFT JOIN dbo.b_style c ON b.style_id=c.id
            WHERE ISNULL(a.sure,0)>0 AND a.dp_nums <> 0 AND EXISTS(
            	SELECT * FROM
            	(SELECT a.clothing_id FROM b_quotadp a
            	LEFT JOIN dbo.b_clothing b ON a.clothing_id=b.id
            	LEFT JOIN dbo.b_style c ON b.style_id=c.id
            	WHERE EXISTS(SELECT style_id FROM {0} e WHERE e.code=@code AND e.style_id=c.id))AS clo 
            	WHERE clo.clothing_id=a.clothing_id
            )
            GROUP BY c.styleid,c.s_name,c.x_price,c.id,c.j_cost,c.j_price,c.x_price,c.comment,a.sure;", tabelname);
            return db.Query(sql, new { code = code });
        }
        public DbArray Getquotadpsub(DbBase db, string style_id, string style_idzk)
        {
            // Normalises the style id list by trimming spaces and single quotes from each item, so
            // "'12', '7'" becomes "12,7"; a null list becomes an empty string.
            string style_ids = string.Join(",", (style_idzk ?? "").Split(',').Select(s => s.Trim().Trim('\'').Trim()).ToArray());
            // CHARINDEX wraps both the id and the list in commas so that only whole items match:
            // id 7 is found in ,12,7, while id 2 is not.
            string sql = @"SELECT c.styleid,c.s_name AS style_name,c.id AS style_id,a.dp_nums AS nums,a.dp_clothing_id,a.clothing_id
            FROM b_quotadpsub a
            LEFT JOIN dbo.b_clothing b ON a.dp_clothing_id=b.id
            LEFT JOIN dbo.b_style c ON b.style_id=c.id
            LEFT JOIN dbo.b_clothing e ON a.clothing_id=e.id
            LEFT JOIN dbo.b_style f ON e.style_id=f.id
            WHERE ISNULL(a.sure,0)>0 AND c.id=@style_id AND a.dp_nums <> 0 AND CHARINDEX(',' + CONVERT(nvarchar(max), f.id) + ',', ',' + @style_idzk + ',') > 0
            GROUP BY c.styleid,c.s_name,c.id,a.dp_nums,a.dp_clothing_id,a.clothing_id;";
            return db.Query(sql, new { style_id = style_id, style_idzk = style_ids });
        }

        public DbPageTable pageQuery(DbBase db, DbPageTable pt, CloudParamEntity p)
        {
            StringBuilder sb = new StringBuilder();
            // Starts with 1=1 so every filter can be appended with a leading and.
            sb.AppendLine("SELECT * FROM dbo.u_quotadp a \r\nWHERE 1=1 ");
            if (p.CheckParameter("filter_states"))
            {
                sb.AppendLine("and a.states=@filter_states");
            }
            if (p.CheckParameter("filter_date"))
            {
                // The values 0, 1 and 2 select cr_date, chk_date or sure_date for the range; any
                // other value adds no date condition.
                if (p.Get("filter_date").Value == "0")
                {
                    sb.AppendLine(" and a.cr_date between @filter_begdate and @filter_enddate");
                }
                if (p.Get("filter_date").Value == "1")
                {
                    sb.AppendLine(" and a.chk_date between @filter_begdate and @filter_enddate");
                }
                if (p.Get("filter_date").Value == "2")
                {
                    sb.AppendLine(" and a.sure_date between @filter_begdate and @filter_enddate");
                }
            }
            if (p.CheckStyle("filter_style"))
            {
                // Keeps bills that have at least one draft main item whose style is marked
                // selected and accessible in the user's style table.
                sb.AppendLine(string.Format(@" AND exists(select 1 from u_quotadpc t1,b_clothing t3,{0} t2 
where t1.code = a.id AND t1.clothing_id = t3.id AND t3.style_id = t2.id AND t2.selection=1 AND t2.access=1)", p.PowerStyleTable));
            }
            if (p.CheckParameter("filter_cr_user"))
            {
                // This filter compares against the current user's name from p.UserName, not a
                // value supplied with the filter.
                sb.AppendLine(" and a.cr_name = @filter_cr_name");
            }

            if (p.CheckParameter("filter_search_text"))
            {
                // An empty search text adds no condition; otherwise the text is matched as a
                // substring of code, set_text or comment.
                if (p.Get("filter_search_text").Value != "")
                {
                    sb.AppendLine(" and (a.code like '%'+@filter_search_text+'%' \r\nor a.set_text like '%'+@filter_search_text+'%'\r\nor a.comment like '%'+@filter_search_text+'%')");
                }
            }
            pt.Sql = sb.ToString();
            pt.PrimaryKey = "cr_date desc,code";
            // filter_states is converted with ToInt32 and bound even when that filter is absent.
            return db.PageQuery(pt, new { filter_states = p.Get("filter_states").ToInt32(), filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value, filter_search_text = p.Get("filter_search_text").Value, filter_cr_name = p.UserName });
        }

        public void add(DbBase db, object data)
        {
            db.Insert("u_quotadp", data);
        }
        public void edit(DbBase db, object data, string id)
        {
            db.Update("u_quotadp", data, new { id = id });
        }
        public void del(DbBase db, string id)
        {
            // Removes only the bill header; deldpc and delsub remove the bill's draft main rows
            // and pair rows by code.
            db.Delete("u_quotadp", new { id = id });
        }
        public void deldpc(DbBase db, string code)
        {
            db.Delete("u_quotadpc", new { code = code });
        }
        public void delsub(DbBase db, string code)
        {
            db.Delete("u_quotadpcsub", new { code = code });
        }
        public DbObject getBill(DbBase db, string id)
        {
            // Returns just the id and the chk_sure and sure flags of the bill.
            return db.Single("select id,chk_sure,sure from u_quotadp where id=@id", new { id = id });
        }
    }
}
