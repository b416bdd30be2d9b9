// Replaces System.Data.SqlClient, SQL Server's client: there is no SQL Server here; bulk copies go to PostgreSQL through Npgsql.
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Npgsql;

namespace System.Data.SqlClient
{
    /// <summary>A named parameter of a procedure call.</summary>
    public class SqlParameter
    {
    }

    public enum SqlBulkCopyOptions
    {
        Default,
        UseInternalTransaction
    }

    public class SqlBulkCopyColumnMappingCollection : List<KeyValuePair<string, string>>
    {
        public void Add(string source, string destination) { Add(new KeyValuePair<string, string>(source, destination)); }
    }

    /// <summary>Writes a DataTable's rows into a table, by PostgreSQL's COPY in one transaction.</summary>
    public class SqlBulkCopy : IDisposable
    {
        private readonly string connectionString;

        public SqlBulkCopy(string connectionString, SqlBulkCopyOptions options = SqlBulkCopyOptions.Default) { this.connectionString = connectionString; }

        public string DestinationTableName { get; set; }
        public int BulkCopyTimeout { get; set; }
        public int BatchSize { get; set; }
        public SqlBulkCopyColumnMappingCollection ColumnMappings { get; } = new SqlBulkCopyColumnMappingCollection();

        public void WriteToServer(DataTable table)
        {
            List<string> sources = ColumnMappings.Count > 0 ? ColumnMappings.Select(m => m.Key).ToList() : table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
            List<string> targets = ColumnMappings.Count > 0 ? ColumnMappings.Select(m => m.Value).ToList() : sources;
            // db.dbo.table is table in schema db here.
            string name = DestinationTableName.Replace("[", "").Replace("]", "").Replace(".dbo.", ".").ToLowerInvariant();
            using (NpgsqlConnection connection = new NpgsqlConnection(connectionString))
            {
                connection.Open();
                using (NpgsqlTransaction transaction = connection.BeginTransaction())
                {
                    using (TextWriter writer = connection.BeginTextImport("COPY " + name + " (" + string.Join(",", targets.Select(c => "\"" + c.ToLowerInvariant() + "\"")) + ") FROM STDIN"))
                    {
                        foreach (DataRow row in table.Rows)
                        {
                            writer.Write(string.Join("\t", sources.Select(c => Text(row[c]))) + "\n");
                        }
                    }
                    transaction.Commit();
                }
            }
        }

        /// <summary>A value in COPY's text format: \N for null, with backslash, tab and line breaks escaped.</summary>
        private static string Text(object value)
        {
            if (value == null || value is DBNull) return "\\N";
            string s = value is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        public void Dispose() { }
    }
}
