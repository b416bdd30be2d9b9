/*
 * Reads and writes rows of the b_supplier table through a DbBase that each method receives from
 * its caller, so the class keeps no state between calls. The duplicate check in CheckData is
 * separate from Add and Edit and is not called by them, so a caller must run it before writing.
 * Query returns a filtered list, and EditStates changes only the states column.
 */
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace GARLAVEX.Archives.DataAccess
{
    /// <summary>
    /// 供应商档案数据处理
    /// </summary>
    [ApiAttr("供应商档案数据处理")]
    public class DASupplier
    {

        //先检查是否有重复数据
        public void CheckData(DbBase db, object p)
        {
            // The id<>@id condition lets an edited row keep its own supplierid, so p must carry
            // both id and supplierid.
            if (db.ExistsSql("select 1 from b_supplier where id<>@id and supplierid=@supplierid", p))
            {
                throw new ResultException("供应商编号不能重复！");
            }
        }

        //增加
        public void Add(DbBase db, object data)
        {
            db.Insert("b_supplier", data);
        }

        //删除
        public void Del(DbBase db, object data)
        {
            db.Delete("b_supplier", data);
        }

        //编辑
        public void Edit(DbBase db, object data, string id)
        {
            db.Update("b_supplier", data, new { id = id });
        }

        //查询
        public DbArray Query(DbBase db, CloudParamEntity p)
        {
            StringBuilder sql = new StringBuilder();

            // A filter_states of -2 turns the state filter off: -2 returns every state, while 1
            // returns only rows with states=1.
            sql.AppendLine("select * from b_supplier where (@filter_states=-2 or states=@filter_states)");
            //根据条件查询
            if (p.CheckParameter("filter_search_text"))
            {
                // The text is bound as a parameter and wrapped in % on the SQL side, so "abc"
                // matches any of these six columns that contain abc.
                sql.AppendLine(" and (supplierid like '%'+@filter_search_text+'%' or s_name like '%'+@filter_search_text+'%' or f_name like '%'+@filter_search_text+'%' or st_lx_name like '%'+@filter_search_text+'%' or st_phone like '%'+@filter_search_text+'%' or helpid like '%'+@filter_search_text+'%')");
            }

            sql.AppendLine("order by supplierid;");

            // Both values are always bound, even when the search clause was not appended.
            return db.Query(sql.ToString(), new
            {
                filter_search_text = p.Get("filter_search_text").Value,
                filter_states = p.Get("filter_states").Value
            });
        }
        //编辑启用状态
        public void EditStates(DbBase db, int states, string id)
        {
            db.Update("b_supplier", new { states = states }, new { id = id });
        }


    }
}
