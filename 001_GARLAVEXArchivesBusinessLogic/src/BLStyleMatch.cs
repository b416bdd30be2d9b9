/*
 * Exposes style-matching actions as API endpoints. Each method opens a base database connection in
 * a using block and passes request values to a new DAStyleMatch. It then either returns nothing or
 * wraps the result in a CloudDataEntity. The main style id arrives as the "id" parameter and is
 * validated before adding, querying or deleting matching styles, while Add and PageQuery pass the
 * whole parameter set through without checks. No state is shared between calls.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using GARLAVEX.Archives.DataAccess;

namespace GARLAVEX.Archives.BusinessLogic
{
    /// <summary>
    /// 款色搭配业务处理
    /// </summary>
    [ApiAttr("款色搭配业务处理")]
    public class BLStyleMatch : BaseBusiness
    {
        /// <summary>
        /// 保存加入的款式
        /// </summary>
        [ApiAttr("archives.stylematch.list.add", "款色搭配添加选择的款式")]
        public void Add()
        {
            // The using block disposes the connection when da.add returns or throws, and this
            // method opens no transaction of its own.
            using (var db = self.GetDbBase())
            {
                DAStyleMatch da = new DAStyleMatch();
                da.add(db, self.Params);
            }
        }
        
        /// <summary>
        /// 分页查询款色
        /// </summary>
        /// <returns></returns>
        [ApiAttr("archives.stylematch.page.get", "分页查询款色")]
        public CloudDataEntity PageQuery()
        {
            CloudDataEntity cde = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                DAStyleMatch da = new DAStyleMatch();
                DbPageTable pt = new DbPageTable();
                // Only the page index is read here, from the "pageindex" key via ToInt32, and
                // PageSize is not set on pt.
                pt.PageIndex = self.Get("pageindex").ToInt32();
                // pageQuery returns the filled page table, which replaces pt; its rows become JSON
                // in Data and RecordCount carries the total for client paging.
                pt = da.pageQuery(db, pt, self.Params);
                cde.Data = pt.ToJson();
                cde.RecordCount = pt.RecordCount;
            }
            return cde;
        }
        
        /// <summary>
        /// 添加配搭款式
        /// </summary>
        [ApiAttr("archives.stylematch.item.add", "添加配搭款式")]
        public void AddStyle()
        {
            string id = self.Get("id").Value;
            // The id is validated (required flag true, code 301) before any connection is opened.
            self.CheckStringParams("主款式id",id,true,301);
            using (var db = self.GetDbBase())
            {
                DAStyleMatch da = new DAStyleMatch();
                da.addStyle(db, id, self.Params);
            }
        }

        /// <summary>
        /// 查询配搭款式
        /// </summary>
        [ApiAttr("archives.stylematch.item.get", "查询配搭款式")]
        public CloudDataEntity GetdpStyle()
        {
            CloudDataEntity cde = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                DAStyleMatch da = new DAStyleMatch();
                string id = self.Get("id").Value;
                // Here the same id check runs after the connection is opened, not before as in
                // AddStyle.
                self.CheckStringParams("主款式id",id,true,301);
                // getdpStyle returns a DbArray for the main style id, serialized into Data;
                // RecordCount is left unset.
                cde.Data = JsonHelper.ModelToJson<DbArray>(da.getdpStyle(db, id));
            }
            return cde;
        }


        /// <summary>
        /// 删除未启用的搭配款式
        /// </summary>
        [ApiAttr("archives.stylematch.style.del", "删除未启用的搭配款式")]
        public void DeldpStyle()
        {
            string id = self.Get("id").Value;
            string style_id = self.Get("style_id").Value;
            self.CheckStringParams("主款id",id,true,301);
            // Both the main style id and the matching style id are required, and the pair is what
            // deldpStyle receives to locate the row.
            self.CheckStringParams("搭配款式",style_id,true,301);
            using (var db = self.GetDbBase())
            {
                DAStyleMatch da = new DAStyleMatch();
                da.deldpStyle(db, id, style_id);
            }
        }
        
        /// <summary>
        /// 编辑搭配款式状态
        /// </summary>
        [ApiAttr("archives.stylematch.dpstates.edit", "编辑搭配款式状态")]
        public void EditDpStates()
        {
            string id = self.Get("id").Value;
            self.CheckStringParams("搭配款式id",id,true,301);
            using (var db = self.GetDbBase())
            {
                DAStyleMatch da = new DAStyleMatch();
                // states is parsed with ToInt32 and passed on as is, with no range check in this
                // method.
                da.editdpStates(db, id, self.Get("states").ToInt32());
            }
        }
    }


}
