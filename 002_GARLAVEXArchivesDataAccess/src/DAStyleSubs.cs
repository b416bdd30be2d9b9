/*
 * Manages the sizes attached to a style in b_stylesubs, mirroring DAStyleSubc for colours. It
 * covers duplicate checks, adding, listing, editing and deleting size rows. checkSize shows
 * whether items use a size, and DelCloth removes those items with their barcodes.
 */
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using System.Data;

namespace GARLAVEX.Archives.DataAccess
{
    /// <summary>
    /// 款号尺码
    /// </summary>
    public class DAStyleSubs
    {
        /// <summary>
        /// 检查的款号是否已有该尺码
        /// </summary>
        /// <param name="db"></param>
        /// <param name="style_id"></param>
        /// <param name="size_id"></param>
        /// <returns></returns>
        public bool CheckData(DbBase db, string style_id, string size_id)
        {
            //检查
            string strSql = "select 1 from b_stylesubs where style_id=@style_id and size_id=@size_id";
            // Returns true when the size is not yet on the style, meaning adding it is allowed,
            // and false when the pair exists.
            if (db.ExistsSql(strSql, new { style_id = style_id, size_id = size_id }))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 增加一个尺码
        /// </summary>
        /// <param name="db"></param>
        /// <param name="data"></param>
        public void Add(DbBase db, object data)
        {
            db.Insert("b_stylesubs", data);
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        public void Del(DbBase db, object p)
        {
            db.Delete("b_stylesubs", p);
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DataTable Query(DbBase db, CloudParamEntity p)
        {
            StringBuilder strSql = new StringBuilder();

            // Sizes come back in their display order, then by size code.
            strSql.AppendLine(@"SELECT a.id,a.states,b.sizeid,b.sizename,a.size_id
FROM b_stylesubs a,dbo.b_size b
WHERE a.size_id=b.id  AND a.style_id=@style_id
ORDER BY b.showorder,b.sizeid;	");

            return db.QueryTable(strSql.ToString(), new { style_id = p.Get("style_id").Value });
        }
        //删除
        public void delSize(DbBase db, string id)
        {
            db.Delete("b_stylesubs",new {id=id});
        }

        public bool checkSize(DbBase db, string id)
        {
            // True when any b_clothing item has the style and size of this b_stylesubs row;
            // delSize itself deletes without this check.
            string strSql = @"SELECT 1 FROM b_stylesubs a,dbo.b_clothing b
WHERE a.id=@id AND a.style_id=b.style_id AND a.size_id=b.size_id;";

            return db.ExistsSql(strSql, new { id = id });
        }
        //删除尺码对应颜色
        public void DelCloth(DbBase db, object p)
        {
            // p must carry style_id and size_id. Barcodes are deleted first because they are found
            // through the item ids, then p is reused as the where clause for b_clothing.
            string strSql = @"DELETE FROM b_clothingsub
WHERE code IN(SELECT t1.id FROM dbo.b_clothing t1 WHERE t1.style_id=@style_id AND t1.size_id=@size_id);";

            db.Execute(strSql, p);
            db.Delete("b_clothing", p);
        }

        public void editSize(DbBase db, object data, object where)
        {
            db.Update("b_stylesubs", data, where);
        }

        /// <summary>
        /// 修改状态
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        public void checkStyleStates(DbBase db, object where)
        {
            // This is the same procedure call as in DAStyleSubc, so where must supply color_id and
            // is_style as well, not only style_id and size_id.
            db.Execute("exec proc_check_stylestates @style_id,@color_id,@size_id,@is_style;", where);
        }
    }
}
