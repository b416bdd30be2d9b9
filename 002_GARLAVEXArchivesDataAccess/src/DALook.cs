/*
 * Keeps lookup entries in b_look, grouped by an integer category code: a JSON list for one code, a
 * name check, and insert, update, delete and state changes.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System.Text;
using System.Data.SqlClient;

namespace GARLAVEX.Archives.DataAccess
{
    [ApiAttr("常用资料类别档案数据处理")]
    public class DALook
    {
        //查询常用资料类别档案
        public string Query(DbBase db, CloudParamEntity p)
        {
            StringBuilder strSelect = new StringBuilder();
            //获取查询条件
            strSelect.AppendLine("select * from b_look where code=@code");
            if (p.CheckParameter("states"))
            {
                strSelect.AppendLine(" and states=@states");
            }
            strSelect.AppendLine("order by showorder,name;");
            // code is always required in the SQL and is converted to an integer; rows are ordered
            // by showorder, then name.
            return JsonHelper.ModelToJson(db.QueryTable(strSelect.ToString(), new { code = p.Get("code").ToInt32(), states = p.Get("states").ToInt32() }));
        }
        public void CheckData(DbBase db, object p)
        {
            // Names need only be unique within the same code, so two categories may share a name.
            if (db.ExistsSql("select top 1 1 from b_look where id<>@id and code=@code and name=@name", p))
                throw new ResultException("类别名称不能重复！");
        }
        public void add(DbBase db, object data)
        {
            db.Insert("b_look",data );
        }
        public void del(DbBase db, string id)
        {
            db.Delete("b_look", new { id = id });
        }
        public void edit(DbBase db, object data,object p)
        {
            db.Update("b_look",data , p);
        }
        public void editstates(DbBase db,int states, string id)
        {
            db.Update("b_look",new {states = states},new {id = id});
        }
    }
}
