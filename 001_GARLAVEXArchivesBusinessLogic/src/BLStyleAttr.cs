/*
 * Exposes a single edit endpoint for style attributes. It reads style_id, look_id and looksub_id
 * from the request. It stamps the current user and time as both the creator and the updater. Then
 * it hands the bundle to DAStyleAttr.Edit inside one database scope.
 */
using GARLAVEX.Archives.DataAccess;
using System.Text;
using Cloud.Public.Entity;
using Cloud.Public;

namespace GARLAVEX.Archives.BusinessLogic
{
    [ApiAttr("款式属性档案业务处理")]
    public class BLStyleAttr : BaseBusiness
    {
        [ApiAttr("archives.styleattr.item.edit", "编辑款式属性档案")]
        public void Edit()
        {
            using (DbBase db = self.GetDbBase())
            {
                DAStyleAttr da = new DAStyleAttr();

                DbObject dboarguments = self.GetDbObject;

                //参数检查解包
                var arg = new
                {
                    style_id = dboarguments.GetString("style_id"),
                    look_id = dboarguments.GetString("look_id"),
                    looksub_id = dboarguments.GetString("looksub_id"),
                    cr_name = self.UserName,
                    cr_date = self.GetDate,
                    update_name = self.UserName,
                    update_date = self.GetDate
                };
                // Both checks pass the required flag and code 301, and both run before da.Edit.
                // looksub_id gets no such check and is passed on as read.
                self.CheckStringParams("款式编码", arg.style_id, true, 301);
                self.CheckStringParams("款式名称", arg.look_id, true, 301);
                            //保存
               da.Edit(db, arg);
            }
        }
    }
}
