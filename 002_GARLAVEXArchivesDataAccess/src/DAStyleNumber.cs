/*
 * Maintains the st_wl flag on styles: pageQuery lists the styles that have it set, and addStyle
 * and delStyle set it to 1 or 0 for the styles of a request.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace GARLAVEX.Archives.DataAccess
{
    public class DAStyleNumber
    {
        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pt"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbPageTable pageQuery(DbBase db, DbPageTable pt, CloudParamEntity p)
        {
            // Left joins keep styles with no brand or supplier in the list, with null names.
            pt.Sql = @"select a.*,b.name AS brand_name,c.s_name AS supplier_name
FROM b_style a
left join dbo.view_brand b on a.brand_id= b.id 
left join b_supplier c on a.supplier_id = c.id
where a.st_wl = 1";
            pt.PrimaryKey = "styleid";

            return db.PageQuery(pt);
        }
        /// <summary>
        /// 启用
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        public void addStyle(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // Only styles listed in #sty, the table the update reads after AddPowerStyle(p), are
            // changed. The statements run together when Execute is called.
            sb.AddPowerStyle(p);
            sb.AppendLine(@"update a
set a.st_wl= 1
from b_style a,#sty b
where a.id = b.id");
            sb.Execute();
        }
        /// <summary>
        /// 取消启用
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        public void delStyle(DbBase db,CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerStyle(p);
            // Mirror of addStyle, clearing the flag for the same set of styles.
            sb.AppendLine(@"update a
set a.st_wl= 0
from b_style a,#sty b
where a.id = b.id");
            sb.Execute();
        }
    }
}
