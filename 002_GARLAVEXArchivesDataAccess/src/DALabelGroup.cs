/*
 * Stores label groups in b_labelgroup: insert, update, delete and state changes by id, a
 * name-uniqueness check, and a paged list filtered by state and type.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System.Text;
using System.Data.SqlClient;

namespace GARLAVEX.Archives.DataAccess
{
    [ApiAttr("标签组档案数据处理")]
    public class DALabelGroup
    {
        //新增标签组档案
        public void Add(DbBase db,object data)
        {
            db.Insert("b_labelgroup", data);
        }
        public void Edit(DbBase db,object data, string id)
        {
            db.Update("b_labelgroup", data, new { id = id });
        }
        //修改标签组档案状态
        public void EditStates(DbBase db, int states, string id)
        {
            db.Update("b_labelgroup", new { states = states }, new { id = id });
        }
        //检查名称
        public void Checkdata(DbBase db,object p)
        {
            // p must carry id and name; names must be unique across all groups whatever their
            // d_type, excluding the group's own row.
            if (db.ExistsSql("select 1 from b_labelgroup where id <>@id and name=@name", p))
                throw new ResultException("标签组名称不能重复！");
        }
        public void Del(DbBase db,string id)
        {
            db.Delete("b_labelgroup", new { id = id });
        }

        //显示标签组
        public DbPageTable Query(DbBase db, DbPageTable pt,CloudParamEntity cloudParamEntity)
        {
            StringBuilder strSelect = new StringBuilder();
            //获取查询条件
            strSelect.Append("select * from b_labelgroup where 1=1");
          
            // Both filters are optional and bound as integers; when absent they are still bound
            // but not referenced.
            if (cloudParamEntity.CheckParameter("states"))
                strSelect.Append(" and states=@filter_states");
            if (cloudParamEntity.CheckParameter("filter_type"))
                strSelect.Append(" and d_type=@filter_type");      
            pt.Sql = strSelect.ToString();
            // Pages are keyed by type, display order and name.
            pt.PrimaryKey = "d_type,showorder,name";
            return db.PageQuery(pt, new
            {
                filter_states = cloudParamEntity.Get("states").ToInt32(),
                filter_type = cloudParamEntity.Get("filter_type").ToInt32()
            });
        }
   }
}
