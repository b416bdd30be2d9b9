/*
 * Runs one business-logic API from the command line and prints its result as JSON. The API table
 * is built once, when the class is first used, from the assembly of BLColor. Call finds the method
 * by code, builds the request from the JSON arguments and the User settings, and invokes the
 * method on a new instance of its class. Main turns the outcome into output and an exit code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using GARLAVEX.Archives.BusinessLogic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GARLAVEX.Archives.Host
{
    /// <summary>
    /// The host's part: finds the BL method whose ApiAttr code is asked for, hands it the request and the
    /// signed-in user from appsettings.json, calls it and returns its result.
    /// </summary>
    public static class ApiHost
    {
        /// <summary>
        /// Indexes the public instance methods declared directly on concrete BaseBusiness
        /// subclasses by their ApiAttr code; two methods with the same code make ToDictionary
        /// throw, so the first call then fails.
        /// </summary>
        private static readonly Dictionary<string, MethodInfo> apis = typeof(BLColor).Assembly.GetTypes()
            .Where(t => t.IsClass && !t.IsAbstract && typeof(BaseBusiness).IsAssignableFrom(t))
            .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            .Where(m => m.GetCustomAttribute<ApiAttr>()?.Code != null)
            .ToDictionary(m => m.GetCustomAttribute<ApiAttr>().Code);

        /// <summary>Calls one API: each key of paramsJson is a parameter, bodyJson (object or array) the body.</summary>
        public static CloudDataEntity Call(string code, string paramsJson = null, string bodyJson = null)
        {
            if (!apis.TryGetValue(code, out MethodInfo method))
            {
                throw new ResultException("未知的接口：" + code);
            }
            // Enum.Parse throws if User:UserType is missing or is not a name of EnumUserType; Main
            // reports that with exit code 2.
            CloudParamEntity p = new CloudParamEntity
            {
                Data = bodyJson,
                UserId = ConfigHelper.GetValue("User:UserId"),
                User_Id = ConfigHelper.GetValue("User:User_Id"),
                Merchant_Id = ConfigHelper.GetValue("User:Merchant_Id"),
                Depot_Id = ConfigHelper.GetValue("User:Depot_Id"),
                Parent_Id = ConfigHelper.GetValue("User:Parent_Id"),
                UserName = ConfigHelper.GetValue("User:UserName"),
                UserType = Enum.Parse<EnumUserType>(ConfigHelper.GetValue("User:UserType"))
            };
            if (!string.IsNullOrWhiteSpace(paramsJson))
            {
                foreach (JProperty prop in JObject.Parse(paramsJson).Properties())
                {
                    // Strings are stored unquoted and other tokens as compact JSON, so
                    // {"a":"x","b":[1,2]} gives a = x and b = [1,2].
                    p.Parameters[prop.Name] = prop.Value.Type == JTokenType.String ? (string)prop.Value : prop.Value.ToString(Formatting.None);
                }
            }
            BaseBusiness business = (BaseBusiness)Activator.CreateInstance(method.DeclaringType);
            business.Params = p;
            try
            {
                // Invoke passes no arguments, so only parameterless methods can be called; a null
                // result becomes an empty CloudDataEntity.
                return method.Invoke(business, null) as CloudDataEntity ?? new CloudDataEntity();
            }
            catch (TargetInvocationException e)
            {
                // Unwraps the method's own exception and keeps its stack trace, so a
                // ResultException reaches Main's handler; the throw below is never reached.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        public static int Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            // Exit codes: 0 for a result, 1 for a refusal printed as a failed result on standard
            // output, and 2 for usage or any other error, with the message on standard error.
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: host <api-code> ['<params json>'] ['<body json>']");
                return 2;
            }
            try
            {
                CloudDataEntity result = Call(args[0], args.Length > 1 ? args[1] : null, args.Length > 2 ? args[2] : null);
                Console.WriteLine(JsonConvert.SerializeObject(result));
                return 0;
            }
            catch (ResultException e)
            {
                Console.WriteLine(JsonConvert.SerializeObject(new CloudDataEntity { Success = false, MessageInfo = e.Message }));
                return 1;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 2;
            }
        }
    }
}
