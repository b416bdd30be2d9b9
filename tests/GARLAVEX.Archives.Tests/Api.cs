using System;
using Cloud.Public;
using GARLAVEX.Archives.Host;
using Xunit;

namespace GARLAVEX.Archives.Tests
{
    /// <summary>Calls APIs through the host's dispatch, against the database that services.sh loads.</summary>
    internal static class Api
    {
        /// <summary>A suffix that keeps one test's rows apart from every other run's.</summary>
        public static string Unique() { return Guid.NewGuid().ToString("N").Substring(0, 10); }

        public static CloudDataEntity Call(string code, string param = null, string body = null)
        {
            return ApiHost.Call(code, param, body);
        }

        public static DbArray Rows(string code, string param = null, string body = null)
        {
            return Call(code, param, body).Data.JsonToDbArray();
        }

        public static void Refused(string message, string code, string param = null, string body = null)
        {
            ResultException e = Assert.Throws<ResultException>(() => Call(code, param, body));
            Assert.Equal(message, e.Message);
        }

        /// <summary>Reads rows from the base database.</summary>
        public static DbArray Query(string sql, object param = null)
        {
            using (DbBase db = new DbBase())
            {
                return db.Query(sql, param);
            }
        }

        /// <summary>Runs SQL on the base database, for rows that another job would have written.</summary>
        public static void Sql(string sql, object param = null)
        {
            using (DbBase db = new DbBase())
            {
                db.Execute(sql, param);
            }
        }
    }
}
