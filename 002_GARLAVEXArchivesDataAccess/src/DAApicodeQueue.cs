/*
 * Holds the SQL for the plat_api_queue table, running each insert, update, delete or duplicate
 * check on the database object the caller passes in.
 */
using System;
using Cloud.Public;
using Cloud.Public.Entity;

namespace GARLAVEX.Archives.DataAccess
{
    public class DAApicodeQueue
    {
        public void Add(DbFactory db, Object data)
        {
            db.Insert("plat_api_queue", data);
        }

        public Boolean checkCode(DbFactory db, Object where)
        {
            // True when a row other than @id already has @code, so the where object must carry
            // both id and code; an id matching no row checks against every row.
            return db.ExistsSql("select top 1 1 from plat_api_queue where id<>@id and code = @code;", where);
        }

        public void Edit(DbMaster db, Object data, Object where)
        {
            db.Update("plat_api_queue", data, where);
        }

        public void Del(DbMaster db, Object where)
        {
            db.Delete("plat_api_queue", where);
        }

    }
}
