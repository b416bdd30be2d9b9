// Replaces Cloud.Public.DataAccess.fields: the grid column lists of this module's screens (captions the code does not
// name are the field names).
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

    public class DAFieldsSellParams
    {
        /// <summary>The settlement-party parameter grid: the merchant and the fields BLSellParams.Save writes.</summary>
        public List<CloudFieldEntity> GetSetFormFields()
        {
            return Columns(100101, new[] { "merchantid", "s_name", "jx_sell_sums", "jx_quota_sums", "p_xysums", "p_djsums", "p_pzsums",
                "p_pfsums", "p_pfdate", "p_fhsums", "p_sphksums", "p_fhdate", "p_htbegdate", "p_htenddate", "p_zb_set", "p_wt_th",
                "p_lk_kc", "p_dh_backrate", "p_bh_backrate", "p_ph_backrate", "p_dx_backrate", "p_md_backrate", "p_th_day", "djkj_scale", "comment" });
        }

        /// <summary>The per-brand discount grid: the columns DASellParams.queryBrandDis returns.</summary>
        public List<CloudFieldEntity> GetSetFormDiscountFields()
        {
            return Columns(100201, new[] { "brand_code", "brand_name", "p_dh_dis", "p_bh_dis", "p_ph_dis", "p_dx_dis", "p_md_dis", "p_th_day",
                "p_dh_backrate", "p_bh_backrate", "p_ph_backrate", "p_dx_backrate", "p_md_backrate" });
        }

        private static readonly Dictionary<string, string> captions = new Dictionary<string, string>
        {
            { "merchantid", "结算方编号" }, { "s_name", "结算方名称" }, { "brand_code", "品牌编号" }, { "brand_name", "品牌名称" }, { "comment", "备注" }
        };

        private static List<CloudFieldEntity> Columns(int firstId, string[] fields)
        {
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();
            for (int i = 0; i < fields.Length; i++)
            {
                list.Add(new CloudFieldEntity(firstId + i, fields[i], captions.TryGetValue(fields[i], out string c) ? c : fields[i], 88, "", "", true, false, 0));
            }
            return list;
        }
    }
}
