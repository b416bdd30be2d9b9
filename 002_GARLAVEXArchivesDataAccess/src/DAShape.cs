/*
 * Keeps b_shape records: a duplicate check on shapeid, inserts, updates, deletes, state changes
 * and a paged list. edit and Update issue the same update, as do editstates and EditStates.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System.Linq;
using System.Text;

namespace GARLAVEX.Archives.DataAccess
{
    /// <summary>
    /// 版型数据操作
    /// </summary>
    [ApiAttr("版型数据操作")]
    public class DAShape
    {
        public void CheckData(DbBase db, object p)
        {
            // The id<>@id term lets the shape being edited keep its own shapeid; p must carry id
            // and shapeid.
            if (db.ExistsSql("select 1 from b_shape where id<>@id and shapeid=@shapeid", p))
            {
                throw new ResultException("版型编码不能重复！");
            }
        }
        public void Add(DbBase db, object data)
        {
            db.Insert("b_shape", data);
        }
        public void Del(DbBase db, string id)
        {
            db.Delete("b_shape", new { id });
        }
        public void Update(DbBase db, object data, string id)
        {
            db.Update("b_shape", data, new { id });
        }
        public void EditStates(DbBase db, int states, string id)
        {
            db.Update("b_shape",new { states}, new { id });
        }
        public DbPageTable Query(DbBase db, DbPageTable pt, CloudParamEntity p)
        {
            StringBuilder sb = new StringBuilder();
            // 1=1 lets the states filter be appended with "and". The SQL is handed to PageQuery
            // with shapeid as the page key rather than run here.
            sb.AppendLine("select * from b_shape where 1=1");
            if (p.CheckParameter("states"))
            {
                sb.AppendLine(" and states=@filter_states");
            }
            pt.Sql = sb.ToString();
            pt.PrimaryKey = "shapeid";
            return db.PageQuery(pt,new {
                filter_states = p.Get("states").ToInt32()
            });
        }
        public void edit(DbBase db, object data,string id)
        {
            db.Update("b_shape",data, new { id});
        }
        public void editstates(DbBase db,int states,string id)
        {
            db.Update("b_shape",new { states}, new { id });
        }
    }
}
