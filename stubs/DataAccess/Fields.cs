// Replaces Cloud.Public.DataAccess.fields: the grid column lists of this module's screens.
using System.Collections.Generic;
using Cloud.Public.Entity;

namespace Cloud.Public.DataAccess.fields
{
    public class DAArchivesGridColumns
    {
        /// <summary>The operating-materials style grid: the columns DAStyleNumber.pageQuery returns.</summary>
        public List<CloudFieldEntity> GetStyleNumber()
        {
            return new List<CloudFieldEntity>
            {
                new CloudFieldEntity(100001, "styleid", "款式编号", 99, "", "", true, false, 0),
                new CloudFieldEntity(100002, "s_name", "款式名称", 88, "", "", true, false, 0),
                new CloudFieldEntity(100003, "brand_name", "品牌名称", 77, "", "", true, false, 0),
                new CloudFieldEntity(100004, "supplier_name", "供应商", 88, "", "", true, false, 0),
                new CloudFieldEntity(100005, "x_price", "现价", 66, "", "", true, false, 0),
                new CloudFieldEntity(100006, "unit", "计量单位", 77, "", "", true, false, 0),
                new CloudFieldEntity(100007, "comment", "备注", 120, "", "", true, false, 0)
            };
        }
    }
}
