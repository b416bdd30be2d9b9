// Replaces Cloud.Public.Entity's string helper and SQL builder.
using System.Linq;
using System.Text;
using Cloud.Public;

namespace Cloud.Public.Entity
{
    public static class sfStringHelper
    {
        /// <summary>The values of one field of every row, joined by the separator.</summary>
        public static string GetArrayJoinStr(DbArray array, string field, string separator)
        {
            return string.Join(separator, array.Select(row => row.GetString(field)));
        }
    }

    /// <summary>Builds a SQL text on one connection.</summary>
    public class SqlBuilderEntity
    {
        private readonly DbFactory db;

        public StringBuilder Sql { get; } = new StringBuilder();

        public SqlBuilderEntity(DbFactory db) { this.db = db; }

        public void AppendLine(string text) { Sql.AppendLine(text); }

        public string ToSql() { return Sql.ToString(); }
    }
}

namespace Cloud.Public.Entity
{
    /// <summary>One grid column: id, field, caption, width, group, format, visible, editable, alignment.</summary>
    public class CloudFieldEntity
    {
        public int id { get; }
        public string field { get; }
        public string caption { get; }
        public int width { get; }
        public string group { get; }
        public string format { get; }
        public bool visible { get; }
        public bool edit { get; }
        public int align { get; }

        public CloudFieldEntity(int id, string field, string caption, int width, string group, string format, bool visible, bool edit, int align)
        {
            this.id = id;
            this.field = field;
            this.caption = caption;
            this.width = width;
            this.group = group;
            this.format = format;
            this.visible = visible;
            this.edit = edit;
            this.align = align;
        }
    }
}
