/*
 * Stores colour records in b_color: duplicate-code checks, and insert, update, delete and state
 * changes by id, plus list queries. The list queries share one filter shape, where filter_states
 * -2 means every state and an optional text matches the colour code or name. checkstates blocks
 * stopping a colour that styles or items still use.
 */
using System.Data.SqlClient;
using Cloud.Public;
using Cloud.Public.Entity;
using System.Text;

namespace GARLAVEX.Archives.DataAccess
{
    [ApiAttr("款式颜色档案数据处理")]
    public class DAColor
    {
        public void CheckData(DbBase db, string id, string colorid)
        {
            // id is the row's own id and is excluded, so an edit may keep its colour code; on add,
            // any other row with that code clashes.
            if (db.ExistsSql("select 1 from b_color where id<>@id and colorid=@colorid", new { id = id, colorid = colorid }))
            {
                throw new ResultException("颜色编号不能重复！");
            }
        }
        public void Add(DbBase db, object data)
        {
            db.Insert("b_color", data);
        }

        public void Edit(DbBase db, object data, string id)
        {
            db.Update("b_color", data, new { id = id });
        }
        public void Del(DbBase db, string id)
        {
            db.Delete("b_color", new { id = id });
        }
        public void EditStates(DbBase db, int states, string id)
        {
            db.Update("b_color", new { states = states }, new { id = id });
        }
        public DbPageTable PageQuery(DbBase db, DbPageTable pt, CloudParamEntity p)
        {
            StringBuilder strSelect = new StringBuilder();
            pt.PrimaryKey = "colorid";
            // A filter_states of -2 switches the state test off; any other value must equal states
            // exactly.
            strSelect.AppendLine("select * from b_color where (@filter_states = -2 or states=@filter_states)");
            if (p.CheckParameter("filter_search_text"))
            {
                strSelect.AppendLine(" and (colorid like '%'+@filter_search_text+'%' or colorname like '%'+@filter_search_text+'%')");
            }
            pt.Sql = strSelect.ToString();
            return db.PageQuery(pt, new { filter_search_text = p.Get("filter_search_text").Value, filter_states = p.Get("filter_states").Value });
        }
        /// <summary>
        /// Uses the same filters as PageQuery but returns every matching row unpaged, ordered by
        /// colorid.
        /// </summary>
        public DbArray PageQuery2(DbBase db,CloudParamEntity p)
        {
            StringBuilder strSelect = new StringBuilder();
            strSelect.AppendLine("select * from b_color where (@filter_states = -2 or states=@filter_states)");
            if (p.CheckParameter("filter_search_text"))
            {
                strSelect.AppendLine(" and (colorid like '%'+@filter_search_text+'%' or colorname like '%'+@filter_search_text+'%')");
            }
            if (p.CheckParameter("filter_price"))
            {
                // filter_price has no bound value; its presence alone keeps only colours whose
                // x_price is null or 0.
                strSelect.AppendLine(" and isnull(x_price,0)=0");
            }
            strSelect.AppendLine("order by colorid");
            return db.Query(strSelect.ToString(), new { filter_search_text = p.Get("filter_search_text").Value, filter_states = p.Get("filter_states").Value });
        }

        /// <summary>
        /// Only states -1 is checked: the colour is refused if any style colour link in b_stylesubc
        /// or any b_clothing row uses it, with the same message for both. Every other state passes
        /// without a query.
        /// </summary>
        public void checkstates(DbBase db,string id,int states)
        {
            if (states == -1)
            {
                if (db.ExistsSql("select top 1 1 from b_stylesubc where color_id=@id",new { id = id }))
                    throw new ResultException("已有款式使用此颜色，不允许停用！");
                if (db.ExistsSql("select top 1 1 from b_clothing where color_id=@id",new {id=id}))
                    throw new ResultException("已有款式使用此颜色，不允许停用！");

            }
        }

        /// <summary>
        /// 查询系统标准颜色
        /// </summary>
        public DbArray QuerySysColor(DbBase db, CloudParamEntity p)
        {
            StringBuilder strSelect = new StringBuilder();
            // A null d_type counts the same as 0, so colours saved without a type are included.
            strSelect.AppendLine("select * from b_color where (d_type IS NULL OR d_type=0) and (@filter_states = -2 or states=@filter_states)");
            if (p.CheckParameter("filter_search_text"))
            {
                strSelect.AppendLine(" and (colorid like '%'+@filter_search_text+'%' or colorname like '%'+@filter_search_text+'%')");
            }
            strSelect.AppendLine("order by colorid");
            return db.Query(strSelect.ToString(), new { filter_search_text = p.Get("filter_search_text").Value, filter_states = p.Get("filter_states").Value });

        }
    }
}
