/*
 * Mirrors the style-color handling for sizes. Add inserts a style-size row only when CheckData
 * allows it, and Del refuses when checkSize reports that the size is in use. Query lists sizes,
 * and EditStates writes a new state, running a check first when enabling. Each action opens its
 * own base connection and a new DAStyleSubs, and no method here opens a transaction.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using GARLAVEX.Archives.DataAccess;
using System.Data;

namespace GARLAVEX.Archives.BusinessLogic
{
    /// <summary>
    /// 款式尺码档案业务处理
    /// </summary>
    [ApiAttr("款式尺码档案业务处理")]
    public class BLStyleSubs : BaseBusiness
    {

        /// <summary>
        /// 增加款式尺码
        /// </summary>
        [ApiAttr("archives.stylesubs.item.add", "增加款式尺码")]
        public void Add()
        {
            using (var db = self.GetDbBase())
            {
                DAStyleSubs da = new DAStyleSubs();
                string style_id = self.Get("style_id").Value;
                string size_id = self.Get("size_id").Value;
                // Both ids are validated after the connection opens, here via the inherited
                // CheckStringParams called without self.
                CheckStringParams("id", style_id, true, 301);
                CheckStringParams("尺码", size_id, true, 301);
                // A false result from CheckData returns without writing and without raising an
                // error.
                if (da.CheckData(db, style_id, size_id))
                {
                    // The new row takes a fresh NewId, the current user name, and GetDate for both
                    // cr_date and update_date.
                    var data = new { Id = self.NewId, style_id = style_id, size_id = size_id, cr_name = self.UserName, cr_date = self.GetDate, update_date = self.GetDate };

                    da.Add(db, data);
                }
            }
        }

        /// <summary>
        /// 删除款式尺码
        /// </summary>
        [ApiAttr("archives.stylesubs.item.del", "删除款式尺码")]
        public void Del()
        {
            string id = self.Get("id").Value;
            self.CheckStringParams("尺码", id, true, 301);
            using (var db = self.GetDbBase())
            {
                DAStyleSubs da = new DAStyleSubs();
                //检索是否有数据存在
                if (da.checkSize(db, id))
                {
                    // Removal is refused while checkSize returns true; delSize runs only
                    // otherwise.
                    throw new ResultException("款式尺码已应用，不允许此操作！");
                }
                da.delSize(db, id);
            }
        }

        [ApiAttr("archives.stylesubs.list.get", "查询款式尺码")]
        public CloudDataEntity Query()
        {
            CloudDataEntity cde = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                DAStyleSubs da = new DAStyleSubs();
                cde.Data = JsonHelper.ModelToJson<DataTable>(da.Query(db, self.Params));
            }
            return cde;
        }

        [ApiAttr("archives.stylesubs.states.edit", "编辑款式尺码状态")]
        public void EditStates()
        {
            string id = self.Get("id").Value;
            self.CheckStringParams("尺码", id, true, 301);
            using (var db = self.GetDbBase())
            {
                DAStyleSubs da = new DAStyleSubs();
                int states = self.Get("states").ToInt32();
                if (states == (int)EnumStates.启用)
                {
                    // is_style 3 with an empty color_id runs the enable check for a size; only the
                    // enabled state triggers it.
                    da.checkStyleStates(db, new { style_id = self.Get("style_id").Value, color_id = "", size_id = self.Get("size_id").Value, is_style = 3 });
                }
                // editSize sets States and update_date on the row whose Id equals the id
                // parameter, whatever state value was sent.
                da.editSize(db, new { States = states, update_date = self.GetDate }, new { Id = id });
            }
        }
    }

}
