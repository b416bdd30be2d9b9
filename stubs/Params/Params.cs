// Replaces Cloud.Params.BusinessLogic's ArchivesDepotParamRegister (the registered depot parameters and their defaults) and Cloud.Public.Entity's BusinessParamEntity.
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;

namespace Cloud.Params.BusinessLogic
{
    public class ArchivesDepotParamRegister
    {
        /// <summary>The depot parameters registered in s_depot_params_register, with their defaults.</summary>
        public List<BusinessParamEntity> GetParams(DbFactory db)
        {
            List<BusinessParamEntity> list = new List<BusinessParamEntity>();
            foreach (DbObject row in db.Query("select fieldname, defaultvalue from s_depot_params_register order by fieldname"))
            {
                list.Add(new BusinessParamEntity { FieldName = row.GetString("fieldname"), DefaultValue = row.GetValue("defaultvalue") });
            }
            return list;
        }
    }
}

namespace Cloud.Public.Entity
{
    /// <summary>A registered parameter: its field name and default value.</summary>
    public class BusinessParamEntity
    {
        public string FieldName { get; set; }
        public object DefaultValue { get; set; }
    }
}
