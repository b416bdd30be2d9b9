/*
 * Serves the operating-materials list: column definitions for the query screen, a paged list, and
 * add and delete actions. Each database-backed action opens a base connection in a using block and
 * hands the full request Params to a new DAStyleNumber, and this class validates none of those
 * parameters itself. GetQueryColumns opens no connection, since
 * DAArchivesGridColumns.GetStyleNumber is called without one.
 */
using Cloud.Public;
using Cloud.Public.DataAccess.fields;
using Cloud.Public.Entity;
using GARLAVEX.Archives.DataAccess;
using System.Collections.Generic;

namespace GARLAVEX.Archives.BusinessLogic
{
    /// <summary>
    /// 档案管理-营运物料-业务处理
    /// </summary>
    [ApiAttr("档案管理-营运物料-业务处理")]
    public class BLStyleNumber : BaseBusiness
    {
        /// <summary>
        /// 获取查询界面字段列表
        /// </summary>
        [ApiAttr("archives.style.number.fields.get", "获取查询界面字段列表")]
        public CloudDataEntity GetQueryColumns()
        {
            DAArchivesGridColumns da = new DAArchivesGridColumns();
            CloudDataEntity cde = new CloudDataEntity();
            cde.Data = JsonHelper.ModelToJson<List<CloudFieldEntity>>(da.GetStyleNumber());
            return cde;
        }

        /// <summary>
        /// 分页查询营运物料
        /// </summary>
        [ApiAttr("archives.style.number.page.get", "分页查询营运物料")]
        public CloudDataEntity PageQuery()
        {
            CloudDataEntity cde = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                DAStyleNumber da = new DAStyleNumber();
                DbPageTable pt = new DbPageTable();
                // Both PageIndex and PageSize come straight from Params, so the client chooses the
                // page size.
                pt.PageIndex = self.Params.PageIndex;
                pt.PageSize = self.Params.PageSize;
                pt = da.pageQuery(db, pt, self.Params);
                cde.Data = pt.ToJson();
                cde.RecordCount = pt.RecordCount;
            }
            return cde;
        }

        /// <summary>
        /// 设置营运物料
        /// </summary>
        [ApiAttr("archvie.style.number.list.add", "设置营运物料")]
        public void Add()
        {
            using (var db = self.GetDbBase())
            {
                DAStyleNumber da = new DAStyleNumber();
                // The API names for Add and Del use the spelling "archvie" as they stand, so
                // clients must call them exactly that way.
                da.addStyle(db, self.Params);
            }
        }
        
        /// <summary>
        /// 删除营运物料
        /// </summary>
        [ApiAttr("archvie.style.number.list.del", "删除营运物料")]
        public void Del()
        {
            using (var db = self.GetDbBase())
            {
                DAStyleNumber da = new DAStyleNumber();
                // Del sends the same whole Params to delStyle that Add sends to addStyle.
                da.delStyle(db, self.Params);
            }
        }
    }

}
