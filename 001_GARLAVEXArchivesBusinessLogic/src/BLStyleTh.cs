/*
 * Handles the returnable-style list: PageQuery returns one page of records as JSON together with a
 * total count, and ListAdd passes the whole request Params to DAStyleTh.listStyleSet. Each action
 * opens a base connection in a using block.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using GARLAVEX.Archives.DataAccess;

namespace GARLAVEX.Archives.BusinessLogic
{
    /// <summary>
    /// 档案管理-可退款式-业务
    /// </summary>
    [ApiAttr("档案管理-可退款式-业务")]
    public class BLStyleTh : BaseBusiness
    {
        /// <summary>
        /// 分页查询不可退款式
        /// </summary>
        [ApiAttr("archives.styleth.page.get", "分页查询不可退款式")]
        public CloudDataEntity PageQuery()
        {
            CloudDataEntity cde = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                DAStyleTh da = new DAStyleTh();
                DbPageTable pt = new DbPageTable();
                // Only PageIndex is taken from Params, and PageSize is not set on pt here.
                pt.PageIndex = self.Params.PageIndex;
                pt = da.pageQuery(db, pt, self.Params);
                cde.Data = pt.ToJson();
                cde.RecordCount = pt.RecordCount;
            }
            return cde;
        }

        /// <summary>
        /// 添加款式
        /// </summary>
        [ApiAttr("archives.styleth.list.add", "添加款式")]
        public void ListAdd()
        {
            using (var db = self.GetDbBase())
            {
                DAStyleTh da = new DAStyleTh();
                da.listStyleSet(db, self.Params);
            }
        }


    }

}
