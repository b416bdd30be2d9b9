// Replaces Cloud.Public.BusinessLogic.tools: the SMS parameter types (nothing is sent from this module).
using System.Collections.Generic;

namespace Cloud.Public.BusinessLogic.tools
{
    public class VipSendMSMHelp
    {
        /// <summary>The SMS parameter types by d_type, with the labels the parameter list shows.</summary>
        public List<object> GetSmsParamType()
        {
            string[] names = { "充值使用", "充值", "反充值", "短信", "订金充值", "订金反充值", "订金使用" };
            List<object> types = new List<object>();
            for (int i = 0; i < names.Length; i++) types.Add(new { d_type = i, d_type_name = names[i] });
            return types;
        }
    }
}
