/*
 * Reads and writes rows of b_looksub, which are lookup entries grouped by a code, and records one
 * default entry per code in b_lookdef. The two query methods build the SQL text step by step and
 * add a filter only when the matching parameter is present. They return the result as JSON, and
 * QueryHasValue also trims rows by user type for codes "1000" and "1001". CheckData throws
 * ResultException when another row of the same code already has the lookid or the name.
 * updateDefaultLook rewrites both tables to move the default within one code.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System.Linq;
using System.Text;

namespace GARLAVEX.Archives.DataAccess
{
    /// <summary>
    /// 常用资料数据处理
    /// </summary>
    [ApiAttr("常用资料数据处理")]
    public class DALooksub
    {
        public string Query(DbBase db, CloudParamEntity p)
        {
            StringBuilder sb = new StringBuilder();
            // The constant 1=1 condition lets every optional filter below begin with "and",
            // whichever of them is added.
            sb.AppendLine("select * from b_looksub where 1=1");
            if (p.CheckParameter("states"))
            {
                sb.AppendLine(" and states=@filter_states");
            }
            if (p.CheckParameter("filter_code"))
            {
                sb.AppendLine(" and code=@filter_code");
            }
            sb.AppendLine("order by showorder,lookid,name");
            // Both values are always passed, even when their filter was not added; states goes
            // through ToInt32, so it is bound as a number.
            var dt = db.Query(sb.ToString(), new
            {
                filter_states = p["states"].ToInt32(),
                filter_code = p["filter_code"].Value
            });
            return JsonHelper.ModelToJson(dt);
        }

        public string QueryHasValue(DbBase db, CloudParamEntity p)
        {
            StringBuilder sb = new StringBuilder();
            // For code "1000" an administrator sees at most two rows and a franchisee, as any other
            // user type, at most one.
            if(p["filter_code"].Value=="1000")
            {
                if(p.UserType == EnumUserType.管理员)
                {
                    // The ordering clause is appended after the filters, so top 2 keeps the first
                    // rows by showorder, then lookid, then name. The value_str test drops rows
                    // whose value is null or empty.
                    sb.AppendLine("select top 2 * from b_looksub where 1=1 and (value_str<>'' and value_str is not null) ");
                }
                else
                {
                    sb.AppendLine("select top 1 * from b_looksub where 1=1 and (value_str<>'' and value_str is not null) ");
                }
            }
            else if(p["filter_code"].Value=="1001")
            {
                if(p.UserType == EnumUserType.管理员)
                {
                    sb.AppendLine("select * from b_looksub where 1=1 and (value_str<>'' and value_str is not null) ");
                }
                else
                {
                    // For code "1001" franchisees and other non-administrators do not see rows
                    // whose value_bit is 1; a null value_bit counts as 0.
                    sb.AppendLine("select * from b_looksub where 1=1 and (value_str<>'' and value_str is not null and isnull(value_bit,0)<>1) ");
                }
            }
            else
            {
                sb.AppendLine("select * from b_looksub where 1=1 and (value_str<>'' and value_str is not null) ");
            }
            if (p.CheckParameter("states"))
            {
                sb.AppendLine(" and states=@filter_states");
            }
            if (p.CheckParameter("filter_code"))
            {
                sb.AppendLine(" and code=@filter_code");
            }
            sb.AppendLine("order by showorder,lookid,name");
            var dt = db.Query(sb.ToString(), new
            {
                filter_states = p["states"].ToInt32(),
                filter_code = p["filter_code"].Value
            });
            return JsonHelper.ModelToJson(dt);
        }

        public void Add(DbBase db, object data)
        {
            db.Insert("b_looksub", data);
        }
        public void CheckData(DbBase db, object p)
        {
            // p must carry id, code, lookid and name. Skipping the row with the same id lets an
            // edit keep its own lookid and name, while any other row in the code with either value
            // raises the error.
            if(db.ExistsSql("select 1 from b_looksub where id<>@id and code=@code and lookid=@lookid", p))
            {
                throw new ResultException("资料编号不能重复！");
            }
            if(db.ExistsSql("select 1 from b_looksub where id<>@id and code=@code and name=@name",p))
            {
                throw new ResultException("资料名称不能重复！");
            }
        }
        public void Edit(DbBase db, object data,string id)
        {
            db.Update("b_looksub",data, new { id});
        }
        public void Del(DbBase db, string id)
        {
            db.Delete("b_looksub", new { id });
        }
        public void EditStates(DbBase db,int states,string id)
        {
            db.Update("b_looksub",new { states}, new { id });
        }

        public void updateDefaultLook(DbBase db, object where)
        {
            // Order matters: all rows of the code lose the default flag first, and then the row
            // with @id gets it. When that row belongs to the code, it ends up as the only one
            // flagged. where must hold code, id, lookid and value.
            string sql = "update b_looksub\r\nset by_default = 0\r\nwhere code = @code;";
            db.Execute(sql, where);
            sql = "update b_looksub \r\nset by_default = 1\r\nwhere id = @id";
            db.Execute(sql, where);
            // Deleting before inserting leaves this method with a single b_lookdef row for the
            // code, holding the chosen id, its lookid and its value.
            sql = "delete from b_lookdef where code = @code;\r\ninsert into b_lookdef(code,default_look_id,default_code,default_value)\r\nvalues(@code,@id,@lookid,@value);";
            db.Execute(sql, where);
        }
    }
}
