// Replaces Cloud.Public's ConfigHelper (appsettings.json beside the program), CloudHelper (the base database's name) and RedisHelper (over StackExchange.Redis).
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Cloud.Public
{
    public static class ConfigHelper
    {
        private static readonly Lazy<JObject> settings = new Lazy<JObject>(() =>
            JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))));

        /// <summary>The setting's text ("User:UserName" reaches into a section), or null.</summary>
        public static string GetValue(string key)
        {
            return settings.Value.SelectToken(key.Replace(':', '.'))?.ToString();
        }
    }
}

namespace Cloud.Public
{
    public static class CloudHelper
    {
        /// <summary>The name of the tenant's base database, from the DbBase connection string.</summary>
        public static string BaseDB()
        {
            return new Npgsql.NpgsqlConnectionStringBuilder(ConfigHelper.GetValue("DbBase")).Database;
        }

        public static string BaseDB_Name => BaseDB();
    }

    /// <summary>A string cache with expiry in seconds, on the Redis server named by the "Redis" setting.</summary>
    public class RedisHelper : IDisposable
    {
        private static readonly Lazy<StackExchange.Redis.ConnectionMultiplexer> connection = new Lazy<StackExchange.Redis.ConnectionMultiplexer>(
            () => StackExchange.Redis.ConnectionMultiplexer.Connect(ConfigHelper.GetValue("Redis")));

        private static StackExchange.Redis.IDatabase Db => connection.Value.GetDatabase();

        public bool ExistsKey(string key) { return Db.KeyExists(key); }

        public void Remove(string key) { Db.KeyDelete(key); }

        public string GetString(string key) { return Db.StringGet(key); }

        public void Set<T>(string key, T value, int seconds)
        {
            Db.StringSet(key, value as string ?? JsonHelper.ModelToJson(value), TimeSpan.FromSeconds(seconds));
        }

        public void Dispose() { }
    }
}
