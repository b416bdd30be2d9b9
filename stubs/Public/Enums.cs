// Replaces Cloud.Public.BusinessLogic.enums: the lookup-category types and the enum lister.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cloud.Public.BusinessLogic.enums
{
    /// <summary>Lookup-category types (b_look.code).</summary>
    public enum EnumLookType
    {
        扩展属性 = 11
    }

    public class EnumItem
    {
        public int value { get; set; }
        public string name { get; set; }
    }

    public static class EnumHelper
    {
        /// <summary>Each member of the enum as its value and name.</summary>
        public static List<EnumItem> QueryEnumItemList<T>() where T : Enum
        {
            return Enum.GetValues(typeof(T)).Cast<T>().Select(v => new EnumItem { value = Convert.ToInt32(v), name = v.ToString() }).ToList();
        }
    }
}
