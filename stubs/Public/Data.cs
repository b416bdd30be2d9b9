// Replaces Cloud.Public's data containers, JSON helper, response envelope, business error and API attribute.
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cloud.Public
{
    /// <summary>Names an API (code, name) on a BL method, or describes a class (name).</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class ApiAttr : Attribute
    {
        public string Code { get; }
        public string Name { get; }
        public ApiAttr(string name) { Name = name; }
        public ApiAttr(string code, string name) { Code = code; Name = name; }
    }

    /// <summary>A business error whose message goes to the user.</summary>
    public class ResultException : Exception
    {
        public ResultException(string message) : base(message) { }
    }

    /// <summary>The response of an API call.</summary>
    public class CloudDataEntity
    {
        public bool Success { get; set; } = true;
        public string Data { get; set; }
        public int RecordCount { get; set; }
        public string MessageInfo { get; set; }
        public int Tag { get; set; }
    }

    /// <summary>One row or JSON object; keys ignore case.</summary>
    public class DbObject : Dictionary<string, object>
    {
        public DbObject() : base(StringComparer.OrdinalIgnoreCase) { }

        public object GetValue(string key)
        {
            return TryGetValue(key, out object v) && !(v is DBNull) ? v : null;
        }

        public string GetString(string key)
        {
            object v = GetValue(key);
            if (v == null) return null;
            if (v is DateTime d) return d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            if (v is bool b) return b ? "1" : "0";
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        public int GetInt32(string key)
        {
            object v = GetValue(key);
            if (v == null || (v is string s && s.Trim() == "")) return 0;
            if (v is bool b) return b ? 1 : 0;
            return Convert.ToInt32(Convert.ToDecimal(v, CultureInfo.InvariantCulture));
        }

        public decimal GetDecimal(string key)
        {
            object v = GetValue(key);
            if (v == null || (v is string s && s.Trim() == "")) return 0;
            return Convert.ToDecimal(v, CultureInfo.InvariantCulture);
        }

        public bool GetBoolean(string key)
        {
            object v = GetValue(key);
            if (v == null) return false;
            if (v is bool b) return b;
            string s = Convert.ToString(v, CultureInfo.InvariantCulture).Trim();
            return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public DateTime GetDateTime(string key)
        {
            object v = GetValue(key);
            if (v == null) return DateTime.MinValue;
            return v is DateTime d ? d : Convert.ToDateTime(v, CultureInfo.InvariantCulture);
        }

        public bool IsEmpty() { return Count == 0; }

        public bool IsNullOrEmpty(string key)
        {
            object v = GetValue(key);
            return v == null || (v is string s && s == "");
        }

        public void Set(string key, object value) { this[key] = value; }
    }

    /// <summary>A list of rows or JSON objects.</summary>
    public class DbArray : List<DbObject>
    {
        public bool IsEmpty() { return Count == 0; }
    }

    /// <summary>JSON in and out, as Newtonsoft.Json does it.</summary>
    public static class JsonHelper
    {
        public static string ModelToJson<T>(this T model)
        {
            return JsonConvert.SerializeObject(model);
        }

        public static string ModelTofastJSON<T>(this T model)
        {
            return JsonConvert.SerializeObject(model);
        }

        public static string AsJson(this object model)
        {
            return JsonConvert.SerializeObject(model);
        }

        public static T JsonToModel<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>The object, or null for empty or non-object text.</summary>
        public static DbObject JsonToDbObject(this string json)
        {
            return Parse(json) is JObject o ? ToDbObject(o) : null;
        }

        /// <summary>The array, or null for empty or non-array text.</summary>
        public static DbArray JsonToDbArray(this string json)
        {
            if (!(Parse(json) is JArray a)) return null;
            DbArray arr = new DbArray();
            foreach (JToken t in a)
            {
                if (t is JObject o) arr.Add(ToDbObject(o));
            }
            return arr;
        }

        private static JToken Parse(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return null;
            try
            {
                using (JsonTextReader reader = new JsonTextReader(new System.IO.StringReader(json)))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.FloatParseHandling = FloatParseHandling.Decimal;
                    return JToken.ReadFrom(reader);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static DbObject ToDbObject(JObject o)
        {
            DbObject obj = new DbObject();
            foreach (JProperty p in o.Properties())
            {
                obj[p.Name] = p.Value is JValue v ? v.Value : p.Value.ToString(Formatting.None);
            }
            return obj;
        }
    }
}
