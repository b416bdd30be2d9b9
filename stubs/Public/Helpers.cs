// Replaces Cloud.Public's configuration helper: settings read from appsettings.json beside the program.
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
