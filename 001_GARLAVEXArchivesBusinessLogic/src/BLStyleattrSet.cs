/*
 * Maintains extended style attribute definitions. Add and Edit both run checkData on the code,
 * name and id before writing. Add stores the record with creation and update stamps and a fixed
 * sys value. EditStates writes only the states column for one id.
 */
using System.Text;
using Cloud.Public.Entity;
using Cloud.Public;

namespace GARLAVEX.Archives.BusinessLogic
{
    /// <summary>
    /// Handlers for the extended style attribute definitions. The detail endpoints have empty
    /// bodies and change nothing.
    /// </summary>
    [ApiAttr("档案管理-款式属性设置-业务处理")]
    public class BLStyleattrSet : BaseBusiness
    {
        [ApiAttr("archives.styleattset.item.add", "增加款式扩展属性")]
        public void Add()
        {
            using (DbBase db = self.GetDbBase())
            {
                DbObject dboarguments = self.GetDbObject;
                var das = new DataAccess.DAStyleattrSet();
                // A missing id is passed as an empty string, so checkData always receives a string
                // for new records. Edit passes GetString("id") without this fallback.
                das.checkData(db, dboarguments.GetString("code"), dboarguments.GetString("name"), dboarguments.GetString("id") ?? "");
                var obj = new
                {
                    id = dboarguments.GetValue("id"),//int IDENTITY (1,1) NOT NULL,-- 流水帐号
                    sys = 0,//int  NULL,-- 0->系统自动建立 1->手动
                    code = dboarguments.GetValue("code"),//varchar(50) NULL,-- 编码
                    name = dboarguments.GetValue("name"),//varchar(50) NOT NULL,-- 名称
                    d_type = dboarguments.GetValue("d_type"),//varchar(50) NOT NULL,-- 类型 
                    d_size = dboarguments.GetValue("d_size"),//varchar(max) NULL,-- 选项
                    d_text = dboarguments.GetValue("d_text"),//varchar(max) NULL,-- 控件类型
                    d_defval = dboarguments.GetValue("d_defval"),//varchar(max) NULL,-- 默认值
                    showorder = dboarguments.GetValue("showorder"),//int NOT NULL,-- 显示继续 
                    comment = dboarguments.GetValue("comment"),//varchar(max) NULL,-- 备注
                    cr_name = self.UserName,//varchar(max) NULL,-- 录入人
                    cr_date = self.GetDate,//datetime NULL,-- 录入日期
                    up_name = self.UserName,//varchar(max) NULL,-- 修改人
                    up_date = self.GetDate,//datetime NULL,-- 修改日期
                };
                // The anonymous object goes to das.add only after checkData has returned.
                das.add(db, obj);
            }
        }

        [ApiAttr("archives.styleattset.item.del", "删除款式扩展属性")]
        public void Del()
        {
            DbObject dboarguments = self.GetDbObject;
            var edit_id = dboarguments.GetString("id");
            // The id is validated before any database scope is opened, so a missing id never
            // reaches das.del.
            self.CheckStringParams("属性编号", edit_id, true, 301);
            using (DbBase db = self.GetDbBase())
            {
                DataAccess.DAStyleattrSet das = new DataAccess.DAStyleattrSet();
                das.del(db, edit_id);
            }
        }

        [ApiAttr("archives.styleattset.item.edit", "修改款式扩展属性")]
        public void Edit()
        {
            using (DbBase db = self.GetDbBase())
            {
                DbObject dboarguments = self.GetDbObject;
                DataAccess.DAStyleattrSet das = new DataAccess.DAStyleattrSet();
                das.checkData(db, dboarguments.GetString("code"), dboarguments.GetString("name"), dboarguments.GetString("id"));
                // The creation stamps and sys are not part of this object, so editing keeps the
                // values stored at creation.
                var edit = new
                {
                    code = dboarguments.GetValue("code"),
                    name = dboarguments.GetValue("name"),
                    d_type = dboarguments.GetValue("d_type"),
                    d_size = dboarguments.GetValue("d_size"),
                    d_text = dboarguments.GetValue("d_text"),
                    d_defval = dboarguments.GetValue("d_defval"),
                    showorder = dboarguments.GetValue("showorder"),
                    comment = dboarguments.GetValue("comment"),
                    up_name = self.UserName,
                    up_date = self.GetDate,
                };
                // The row to update is chosen by the request's "id". The same id was passed to
                // checkData above.
                das.edit(db, edit, dboarguments.GetString("id"));
            }
        }
        [ApiAttr("archives.styleattset.item.states.edit", "修改款式扩展属性状态")]
        public void EditStates()
        {
            string id = self.Get("id").Value;
            // states is converted to an integer and written on its own, without update stamps.
            int states = self.Get("states").ToInt32();
            self.CheckStringParams("属性编号", id, true, 301);
            using (DbBase db = self.GetDbBase())
            {
                DataAccess.DAStyleattrSet das = new DataAccess.DAStyleattrSet();
                das.edit(db, new { states = states }, id);
            }
        }

        [ApiAttr("archives.stylearrset.sub.add", "添加款式扩展性明细")]
        public void AddSub()
        {

        }

        [ApiAttr("archives.stylearrset.sub.del", "删除款式扩展性明细")]
        public void DelSub()
        {

        }

        [ApiAttr("archives.stylearrset.sub.edit", "修改款式扩展性明细")]
        public void EditSub()
        {

        }
        [ApiAttr("archives.styleattset.sub.states.edit", "修改款式扩展属性明细状态")]
        public void EditSubStates()
        {

        }
    }
}
