// Replaces Cloud.Public's SQL Server database layer (DbFactory, DbBase, ...) with one over PostgreSQL through Npgsql.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Cloud.Public.Entity;
using Npgsql;
using NpgsqlTypes;

namespace Cloud.Public
{
    /// <summary>
    /// One connection. Each T-SQL text is rewritten for PostgreSQL (TSqlRewriter) and its @names are bound,
    /// ignoring case, from the objects passed. Insert leaves out null values, so columns keep their defaults.
    /// Disposing without Commit rolls back.
    /// </summary>
    public class DbFactory : IDisposable
    {
        private readonly NpgsqlConnection connection;
        private NpgsqlTransaction transaction;
        private readonly Dictionary<string, string[]> keyLists = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

        public DbFactory(string settingName)
        {
            connection = new NpgsqlConnection(ConfigHelper.GetValue(settingName));
            connection.Open();
        }

        public void BeginTransaction() { transaction = connection.BeginTransaction(); }

        public void Commit()
        {
            transaction.Commit();
            transaction = null;
        }

        public void Dispose()
        {
            transaction?.Rollback();
            connection.Dispose();
        }

        /// <summary>Runs a batch and returns the rows it changed; a batch with IF or DECLARE runs step by step.</summary>
        public int Execute(string sql, params object[] param)
        {
            if (!TSqlRewriter.IsScript(sql))
            {
                using (NpgsqlCommand cmd = Command(sql, param))
                {
                    Read(cmd);
                    return Changed(cmd);
                }
            }
            Dictionary<string, object> variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            DbArray rows = null;
            return Run(TSqlRewriter.Split(sql), param.Append(variables).ToArray(), variables, ref rows);
        }

        /// <summary>Runs the steps of a batch; rows gets the rows of the first statement that returns rows.</summary>
        private int Run(List<TSqlRewriter.Step> steps, object[] param, Dictionary<string, object> variables, ref DbArray rows)
        {
            int count = 0;
            foreach (TSqlRewriter.Step step in steps)
            {
                if (step.Condition != null)
                {
                    if (Convert.ToInt32(Query("select case when " + step.Condition + " then 1 else 0 end as ok", param)[0]["ok"]) == 1)
                    {
                        count += Run(step.Body, param, variables, ref rows);
                    }
                }
                else if (step.Variable != null)
                {
                    DbObject row = Query(step.Sql, param).FirstOrDefault();
                    variables[step.Variable] = row?.Values.First();
                }
                else
                {
                    using (NpgsqlCommand cmd = Command(step.Sql, param))
                    {
                        DbArray read = Read(cmd);
                        rows = rows ?? read;
                        count += Changed(cmd);
                    }
                }
            }
            return count;
        }

        public bool ExistsSql(string sql, object param = null)
        {
            using (NpgsqlCommand cmd = Command(sql, param))
            using (NpgsqlDataReader reader = cmd.ExecuteReader())
            {
                do
                {
                    if (reader.FieldCount > 0) return reader.Read();
                } while (reader.NextResult());
                return false;
            }
        }

        /// <summary>The rows of the first statement that returns rows; empty when none does.</summary>
        public DbArray Query(string sql, object param = null)
        {
            if (TSqlRewriter.IsScript(sql))
            {
                Dictionary<string, object> variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                DbArray result = null;
                Run(TSqlRewriter.Split(sql), new[] { param, variables }, variables, ref result);
                return result ?? new DbArray();
            }
            using (NpgsqlCommand cmd = Command(sql, param))
            {
                return Read(cmd) ?? new DbArray();
            }
        }

        /// <summary>The rows the INSERT, UPDATE, DELETE and MERGE statements of a run command changed.</summary>
        private static int Changed(NpgsqlCommand cmd)
        {
            return (int)cmd.Statements.Where(x => x.StatementType == Npgsql.StatementType.Insert || x.StatementType == Npgsql.StatementType.Update
                || x.StatementType == Npgsql.StatementType.Delete || x.StatementType == Npgsql.StatementType.Merge).Sum(x => (long)x.Rows);
        }

        /// <summary>
        /// Runs the command and returns the rows of the first statement that returns rows, or null when none
        /// does. A message a procedure raises goes to the user, as SQL Server's RAISERROR does.
        /// </summary>
        private static DbArray Read(NpgsqlCommand cmd)
        {
            try
            {
                return ReadRows(cmd);
            }
            catch (PostgresException e) when (e.SqlState == "P0001")
            {
                throw new ResultException(e.MessageText);
            }
        }

        private static DbArray ReadRows(NpgsqlCommand cmd)
        {
            DbArray result = null;
            using (NpgsqlDataReader reader = cmd.ExecuteReader())
            {
                do
                {
                    if (reader.FieldCount == 0) continue;
                    DbArray rows = new DbArray();
                    while (reader.Read())
                    {
                        DbObject row = new DbObject();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        }
                        rows.Add(row);
                    }
                    result = result ?? rows;
                } while (reader.NextResult());
            }
            return result;
        }

        public DataTable QueryTable(string sql, object param)
        {
            DataTable table = new DataTable();
            using (NpgsqlCommand cmd = Command(sql, param))
            using (NpgsqlDataReader reader = cmd.ExecuteReader())
            {
                table.Load(reader);
            }
            return table;
        }

        /// <summary>The first row, or an empty object.</summary>
        public DbObject QueryItem(string sql, object param)
        {
            return Query(sql, param).FirstOrDefault() ?? new DbObject();
        }

        public int Insert(string table, object data)
        {
            List<KeyValuePair<string, object>> values = Values(data).Where(v => v.Value != null).ToList();
            string sql = "insert into " + table + " (" + string.Join(",", values.Select(v => v.Key))
                + ") values (" + string.Join(",", values.Select((v, i) => "@p" + i)) + ")";
            return Raw(sql, values.Select(v => v.Value));
        }

        public int Update(string table, object data, object where)
        {
            List<KeyValuePair<string, object>> set = Values(data), keys = Values(where);
            string sql = "update " + table + " set " + string.Join(",", set.Select((v, i) => v.Key + "=@p" + i))
                + " where " + string.Join(" and ", keys.Select((v, i) => v.Key + "=@p" + (set.Count + i)));
            return Raw(sql, set.Concat(keys).Select(v => v.Value));
        }

        public int Delete(string table, object where)
        {
            List<KeyValuePair<string, object>> keys = Values(where);
            string sql = "delete from " + table + " where " + string.Join(" and ", keys.Select((v, i) => v.Key + "=@p" + i));
            return Raw(sql, keys.Select(v => v.Value));
        }

        /// <summary>
        /// A table-valued parameter with one column, value, for the next command: "FROM @name a" there reads
        /// its rows (as unnest of a text array).
        /// </summary>
        public void AddParameterKeyList(string name, DataTable table)
        {
            keyLists[name.TrimStart('@')] = table.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[0], CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>Runs a stored procedure (a function here) that takes no parameters, as the code's one call passes none.</summary>
        public void ExecuteProc(string name, List<System.Data.SqlClient.SqlParameter> parameters)
        {
            Execute("exec " + name);
        }

        /// <summary>The first row, or null.</summary>
        public DbObject Single(string sql, object param)
        {
            return Query(sql, param).FirstOrDefault();
        }

        /// <summary>
        /// Writes page pt.PageIndex of pt.Sql, numbered by pt.PrimaryKey in column sys_row_number, into a new
        /// table in schema tempdb (pt.MainTempTable), which outlives the request; pt.RecordCount is the total.
        /// </summary>
        public DbPageTable PageExecTempTable(DbPageTable pt, object param)
        {
            PowerStyle(pt);
            pt.RecordCount = Convert.ToInt32(Query("select count(1) as n from (" + pt.Sql + ") t", param)[0]["n"]);
            pt.MainTempTable = "tempdb.page_" + Guid.NewGuid().ToString("N");
            int index = Math.Max(pt.PageIndex, 1);
            Execute("select * into " + pt.MainTempTable + " from (select t.*, row_number() over (order by " + pt.PrimaryKey + ") as sys_row_number from ("
                + pt.Sql + ") t) p where sys_row_number > " + (index - 1) * pt.PageSize + " and sys_row_number <= " + index * pt.PageSize, param);
            return pt;
        }

        /// <summary>For a page by the user's styles: #sty, the styles the page's user holds rights on that the request selects.</summary>
        private void PowerStyle(DbPageTable pt)
        {
            if (pt.byPowerStyle)
            {
                Execute("drop table if exists #sty;\nselect s.id into #sty from b_style s where exists(" + UserPowerData.GetStyle(pt.UserId, 1, "s.id") + ");");
            }
        }

        /// <summary>Fills pt.RecordCount and pt.Data with page pt.PageIndex of pt.Sql, ordered by pt.PrimaryKey.</summary>
        public DbPageTable PageQuery(DbPageTable pt, object param = null)
        {
            PowerStyle(pt);
            pt.RecordCount = Convert.ToInt32(Query("select count(1) as n from (" + pt.Sql + ") t", param)[0]["n"]);
            int index = Math.Max(pt.PageIndex, 1);
            string order = string.IsNullOrWhiteSpace(pt.PrimaryKey) ? "" : " order by " + pt.PrimaryKey;
            string page = "select * from (" + pt.Sql + ") t" + order + " limit " + pt.PageSize + " offset " + (index - 1) * pt.PageSize;
            if (pt.IsInnerQuery)
            {
                string outer = string.IsNullOrWhiteSpace(pt.PrimaryKey) ? "" : " order by " + string.Join(",", pt.PrimaryKey.Split(',').Select(k => "maintable." + k.Trim()));
                page = "select maintable.*," + pt.InnerFields + " from (" + page + ") maintable " + pt.InnerSql + outer;
            }
            pt.Data = Query(page, param);
            return pt;
        }

        /// <summary>The number of rows of a table.</summary>
        public int GetRowsCount(string table)
        {
            return Convert.ToInt32(Query("select count(1) as n from " + table)[0]["n"]);
        }

        private int Raw(string sql, IEnumerable<object> values)
        {
            using (NpgsqlCommand cmd = new NpgsqlCommand(sql, connection, transaction))
            {
                int i = 0;
                foreach (object v in values) cmd.Parameters.Add(Parameter("p" + i++, v));
                return cmd.ExecuteNonQuery();
            }
        }

        private NpgsqlCommand Command(string sql, params object[] sources)
        {
            foreach (string name in keyLists.Keys)
            {
                sql = System.Text.RegularExpressions.Regex.Replace(sql, "@" + name + @"\s+(\w+)", "unnest(@" + name + ") $1(value)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            }
            string text = TSqlRewriter.Rewrite(sql);
            Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (object source in Flatten(sources))
            {
                foreach (KeyValuePair<string, object> v in Values(source)) values[v.Key] = v.Value;
            }
            NpgsqlCommand cmd = new NpgsqlCommand(text, connection, transaction);
            foreach (string name in TSqlRewriter.ParameterNames(text))
            {
                if (keyLists.TryGetValue(name, out string[] list))
                {
                    cmd.Parameters.Add(new NpgsqlParameter(name, NpgsqlDbType.Array | NpgsqlDbType.Text) { Value = list });
                    keyLists.Remove(name);
                    continue;
                }
                if (!values.TryGetValue(name, out object value))
                {
                    cmd.Dispose();
                    throw new InvalidOperationException("Must declare the scalar variable \"@" + name + "\".");
                }
                cmd.Parameters.Add(Parameter(name, value));
            }
            return cmd;
        }

        private static IEnumerable<object> Flatten(object[] sources)
        {
            if (sources == null) yield break;
            foreach (object s in sources)
            {
                if (s is object[] inner)
                {
                    foreach (object o in Flatten(inner)) yield return o;
                }
                else if (s != null)
                {
                    yield return s;
                }
            }
        }

        /// <summary>The named values of an anonymous object, a dictionary (DbObject) or any object's properties.</summary>
        private static List<KeyValuePair<string, object>> Values(object source)
        {
            List<KeyValuePair<string, object>> list = new List<KeyValuePair<string, object>>();
            if (source is IDictionary dict)
            {
                foreach (DictionaryEntry e in dict) list.Add(new KeyValuePair<string, object>(e.Key.ToString(), e.Value));
            }
            else if (source != null)
            {
                foreach (PropertyInfo p in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (p.GetIndexParameters().Length == 0) list.Add(new KeyValuePair<string, object>(p.Name, p.GetValue(source)));
                }
            }
            return list;
        }

        /// <summary>
        /// Strings and nulls go untyped, so the server types them from context; "" goes as text, which a column
        /// takes as T-SQL does (0 for a number); bools as int 0/1.
        /// </summary>
        private static NpgsqlParameter Parameter(string name, object value)
        {
            if (value is string s && s == "")
            {
                return new NpgsqlParameter(name, NpgsqlDbType.Text) { Value = s };
            }
            if (value == null || value is DBNull || value is string)
            {
                return new NpgsqlParameter(name, NpgsqlDbType.Unknown) { Value = value ?? DBNull.Value };
            }
            return new NpgsqlParameter(name, value is bool b ? (b ? 1 : 0) : value);
        }
    }

    /// <summary>The tenant's business database (schema dbo).</summary>
    public class DbBase : DbFactory
    {
        public DbBase() : base("DbBase") { }
    }

    /// <summary>The temp database (schema tempdb), whose tables outlive the request.</summary>
    public class DbTemp : DbFactory
    {
        public DbTemp() : base("DbTemp") { }
    }

    /// <summary>The stock database (schema stock).</summary>
    public class DbStock : DbFactory
    {
        public DbStock() : base("DbStock") { }
    }

    /// <summary>The platform's master database (schema master).</summary>
    public class DbMaster : DbFactory
    {
        public DbMaster() : base("DbMaster") { }
    }
}
