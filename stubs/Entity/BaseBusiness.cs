// Replaces Cloud.Public.Entity's business base class, request parameters and page table.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Cloud.Public;

namespace Cloud.Public.Entity
{
    /// <summary>The kinds of signed-in user.</summary>
    public enum EnumUserType
    {
        管理员,
        加盟商,
        Depot
    }

    /// <summary>One request parameter; a missing one reads as "".</summary>
    public class CloudParamItem
    {
        public string Value { get; }

        public CloudParamItem(string value) { Value = value ?? ""; }

        public int ToInt32()
        {
            return decimal.TryParse(Value, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal d) ? (int)d : 0;
        }

        public int AsInt32 => ToInt32();
        public string AsString => Value;
        public bool AsBoolean => Value == "1" || Value.Equals("true", StringComparison.OrdinalIgnoreCase);

        public DateTime ToDateTime()
        {
            return DateTime.TryParse(Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d) ? d : DateTime.MinValue;
        }
    }

    /// <summary>The request: its parameters, its body (Data) and the signed-in user.</summary>
    public class CloudParamEntity
    {
        public Dictionary<string, string> Parameters { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string Data { get; set; }
        public string UserId { get; set; }
        public string User_Id { get; set; }
        public string UserName { get; set; }
        public string Merchant_Id { get; set; }
        public string Depot_Id { get; set; }
        public string Parent_Id { get; set; }
        public EnumUserType UserType { get; set; }

        /// <summary>The request being served on this flow, for the helpers that are handed only a user id.</summary>
        public static CloudParamEntity Current
        {
            get { return current.Value; }
            set { current.Value = value; }
        }
        private static readonly AsyncLocal<CloudParamEntity> current = new AsyncLocal<CloudParamEntity>();

        /// <summary>The system parameters (s_sysparams), read when first asked for.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public Cloud.Public.BusinessLogic.param.ParamsEntity SystemParams => systemParams ?? (systemParams = SystemParamsHelper.GetParams());
        private Cloud.Public.BusinessLogic.param.ParamsEntity systemParams;

        public bool CheckParameter(string name) { return Parameters.ContainsKey(name); }

        /// <summary>The requested page (parameter pageindex) and its size (pagesize, 20 when not given).</summary>
        public int PageIndex => Get("pageindex").ToInt32();
        public int PageSize => CheckParameter("pagesize") ? Get("pagesize").ToInt32() : 20;

        /// <summary>The menu (form) the request comes from: parameter menuid.</summary>
        public int MenuId => Get("menuid").ToInt32();

        public CloudParamItem Get(string name)
        {
            Parameters.TryGetValue(name, out string value);
            return new CloudParamItem(value);
        }

        public CloudParamItem this[string name] => Get(name);

        /// <summary>Sets (or replaces) a parameter.</summary>
        public void Set(string name, object value)
        {
            Parameters[name] = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The user's styles as an exists(…) subquery on field: those the user may see, and with mode 1
        /// only those the request's filter_style selects.
        /// </summary>
        public string GetStyle(int mode, string field)
        {
            return "select 1 from " + PowerRows("b_style", "style", "filter_style") + " t where t.id = " + field
                + " and t.access = 1" + (mode == 1 ? " and t.selection = 1" : "");
        }

        /// <summary>Whether the request carries a selection of that name.</summary>
        public bool CheckStyle(string name) { return CheckParameter(name); }

        /// <summary>The user's styles as a table (id, selection, access), for "FROM {PowerStyleTable} t".</summary>
        [Newtonsoft.Json.JsonIgnore]
        public string PowerStyleTable => PowerRows("b_style", "style", "filter_style");

        /// <summary>The schema of the per-user permission tables.</summary>
        public string PowerDb_name => "power";

        /// <summary>The user's depots as an exists(…) subquery on field: mode 1 narrows them to the request's filter_depot.</summary>
        public string GetDepot(int mode, string field)
        {
            return "select 1 from " + PowerRows("b_depot", "depot", "filter_depot") + " t where t.id = " + field
                + " and t.access = 1" + (mode == 1 ? " and t.selection = 1" : "");
        }

        /// <summary>
        /// The rows of a table as (id, selection, access): access when the user is an admin or holds a
        /// right on the row (plat_user_data); selection when the parameter (a JSON array of ids) names the
        /// row, or when the request has no such parameter. The ids are quoted into the text.
        /// </summary>
        public string PowerRows(string table, string kind, string filter)
        {
            string selection = "1";
            if (CheckParameter(filter))
            {
                string[] ids = Newtonsoft.Json.JsonConvert.DeserializeObject<string[]>(Get(filter).Value) ?? new string[0];
                selection = ids.Length == 0 ? "0" : "case when s.id in (" + string.Join(",", ids.Select(Quote)) + ") then 1 else 0 end";
            }
            string access = UserType == EnumUserType.管理员 ? "1"
                : "case when exists(select 1 from plat_user_data d where d.user_id = " + Quote(UserId) + " and d.data_type = '" + kind + "' and d.data_id = s.id) then 1 else 0 end";
            return "(select s.id, " + selection + " as selection, " + access + " as access from " + table + " s)";
        }

        private static string Quote(string value) { return "'" + (value ?? "").Replace("'", "''") + "'"; }
    }

    /// <summary>The base of every BL class: the request, the user, ids, dates, connections and checks.</summary>
    public class BaseBusiness
    {
        private static long lastId;
        private DbObject dbObject;
        private CloudParamEntity request;

        protected BaseBusiness self => this;

        /// <summary>The request; setting it makes it the request being served (CloudParamEntity.Current).</summary>
        public CloudParamEntity Params
        {
            get { return request; }
            set { request = CloudParamEntity.Current = value; }
        }

        public CloudParamItem Get(string name) { return Params.Get(name); }

        /// <summary>The request body as an object; empty when there is none.</summary>
        public DbObject GetDbObject => dbObject ?? (dbObject = Params.Data.JsonToDbObject() ?? new DbObject());

        /// <summary>The request body as an array; empty when it is not one.</summary>
        public DbArray GetDbArray => Params.Data.JsonToDbArray() ?? new DbArray();

        public string UserName => Params.UserName;
        public string UserId => Params.UserId;
        public string Merchant_Id => Params.Merchant_Id;
        public Cloud.Public.BusinessLogic.param.ParamsEntity SystemParams => Params.SystemParams;

        /// <summary>The signed-in user's parameters (s_userparams), keyed by P-code.</summary>
        public Cloud.Public.BusinessLogic.param.ParamsEntity UserParams
        {
            get
            {
                using (DbBase db = new DbBase())
                {
                    return Cloud.Public.BusinessLogic.param.ParamsEntity.Load(db, "select params_value from s_userparams where user_id = @user_id", new { user_id = UserId });
                }
            }
        }

        /// <summary>The form's paging: the requested page.</summary>
        public DbPageTable FP => new DbPageTable { PageIndex = Params.PageIndex };
        public DateTime GetDate => DateTime.Now;

        /// <summary>A new 19-digit id on each read: 10^18 plus milliseconds since 2020 shifted left, kept rising.</summary>
        public string NewId
        {
            get
            {
                long candidate = 1000000000000000000L + ((long)(DateTime.UtcNow - new DateTime(2020, 1, 1)).TotalMilliseconds << 22);
                long last, next;
                do
                {
                    last = Interlocked.Read(ref lastId);
                    next = Math.Max(candidate, last + 1);
                } while (Interlocked.CompareExchange(ref lastId, next, last) != last);
                return next.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>A new number on each read, as NewId.</summary>
        public long OrderId => long.Parse(NewId);

        public DbBase GetDbBase() { return new DbBase(); }
        public DbMaster GetDbMaster() { return new DbMaster(); }
        public DbStock GetDbStock() { return new DbStock(); }
        public DbTemp GetDbTemp() { return new DbTemp(); }

        /// <summary>The name of the tenant's base database.</summary>
        public string DbNameBase() { return CloudHelper.BaseDB(); }

        public void CheckStringParams(string name, string value, bool required = true, int code = 301)
        {
            if (required && string.IsNullOrEmpty(value))
            {
                throw new ResultException(name + "不能为空！");
            }
        }

        public void VarIsEmpty(string name, string value)
        {
            CheckStringParams(name, value);
        }

        /// <summary>An int always holds a value (0 is a legal state), so there is nothing empty to refuse.</summary>
        public void CheckIntParams(string name, int value, bool required = true, int code = 301)
        {
        }

        /// <summary>A date that is not given reads as DateTime.MinValue, which counts as empty.</summary>
        public void CheckDateTimeParams(string name, DateTime value, bool required = true, int code = 301)
        {
            CheckStringParams(name, value == DateTime.MinValue ? null : "1", required, code);
        }

        public void CheckObjectParams(string name, object value, bool required = true, int code = 301)
        {
            CheckStringParams(name, value?.ToString(), required, code);
        }

        /// <summary>Stops the request with a message to the user.</summary>
        public void ShowRaiseMessage(string message)
        {
            throw new ResultException(message);
        }
    }

    /// <summary>
    /// A page of a query: PageIndex counts from 1 (0 reads as 1), ordered by PrimaryKey. With byPowerStyle the
    /// query may read #sty, the styles the page's user (given to the constructor) holds rights on.
    /// </summary>
    public class DbPageTable
    {
        public DbPageTable() { }

        public DbPageTable(string userId) { UserId = userId; }

        public string UserId { get; }
        public bool byPowerStyle { get; set; }

        /// <summary>With IsInnerQuery the page's rows (as maintable) are joined by InnerSql, adding InnerFields.</summary>
        public bool IsInnerQuery { get; set; }
        public string InnerSql { get; set; }
        public string InnerFields { get; set; }
        public string MainTempTable { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; } = 20;
        public int RecordCount { get; set; }
        public string Sql { get; set; }
        public string PrimaryKey { get; set; }
        public DbArray Data { get; set; } = new DbArray();

        public string ToJson() { return JsonHelper.ModelToJson(Data); }
    }
}
