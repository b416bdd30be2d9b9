/*
 * Adds, edits and deletes b_styleattrset rows, with edit and del matching the row by id. checkData
 * keeps code and name unique among the other rows and throws ResultException on the first clash it
 * finds.
 */
using Cloud.Public;
using Cloud.Public.Entity;
namespace GARLAVEX.Archives.DataAccess
{
    public class DAStyleattrSet
    {
        public void add(DbBase db, object data)
        {
            db.Insert("b_styleattrset", data);
        }

        public void edit(DbBase db, object data, string id)
        {
            db.Update("b_styleattrset", data, new
            {
                id = id
            });
        }

        //checkData
        public void checkData(DbFactory db, string code, string name, string id)
        {
            // Code is checked before name, so a row that clashes on both reports only the code
            // error. An id that matches no row, as for a new record, compares against every row.
            string sql = "select 1 from b_styleattrset where id<>@id and code = @code";
            if (db.ExistsSql(sql, new
            {
                id = id,
                code = code,

            }))
            {
                throw new ResultException("【编号】不能重复！");
            }

            sql = "select 1 from b_styleattrset where id<>@id and name = @name";
            if (db.ExistsSql(sql, new
            {
                id = id,
                name = name
            }))
            {
                throw new ResultException("【名称】不能重复！");
            }
        }

        public void del(DbBase db, string id)
        {
            db.Delete("b_styleattrset", new
            {
                id = id
            });
        }
    }
}
