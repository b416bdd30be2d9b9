/*
 * Backs a style's colour and size picker. It returns, as JSON, the enabled colours and sizes not
 * yet linked to the style, checks whether a given colour or size link exists, and inserts links
 * into b_stylesubc or b_stylesubs. It also updates a style's size-group fields in b_style.
 */
using System.Data.SqlClient;
using Cloud.Public;
using Cloud.Public.Entity;

namespace GARLAVEX.Archives.DataAccess
{
    public class DAColorSizeSelection
    {
        //查找款式下未筛到的颜色返回JSON
        public string getColorList(DbBase db, string style_id)
        {
            // NOT EXISTS leaves out colours already linked to this style, and only states 1
            // colours are offered; each row carries a constant states 0.
            string strSql = @"SELECT a.id,CAST(0 AS INT) AS states,a.colorid,a.colorname
FROM dbo.b_color a
WHERE NOT EXISTS(SELECT 1 FROM dbo.b_stylesubc t1
	WHERE t1.style_id=@style_id
		AND a.id=t1.color_id) AND a.states=1
ORDER BY a.colorid;";
            return JsonHelper.ModelToJson(db.Query(strSql, new { style_id = style_id }));
        }
        //查找款式下未筛到的尺码返回JSON
        public object getSizeList(DbBase db, string styleId, CloudParamEntity p)
        {
            string strSql = "";
            // With a size group, only sizes in that group (matched on b_sizegroups.code) are
            // listed, each with states 1. Without one, all enabled unlinked sizes come back with
            // states 0. Both are ordered by showorder, then sizeid.
            if (p.CheckParameter("filter_sizegrp"))  //判断是否筛选尺码组
            {
                strSql = @"SELECT a.id,CAST(1 AS INT) AS states,a.sizeid,a.sizename
FROM dbo.b_size a
WHERE NOT EXISTS(SELECT 1 FROM dbo.b_stylesubs t1
	WHERE t1.style_id=@style_id
		AND a.id=t1.size_id)
	AND a.states=1
    AND EXISTS(SELECT 1 FROM dbo.b_sizegroups t1 WHERE t1.size_id = a.id AND t1.code = @filter_sizegrp)
ORDER BY a.showorder,a.sizeid;";
            }
            else  //没有尺码组 就
            {
                strSql = @"SELECT a.id,CAST(0 AS INT) AS states,a.sizeid,a.sizename
FROM dbo.b_size a
WHERE NOT EXISTS(SELECT 1 FROM dbo.b_stylesubs t1
	WHERE t1.style_id=@style_id
		AND a.id=t1.size_id)
	AND a.states=1
ORDER BY a.showorder,a.sizeid;";
            }
            // filter_sizegrp is bound in both cases and used only by the grouped query.
            return JsonHelper.ModelToJson(db.Query(strSql, new { style_id = styleId, filter_sizegrp = p.Get("filter_sizegrp").Value }));
        }
        //修改款式档案“尺码组-->尺码组”
        public void editStylesizegrp(DbBase db, object data, object where)
        {
            db.Update("b_style", data, where);
        }

        /// <summary>
        /// v is the colour id; the check lets a caller avoid a duplicate style–colour link before
        /// calling addColor.
        /// </summary>
        public bool existsColor(DbBase db, string style_id, string v)
        {
            string sql = "select 1 from b_stylesubc where style_id=@style_id and color_id=@color_id";
            return db.ExistsSql(sql, new { style_id = style_id, color_id = v });
        }

        public void addColor(DbBase db, object p)
        {
            db.Insert("b_stylesubc", p);
        }

        public bool existsSize(DbBase db, string style_id, string v)
        {
            string sql = "select 1 from b_stylesubs where style_id=@style_id and size_id=@size_id";
            return db.ExistsSql(sql, new { style_id = style_id, size_id = v });
        }

        public void addSize(DbBase db, object p)
        {
            db.Insert("b_stylesubs", p);
        }
    }
}
