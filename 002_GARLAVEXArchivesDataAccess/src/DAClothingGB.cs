/*
 * Reads and maintains SKU codes in b_clothing_th, which has one row per SKU and code. The two
 * listing queries first pass the caller's parameters to AddPowerStyle on the same
 * SqlBuilderEntity, then filter styles through the temp table #sty, so #sty must exist in that
 * batch. getgb and updatemax read and write the same s_sysparams value, and getmax finds the
 * highest serial under an 8-character prefix.
 */
using System;
using Cloud.Public;
using Cloud.Public.Entity;

namespace GARLAVEX.Archives.DataAccess
{
    public class DAClothingGB
    {
        public void Add(DbBase db, Object data)
        {
            db.Insert("b_clothing_th", data);
        }

        public DbArray getList(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerStyle(p);
            // One row per SKU and code. A SKU with no code still appears, with th_code NULL, and
            // one with several codes appears once per code.
            sb.Sql.AppendLine(@"SELECT b.id AS clothing_id,b.clothingid,c.styleid,c.s_name AS style_name,e.colorid,e.colorname,f.sizeid,f.sizename,a.th_code
FROM b_clothing b
LEFT JOIN dbo.b_clothing_th a ON b.id=a.clothing_id
LEFT JOIN dbo.b_style c ON b.style_id=c.id
LEFT JOIN dbo.b_color e ON b.color_id=e.id
LEFT JOIN dbo.b_size f ON b.size_id=f.id
WHERE exists(select 1 from #sty t2 where t2.id=c.id)
ORDER BY c.styleid,e.colorid,f.sizeid;");
            return db.Query(sb.Sql.ToString(), new { });
        }

        /// <summary>
        /// UNION rather than UNION ALL drops duplicate rows, so a selected SKU's existing code,
        /// returned by both halves, appears once.
        /// </summary>
        public DbArray getthList(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerStyle(p);
            // The selected styles' SKUs with their codes (null where none), and every existing code,
            // which regenerating from a serial would overwrite.
            sb.Sql.AppendLine(@"SELECT b.id AS clothing_id,a.th_code
FROM b_clothing b
LEFT JOIN dbo.b_clothing_th a ON b.id=a.clothing_id
WHERE exists(select 1 from #sty t2 where t2.id=b.style_id)
UNION
SELECT clothing_id,th_code FROM dbo.b_clothing_th;");
            return db.Query(sb.Sql.ToString(), new { });
        }

        public DbObject getgb(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.Sql.AppendLine("SELECT params_value FROM dbo.s_sysparams WHERE code=1001 ");
            return db.QueryItem(sb.Sql.ToString(), new { });
        }

        public DbObject getmax(DbBase db, CloudParamEntity p, int qym)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // qym is matched against the first 8 characters and the serial is characters 9 to 12,
            // compared as text. For qym 12345678 and codes 123456780007 and 123456780012 the
            // result is '0012'; with no match th_code is NULL.
            sb.Sql.AppendLine(string.Format("select MAX(SUBSTRING(th_code,9,4)) AS th_code FROM dbo.b_clothing_th where LEFT(th_code,8)='{0}'", qym));
            return db.QueryItem(sb.Sql.ToString(), new { });
        }

        public DbArray updatemax(DbBase db, CloudParamEntity p, string params_value)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.Sql.AppendLine("UPDATE s_sysparams SET params_value=@params_value WHERE code=1001");
            return db.Query(sb.Sql.ToString(), new { params_value = params_value });
        }

        public DbArray deleteth(DbBase db,string deleteth)
        {
            // Removes this code from every SKU that holds it, not from a single SKU's row.
            string sql = "DELETE b_clothing_th WHERE th_code=@th_code;";
            return db.Query(sql, new { th_code = deleteth });
        }

    }
}
