/*
 * Lists styles flagged st_no_back with an optional text search, and sets or clears that flag for
 * the styles of a request.
 */
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace GARLAVEX.Archives.DataAccess
{
    public class DAStyleTh
    {
        /// <summary>
        /// 查询款号
        /// </summary>
        /// <param name="db"></param>
        /// <param name="page"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbPageTable pageQuery(DbBase db, DbPageTable page,CloudParamEntity p)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.AppendLine(@"select * from b_style a
where a.st_no_back = 1");
            if (p.CheckParameter("filter_searchtext"))
            {
                // Matches the text anywhere in the style code, name or helpid. The parameter is
                // always bound but only used when filter_searchtext is present.
                strSql.AppendLine(@" and (a.styleid like '%'+@filter_searchtext+'%'
or a.s_name like '%'+@filter_searchtext+'%'
or a.helpid like '%'+@filter_searchtext+'%')");
            }

            page.PrimaryKey = "styleid";
            page.Sql = strSql.ToString();

            return db.PageQuery(page, new { filter_searchtext = p.Get("filter_searchtext").Value });
        }

        /// <summary>
        /// 设置返修款
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        public void listStyleSet(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerStyle(p);
            // Any filter_remove parameter clears the flag for the styles in #sty; without it, the
            // flag is set for them.
            if (p.CheckParameter("filter_remove"))
            {
                sb.AppendLine(@"update a set a.st_no_back=0 from b_style a,#sty b
where a.id = b.id;");
            }
            else
            {
                sb.AppendLine(@"update a set a.st_no_back=1 from b_style a,#sty b
where a.id = b.id;");
            }
            sb.Execute();
        }
    }
}
