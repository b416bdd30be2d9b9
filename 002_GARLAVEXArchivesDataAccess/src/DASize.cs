/*
 * Maintains b_size records with a duplicate check on sizeid, a list query filtered by state and
 * search text, and a guard that refuses to deactivate a size that is still in use.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System.Linq;
using System.Text;

namespace GARLAVEX.Archives.DataAccess
{
    /// <summary>
    /// 款式尺码数据处理
    /// </summary>
    [ApiAttr("款式尺码数据处理")]
    public class DASize
    {
        public void Add(DbBase db, object data)
        {
            db.Insert("b_size", data);
        }
        public void Check(DbBase db, DbObject obj)
        {
            // Both values are read from obj, so an edit may keep its own sizeid, while any other
            // size with that sizeid raises the error.
            if (db.ExistsSql("select 1 from b_size where sizeid=@sizeid and id <> @id", new { sizeid = obj.GetString("sizeid"), id = obj.GetString("id") }))
            {
                throw new ResultException("尺码重复！");
            }
        }
        public void Update(DbBase db, object data, string id)
        {
            db.Update("b_size", data, new { id });
        }
        public void Del(DbBase db, string id)
        {
            db.Delete("b_size", new { id });
        }
        public void UpdateStates(DbBase db, int states, string id)
        {
            db.Update("b_size",new { states}, new { id });
        }

        public DbArray PageQuery(DbBase db, int states, CloudParamEntity p)
        {
            StringBuilder sb = new StringBuilder();
            // states -2 returns sizes of every state; any other value matches that state exactly,
            // so 1 lists only rows with states 1.
            if (states == -2)
            {
                sb.AppendLine("select * from b_size where (1=1)");
                if (p.CheckParameter("filter_search_text"))
                {
                    // The search adds a condition whenever the parameter is present and matches
                    // the text anywhere in sizeid, sizename or comment.
                    sb.AppendLine(" and (sizeid like '%'+@filter_search_text+'%' or sizename like '%'+@filter_search_text+'%' or comment like '%'+@filter_search_text+'%' )");
                }
                sb.AppendLine("order by showorder,sizeid;");
                return db.Query(sb.ToString(), new { filter_search_text = p.Get("filter_search_text").Value });
            }
            else
            {
                sb.AppendLine("select * from b_size where (states=@states)");
                if (p.CheckParameter("filter_search_text"))
                {
                    sb.AppendLine(" and (sizeid like '%'+@filter_search_text+'%' or sizename like '%'+@filter_search_text+'%' or comment like '%'+@filter_search_text+'%') ");
                }
                sb.AppendLine("order by showorder,sizeid;");
                return db.Query(sb.ToString(), new { states, filter_search_text = p.Get("filter_search_text").Value });
            }
        }
        public void checkstates(DbBase db, string id, int states)
        {
            // Only a change to -1 is checked. The size must not be referenced by any size group,
            // style sub row or clothing item, and the first reference found decides the message.
            if (states == -1)
            {
                if (db.ExistsSql("select 1 from b_sizegroups where size_id=@id", new { id }))
                {
                    throw new ResultException("已有尺码组关联，不允许停用！");
                }
                if (db.ExistsSql("select 1 from b_stylesubs where size_id=@id", new { id }))
                {
                    throw new ResultException("已有款式使用尺码，不允许停用！");
                }
                if (db.ExistsSql("select 1 from b_clothing where size_id = @id", new { id }))
                {
                    throw new ResultException("已有款式使用尺码，不允许停用！");
                }
            }
        }
    }
}
