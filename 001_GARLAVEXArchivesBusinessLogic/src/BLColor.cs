/*
 * Handles color archive records through DAColor. Add and Edit build the fields from the request,
 * run CheckData with the id and colorid, and only then write. EditStates checks a status change
 * before applying it, and the two queries return DbArray results serialized with fastJSON.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using GARLAVEX.Archives.DataAccess;

namespace GARLAVEX.Archives.BusinessLogic
{
    [ApiAttr("款式颜色档案业务处理")]
    public class BLColor : BaseBusiness
    {
        //新增
        [ApiAttr("archives.color.item.add", "添加款式颜色")]
        public void Add()
        {
            using (DbBase q = self.GetDbBase())
            {
                DAColor da = new DAColor();

                DbObject param = self.GetDbObject;
                // The id is taken from the request rather than generated. New colors always start
                // with states 0.
                var obj = new
                {
                    id = param.GetString("id"),
                    states = 0,
                    colorid = param.GetString("colorid"),
                    colorname = param.GetValue("colorname"),
                    showorder = param.GetValue("showorder"),
                    comment = param.GetValue("comment"),
                    sys_user = self.UserName,
                    sys_date = self.GetDate,
                    st_colour=param.GetValue("st_colour"),
                    colorrgb=param.GetValue("colorrgb")

                };

                //数据效验
                da.CheckData(q, obj.id, obj.colorid);

                // Add runs only if CheckData did not throw.
                da.Add(q, obj);
            }
        }

        //保存编辑
        [ApiAttr("archives.color.item.edit", "编辑款式颜色")]
        public void Edit()
        {
            using (DbBase q = self.GetDbBase())
            {
                DAColor da = new DAColor();

                DbObject param = self.GetDbObject;
                string id = param.GetString("id");
                // The update set leaves out id and states. States change only through EditStates,
                // while sys_user and sys_date are overwritten on every edit.
                var obj = new
                {
                    colorid = param.GetString("colorid"),
                    colorname = param.GetValue("colorname"),
                    showorder = param.GetValue("showorder"),
                    comment = param.GetValue("comment"),
                    sys_user = self.UserName,
                    sys_date = self.GetDate,
                    st_colour=param.GetValue("st_colour"),
                    colorrgb=param.GetValue("colorrgb")
                };

                //数据效验
                da.CheckData(q, id, obj.colorid);

                da.Edit(q, obj, id);
            }
        }

        //删除
        [ApiAttr("archives.color.item.del", "删除款式颜色")]
        public void Del()
        {
            using (DbBase q = GetDbBase())
            {
                string id = Get("id").Value;
                // A missing id fails validation with code 301 before DAColor.Del runs.
                CheckStringParams("id", id, true, 301);

                DAColor dc = new DAColor();
                dc.Del(q, id);
            }
        }

        [ApiAttr("archives.color.states.edit", "编辑款式颜色状态")]
        public void EditStates()
        {
            using (DbBase q = self.GetDbBase())
            {
                DAColor dc = new DAColor();
                string id = self.Params["id"].Value;
                int states = self.Params["states"].ToInt32();
                self.CheckStringParams("颜色id", id, true, 301);
                // If checkstates throws, EditStates is never reached and the stored state stays
                // the same.
                dc.checkstates(q, id, states);
                dc.EditStates(q, states, id);
            }
        }

        //分页查询款式颜色
        [ApiAttr("archives.color.page.get", "分页查询款式颜色")]
        public CloudDataEntity PageQuery()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase q = self.GetDbBase())
            {
                DAColor dc = new DAColor();

                DbArray arr = dc.PageQuery2(q, self.Params);

                // Unlike the paging in BLClothingSub, RecordCount is not set here. Only the
                // serialized array is returned.
                result.Data = JsonHelper.ModelTofastJSON(arr);

            }

            return result;
        }

        //查询系统颜色
        [ApiAttr("archives.syscolor.get", "查询系统款式颜色")]
        public CloudDataEntity QuerySysColor()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase q = self.GetDbBase())
            {
                DAColor dc = new DAColor();

                DbArray arr = dc.QuerySysColor(q, self.Params);

                result.Data = JsonHelper.ModelTofastJSON(arr);

            }

            return result;
        }
    }
}
