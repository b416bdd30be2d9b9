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

        /// <summary>A new 19-digit numeric id, as the framework's own ids are.</summary>
        public static string NumericId() { return (8042000000000000000L + Random.Shared.NextInt64(1000000000000000000L)).ToString(); }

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

        /// <summary>Runs body with the keys of values (a JSON object) set in system parameter row code, then puts the row back.</summary>
        public static void WithParams(int code, string values, Action body)
        {
            string old = Query("select params_value from s_sysparams where code = @code", new { code })[0].GetString("params_value");
            try
            {
                SetParams(code, values);
                body();
            }
            finally
            {
                Sql("update s_sysparams set params_value = @old where code = @code", new { old, code });
            }
        }

        /// <summary>Sets the keys of values (a JSON object) in system parameter row code, keeping its other keys.</summary>
        public static void SetParams(int code, string values)
        {
            Sql("update s_sysparams set params_value = (params_value::jsonb || @values::jsonb)::text where code = @code", new { code, values });
        }

        /// <summary>Runs body, then puts the rows of the tables back as they were.</summary>
        public static void Keeping(Action body, params string[] tables)
        {
            string copy = "tempdb.keep_" + Unique() + "_";
            foreach (string t in tables) Sql("create table " + copy + t + " as select * from " + t);
            try
            {
                body();
            }
            finally
            {
                foreach (string t in tables) Sql("delete from " + t + "; insert into " + t + " select * from " + copy + t + "; drop table " + copy + t);
            }
        }
    }
}
