/*
 * Maintains b_merchant rows: duplicate checks, inserts, updates, deletes, state changes and two
 * list queries, plus a bulk state change for depots linked to a merchant. Query lists top-level
 * rows (s_type 0) with the names of their two linked depots. QuerySub lists the rows with s_type 1
 * under one parent. Both build the SQL by adding a filter only for parameters that are present.
 */
using Cloud.Public;
using System.Linq;
using System.Text;
using Cloud.Public.Entity;

namespace GARLAVEX.Archives.DataAccess
{
    /// <summary>
    /// 加盟商档案数据处理
    /// </summary>
    [ApiAttr("加盟商档案数据处理")]
    public class DAMerchant
    {
        public void CheckData(DbBase db, object p)
        {
            if(db.ExistsSql("select 1 from b_merchant where id<>@id and merchantid=@merchantid", p))
            {
                throw new ResultException("结算方编号不能重复！");
            }
            // Uniqueness of helpid is checked only while system parameter P1002111 is false, but
            // merchantid must be unique in every case. The id<>@id term lets an edit keep its own
            // values.
            var _params = SystemParamsHelper.GetParams();
            if (!_params.GetBoolean("P1002111"))
            {
                if (db.ExistsSql("select 1 from b_merchant where id<>@id and helpid=@helpid", p))
                {
                    throw new ResultException("结算方助记码不能重复！");
                }
            }
        }
        public void Add(DbBase db, object data)
        {
            db.Insert("b_merchant", data);
        }
        public void Edit(DbBase db, object data,string id)
        {
            db.Update("b_merchant", data, new { id });
        }
        public void Del(DbBase db, string id)
        {
            db.Delete("b_merchant", new { id });
        }
        public void EditStates(DbBase db, int states,string id)
        {
            db.Update("b_merchant",new { states}, new { id });
        }
        public DbArray Query(DbBase db,CloudParamEntity p)
        {
            StringBuilder sb = new StringBuilder();
            // The left joins keep merchants whose setdepot_id or getdepot_id match no depot; their
            // depot names come back null.
            sb.AppendLine("select a.*,b.s_name AS setdepot_name,\r\n    c.s_name as getdepot_name\r\nFROM b_merchant  a\r\nLEFT JOIN dbo.b_depot b ON a.setdepot_id = b.id\r\nLEFT JOIN b_depot c on a.getdepot_id = c.id\r\nWHERE a.s_type = 0");
            // A franchisee user sees only rows whose parentid equals its own Parent_Id; other user
            // types get no parent limit.
            if (p.UserType==EnumUserType.加盟商)
            {
                sb.AppendLine(" and a.parentid = @parentid");
            }
            if (p.CheckParameter("states"))
            {
                sb.AppendLine(" and a.states=@filter_states");
            }
            if (p.CheckParameter("filter_type"))
            {
                sb.AppendLine(" and a.m_type=@filter_type");
            }
            if (p.CheckParameter("filter_search_text"))
            {
                // An empty search string adds no condition, so every row passing the other filters
                // is returned. Otherwise a match in any of the five columns keeps the row.
                if (p.Get("filter_search_text").Value != "")
                {
                    sb.AppendLine(" and (a.merchantid like '%'+@filter_search_text+'%' \r\nor a.helpid like '%'+@filter_search_text+'%' \r\nor a.s_name like '%'+@filter_search_text+'%' \r\nor a.st_lx_name like '%'+@filter_search_text+'%' \r\nor a.st_phone like '%'+@filter_search_text+'%')");
                }
            }
            sb.AppendLine("order by a.m_type,a.merchantid;");
            return db.Query(sb.ToString(), new
            {
                filter_states = p.Get("states").ToInt32(),
                filter_type = p.Get("filter_type").ToInt32(),
                filter_search_text = p.Get("filter_search_text").Value,
                parentid=p.Parent_Id
            });
        }
        public DbArray QuerySub(DbBase db,CloudParamEntity p)
        {
            StringBuilder sb = new StringBuilder();
            // The parent comes from the id parameter, so the rows returned are the s_type 1
            // entries filed under that merchant.
            sb.AppendLine("select * from b_merchant where s_type=1 \r\nand parentid=@parentid");
            if (p.CheckParameter("states"))
            {
                sb.AppendLine(" and states=@filter_states");
            }
            sb.AppendLine("order by m_type,merchantid;");
            return db.Query(sb.ToString(), new
            {
                parentid=p.Get("id").Value,
                filter_states = p.Get("states").ToInt32()
            });
        }

        /// <summary>
        /// Sets every depot whose merchant_id is the merchant id to state -1. The v argument does not
        /// affect the update.
        /// </summary>
        public void updatedptStates(DbBase db,int v,string id)
        {
            db.Update("b_depot",new { states=-1 },new { merchant_id=id});
        }
    }
}
