/*
 * Reads and maintains SMS platform settings stored as header rows in u_smsparam and parameter rows
 * in u_smsparamsub, linked by the parameter row's code holding the header id. Reads return rows
 * ordered by creation time, and writes pass data and where objects straight to DbBase.
 */
namespace GARLAVEX.Archives.DataAccess
{
    using Cloud.Public;
    using Cloud.Public.Entity;
    using System.Data.SqlClient;
    using System.Text;

    public class DASmsPlatForm
    {
        /// <summary>
        /// 获取短信平台配置信息
        /// </summary>
        public DbArray GetSmsParamInfo(DbBase db)
        {
            StringBuilder pSql = new StringBuilder();
            // The CASE turns d_type into a text label. A null d_type falls into the first branch
            // through ISNULL(d_type,0), and any value outside 0 to 6 gets the final ELSE label.
            pSql.AppendLine(@"
SELECT a.id,CASE WHEN ISNULL(d_type ,0) = 0 THEN '充值使用' 
				 WHEN ISNULL(d_type ,1) = 1 THEN '充值'
				 WHEN ISNULL(d_type ,2) = 2 THEN '反充值'
                 WHEN ISNULL(d_type ,3) = 3 THEN '短信'
				 WHEN ISNULL(d_type ,4) = 4 THEN '订金充值'
                 WHEN ISNULL(d_type ,5) = 5 THEN '订金反充值'
                 WHEN ISNULL(d_type ,6) = 6 THEN '订金使用'
	   ELSE '未知类型' END AS d_type_name,
       a.accesskeyid,a.accesskeysecret,a.signname,a.templatecode,a.cr_date,
       a.cr_name,a.up_date,a.up_name
FROM u_smsparam AS a
ORDER BY cr_date");

            // The query takes no parameters, so an empty object is passed.
            return db.Query(pSql.ToString(), new { });
        }

        /// <summary>
        /// 根据短信配置ID获取短信参数列表
        /// </summary>
        public DbArray GetSmsParamSubInfo(DbBase db, string id)
        {
            StringBuilder pSql = new StringBuilder();
            pSql.AppendLine(@"
SELECT a.id,a.param_name,a.comment,a.cr_date,a.cr_name,a.up_date,a.up_name
FROM u_smsparamsub AS a
WHERE a.code = @id
ORDER BY cr_date");

            // Returns only the parameter rows whose code equals the given header id.
            return db.Query(pSql.ToString(), new
            {
                id = id
            });
        }

        /// <summary>
        /// 新增短信平台配置信息表
        /// </summary>
        public void AddSmsParamInfo(DbBase db, object data)
        {
            db.Insert("u_smsparam", data);
        }

        /// <summary>
        /// 编辑短信平台配置信息表
        /// </summary>
        public void EditSmsParamInfo(DbBase db, object data,object where)
        {
            db.Update("u_smsparam", data,where);
        }

        /// <summary>
        /// 新增短信平台配置参数表
        /// </summary>
        public void AddSmsParamSubInfo(DbBase db, object data)
        {
            db.Insert("u_smsparamsub", data);
        }

        /// <summary>
        /// 编辑短信平台配置参数表
        /// </summary>
        public void EditSmsParamSubInfo(DbBase db, object data,object where)
        {
            db.Update("u_smsparamsub", data, where);
        }
        
        /// <summary>
        /// 删除短信平台配置信息表
        /// </summary>
        public void DeleteSmsParamInfo(DbBase db, string id)
        {
            // Removes the header row first and then every parameter row whose code is that id,
            // through two separate Delete calls.
            db.Delete("u_smsparam", new
            {
                id = id
            });

            db.Delete("u_smsparamsub", new
            {
                code = id
            });
        }

        /// <summary>
        /// 删除短信平台配置参数表
        /// </summary>
        public void DeleteSmsParamSubInfo(DbBase db, string id)
        {
            // Deletes a single parameter row by its own id and leaves its header and the sibling
            // rows in place.
            db.Delete("u_smsparamsub", new
            {
                id = id
            });
        }
    }
}
