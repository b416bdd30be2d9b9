// Replaces Cloud.Public.Entity's sfDataTableHelper, StyleAttributeFiled, sfStringHelper, SqlBuilderEntity, UserPowerData, TableCheckEmpty, EnumStates and CloudFieldEntity.
using System;
using System.Linq;
using System.Text;
using Cloud.Public;

namespace Cloud.Public.Entity
{
    public static class sfDataTableHelper
    {
        /// <summary>A one-column (value) table, for a table-valued parameter.</summary>
        public static System.Data.DataTable CreateTypeKeylistTable()
        {
            System.Data.DataTable table = new System.Data.DataTable();
            table.Columns.Add("value", typeof(string));
            return table;
        }

        public static void AddTypeKeylistRow(System.Data.DataTable table, string value)
        {
            table.Rows.Add(value);
        }
    }

    /// <summary>The b_style column (filed) and lookup code of a style attribute, by its name (view_style_type).</summary>
    public class StyleAttributeFiled
    {
        public DbObject QueryStyleAttribute(string name)
        {
            using (DbBase db = new DbBase())
            {
                return db.QueryItem("select field_name as filed, look_code as code, name from view_style_type where name = @name", new { name });
            }
        }
    }

    public static class sfStringHelper
    {
        /// <summary>The values of one field of every row, joined by the separator.</summary>
        public static string GetArrayJoinStr(DbArray array, string field, string separator)
        {
            return string.Join(separator, array.Select(row => row.GetString(field)));
        }
    }

    /// <summary>
    /// Builds a SQL text on one connection. In the text, @@temptable stands for a new table in schema tempdb
    /// (it outlives the request; TableName names it), @@dblabel for the label database, ##power@sty and ##power@dpt for the user's styles and
    /// depots as rows (id, selection, access). AddPowerStyle fills the session's #sty with the styles the user
    /// may see, narrowed to the request's selection; AddPowerDepot and AddPowerMerchant do so for #dpt and #jms,
    /// each by putting the fill into the text.
    /// </summary>
    public class SqlBuilderEntity
    {
        private readonly DbFactory db;
        private readonly CloudParamEntity p;

        public StringBuilder Sql { get; } = new StringBuilder();
        public string TableName { get; private set; }

        public SqlBuilderEntity(DbFactory db, CloudParamEntity p = null)
        {
            this.db = db;
            this.p = p;
        }

        public void Append(string text) { Sql.Append(text); }

        public void AppendLine(string text) { Sql.AppendLine(text); }

        public void AppendFormat(string format, params object[] args) { Sql.AppendFormat(format, args); }

        public void AddPowerStyle(CloudParamEntity p) { AddPower(p, "#sty", "b_style", "style", "filter_style"); }

        /// <summary>#dpt: the depots the user may see, narrowed to the request's filter_depot.</summary>
        public void AddPowerDepot(CloudParamEntity p) { AddPower(p, "#dpt", "b_depot", "depot", "filter_depot"); }

        /// <summary>#jms: the settlement parties the user may see, narrowed to the request's filter_merchant.</summary>
        public void AddPowerMerchant(CloudParamEntity p) { AddPower(p, "#jms", "b_merchant", "merchant", "filter_merchant"); }

        /// <summary>Appends " and exists(…)": field must be one of the user's styles the request selects.</summary>
        public void SetPowerStyle(CloudParamEntity p, string field)
        {
            Sql.AppendLine(" and exists(" + p.GetStyle(1, field) + ")");
        }

        /// <summary>Puts the fill of temp into the text, so that the text stands on its own wherever it runs.</summary>
        private void AddPower(CloudParamEntity p, string temp, string table, string kind, string filter)
        {
            Sql.AppendLine("drop table if exists " + temp + ";\nselect t.id into " + temp + " from " + p.PowerRows(table, kind, filter) + " t where t.access = 1 and t.selection = 1;");
        }

        public string ToSql()
        {
            string sql = Sql.ToString();
            if (sql.Contains("@@temptable"))
            {
                TableName = TableName ?? "tempdb.tmp_" + Guid.NewGuid().ToString("N");
                sql = sql.Replace("@@temptable", TableName);
            }
            sql = sql.Replace("@@dblabel", CloudHelper.BaseDB() + "_Label");
            return p == null ? sql : sql.Replace("##power@sty", p.PowerRows("b_style", "style", "filter_style"))
                .Replace("##power@dpt", p.PowerRows("b_depot", "depot", "filter_depot"));
        }

        public int Execute(object param = null) { return db.Execute(ToSql(), param); }

        public DbArray Query(object param = null) { return db.Query(ToSql(), param); }

        public System.Data.DataTable QueryTable(object param = null) { return db.QueryTable(ToSql(), param); }
    }

    public static class UserPowerData
    {
        /// <summary>
        /// The styles a user holds rights on (plat_user_data), as an exists(…) subquery on field; for the user of the
        /// request being served, as CloudParamEntity.GetStyle (mode 1 narrows to its selection); every style for the
        /// signed-in user of the settings when that user is an admin.
        /// </summary>
        public static string GetStyle(string userId, int mode, string field)
        {
            if (CloudParamEntity.Current?.UserId == userId)
            {
                return CloudParamEntity.Current.GetStyle(mode, field);
            }
            if (userId == ConfigHelper.GetValue("User:UserId") && ConfigHelper.GetValue("User:UserType") == EnumUserType.管理员.ToString())
            {
                return "select 1";
            }
            return "select 1 from plat_user_data d where d.user_id = '" + (userId ?? "").Replace("'", "''") + "' and d.data_type = 'style' and d.data_id = " + field;
        }
    }

    /// <summary>Refuses a request that leaves empty a field that s_tabledit marks not null for the table code.</summary>
    public class TableCheckEmpty
    {
        public void CheckEmpty(DbFactory db, int code, DbObject data)
        {
            foreach (DbObject rule in db.Query("select fieldname from s_tabledit where code = @code and bynotnull = 1 order by fieldname", new { code }))
            {
                if (data.IsNullOrEmpty(rule.GetString("fieldname")))
                {
                    throw new ResultException(rule.GetString("fieldname") + "不能为空！");
                }
            }
        }
    }

    /// <summary>Record states: 1 is enabled.</summary>
    public enum EnumStates
    {
        启用 = 1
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
