/*
 * Keeps one settings row per code and fieldname pair in s_tabledit, and a single MERGE inserts the
 * row when the pair is absent or updates it otherwise.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace GARLAVEX.Archives.DataAccess
{
    public class DATableEdit
    {
        public void add(DbBase db, object p)
        {
            // An update leaves cr_name and cr_date untouched, which keeps the creation details.
            // The id for a new row comes from dbo.func_id().
            string sql = @"MERGE INTO s_tabledit AS a
USING
(
	SELECT @code AS code,@fieldname AS fieldname,@cr_name AS cr_name,
		@cr_date AS cr_date,@update_name AS update_name,@update_date AS update_date,
        @byvisible as byvisible,@bynotnull as bynotnull
		) AS b ON a.code = b.code AND a.fieldname = b.fieldname
WHEN NOT MATCHED THEN INSERT(id,code,fieldname,byedit,cr_name,cr_date,update_name,update_date,byvisible,bynotnull)
VALUES(dbo.func_id(),b.code,b.fieldname,@byedit,b.cr_name,b.cr_date,b.update_name,b.update_date,b.byvisible,b.bynotnull)
WHEN MATCHED THEN 
UPDATE 
SET a.byedit = @byedit,
    a.byvisible = b.byvisible,
    a.bynotnull = b.bynotnull,
	a.update_name = b.update_name,
	a.update_date = b.update_date;";
            db.Execute(sql, p);
        }
    }
}
