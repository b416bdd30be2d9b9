/*
 * Links colors and sizes to a style through DAColorSizeSelection. GetColorAndSize returns the
 * candidate lists under the keys "color" and "size". AddColorSize reads JSON arrays of chosen
 * color_id and size_id values, can set the style's size group, and inserts only links that do not
 * exist yet.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using GARLAVEX.Archives.DataAccess;

namespace GARLAVEX.Archives.BusinessLogic
{
    [ApiAttr("档案管理-选择颜色尺码-业务处理")]
   public class BLColorSizeSelection: BaseBusiness
    {
        //选择未选择的款式颜色与尺码
        [ApiAttr("archives.colorsize.sel.list.get", "选择未选择的款式颜色与尺码")]
        public CloudDataEntity GetColorAndSize()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase q = self.GetDbBase())
            {
                string style_id = self.Get("style_id").Value;

                DAColorSizeSelection da = new DAColorSizeSelection();

                //选择未选择的颜色与尺码
                DbObject obj = new DbObject()
                {
                    {"color",da.getColorList(q,style_id)},
                    {"size",da.getSizeList(q,style_id,self.Params)}
                };
                result.Data = JsonHelper.ModelToJson(obj);
            }
            return result;
        }


        //添加选择颜色或尺码到款式
        [ApiAttr("archives.colorsize.sel.style.add", "添加选择颜色或尺码到款式")]
        public void AddColorSize()
        {
            string style_id = self.Get("style_id").Value;
            string color = self.Get("color").Value;
            string size = self.Get("size").Value;
            // The two arrays are parsed in different ways, but each element must expose color_id
            // or size_id respectively. Parsing happens before the connection opens, so bad JSON
            // fails without database access.
            DbArray arrColor = JsonHelper.JsonToModel<DbArray>(color);
            DbArray arrSize = JsonHelper.JsonToDbArray(size);
            using (DbBase q = self.GetDbBase())
            {
                DAColorSizeSelection da = new DAColorSizeSelection();

                // The style's size group is updated only when rptsizegrp_id is present in the
                // request.
                if (self.Params.CheckParameter("rptsizegrp_id"))
                {
                    da.editStylesizegrp(q, new { rptsizegrp_id = self.Get("rptsizegrp_id").Value }, new { id = style_id });
                }

                foreach (DbObject item in arrColor)
                {
                    // Each color is inserted only if existsColor finds no link for this style, so
                    // repeating the call adds no duplicates. Every new row gets its own NewId and
                    // states 0.
                    if (!da.existsColor(q, style_id, item.GetString("color_id")))
                    {
                        da.addColor(q, new
                        {
                            id = self.NewId,
                            states = 0,
                            style_id = style_id,
                            color_id = item.GetString("color_id"),
                            sys_user = self.UserName,
                            sys_date = self.GetDate
                        });
                    }
                }

                foreach (DbObject item in arrSize)
                {
                    // Sizes follow the same existence check as colors, keyed on size_id.
                    if (!da.existsSize(q, style_id, item.GetString("size_id")))
                    {
                        da.addSize(q, new
                        {
                            id = self.NewId,
                            states = 0,
                            style_id = style_id,
                            size_id = item.GetString("size_id"),
                            sys_user = self.UserName,
                            sys_date = self.GetDate
                        });
                    }
                }

            }
        }


    }
}
