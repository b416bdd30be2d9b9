/*
 * Handles employee records in b_employe: depot pick lists, paged search, insert, update, delete
 * and state changes, and the next employee code for a depot. A depot transfer takes two calls:
 * EditChangeDepot moves the employee and AddChangeDepotFlow records the move in b_employedpt.
 * WeChat unbinding clears weixin_openid on the employee and, in a separate call, on the linked
 * plat_user row.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Cloud.Public;
using Cloud.Public.Entity;
using System.Text;

namespace GARLAVEX.Archives.DataAccess
{
    public class DAEmploye
    {
        /// <summary>
        /// 取得仓店列表
        /// </summary>
        public DbArray getDepotList(DbBase db, CloudParamEntity p)
        {
            StringBuilder strSelect = new StringBuilder();
            strSelect.Append(@"SELECT a.id,a.depotid,a.s_name 
FROM dbo.b_depot a
WHERE a.states = 1");
            //有传入门店列表时会有值
            if (p.CheckParameter("filter_depot"))
            {
                // The first argument to p.GetDepot is 1 here and 0 in the else branch; its SQL is
                // correlated on a.id inside EXISTS, so only depots it returns remain.
                strSelect.AppendFormat("AND EXISTS({0})", p.GetDepot(1, "a.id"));
            }
            else {
                strSelect.AppendFormat("AND EXISTS({0})", p.GetDepot(0, "a.id"));
            }
            strSelect.AppendLine(" ORDER BY a.depotid");
            return db.Query(strSelect.ToString());
        }
        //新增员工档案
        public void addEmp(DbBase db, object data)
        {
            db.Insert("b_employe", data);
        }
        //验证工号
        public bool ExistsWhere(DbBase db, string id, string code)
        {
            string sql = "select 1 from b_employe where id<>@id and code=@code";
            return db.ExistsSql(sql, new { id = id, code = code });
        }
        public void editEmp(DbBase db, object data, string id)
        {
            db.Update("b_employe", data, new { id = id });
        }          
        public void delItem(DbBase db, string id)
        {
            db.Delete("b_employe", new { id = id });
        }

        public DbPageTable PageQuery(DbBase db, DbPageTable pt, CloudParamEntity p)
        {
            StringBuilder strSelect = new StringBuilder();
            strSelect.Append("select a.*,b.s_name as depot_name,b.depotid from dbo.b_employe a,b_depot b \r\nwhere 1=1 and a.depot_id=b.id");
            // A given filter_depot limits the list to that one depot; otherwise the
            // depot-permission subquery from GetDepot(0) applies.
            if (p.CheckParameter("filter_depot"))
                strSelect.AppendFormat(" AND a.depot_id=@filter_depot");
            else
                strSelect.AppendFormat(" AND EXISTS({0})", p.GetDepot(0, "a.depot_id"));
            if (p.CheckParameter("states"))
                strSelect.AppendLine(" AND a.states=@filter_states");
            // Depot users see only their own depot's employees, and when system parameter P1009026
            // is on, states -3 rows are hidden from them as well.
            if (p.UserType == EnumUserType.Depot)
            {
                strSelect.AppendLine(" and a.depot_id = @filter_user_depot");
                if (p.SystemParams.GetBoolean("P1009026"))
                    strSelect.AppendLine(" and a.states <> -3");
            }

            if (p.CheckParameter("filter_search_text"))
            {
                // An empty search adds no condition, even when the parameter is present.
                if (p.Get("filter_search_text").Value != "")
                {
                    strSelect.AppendLine(" and (a.code like '%'+@filter_search_text+'%' or a.name like '%'+@filter_search_text+'%' or a.helpid like '%'+@filter_search_text+'%' or a.st_phone like '%'+@filter_search_text+'%')");
                }
            }
            pt.Sql = strSelect.ToString();
            pt.PrimaryKey = "depotid,code";
            return db.PageQuery(pt, new
            {
                filter_user_depot = p.Depot_Id,
                filter_depot = p.Get("filter_depot").Value,
                filter_states = p.Get("states").ToInt32(),
                filter_search_text = p.Get("filter_search_text").Value
            });
        }
        /// <summary>
        /// 获取员工工号
        /// </summary>
        public string getEmpCode(DbBase db, string depot_id)
        {
            // Only codes that start with the depot code and are exactly two characters longer
            // count. The last two characters of the greatest such code plus 1 give the next
            // number, or 1 when there are none.
            string sql = @"SELECT a.depotid,ISNULL(MAX(RIGHT(b.code,2)),0) + 1 AS max_code 
FROM b_depot a
LEFT JOIN dbo.b_employe b ON b.code LIKE a.depotid+'%' AND LEN(b.code)=LEN(a.depotid)+2
WHERE a.id = @depot_id
GROUP BY a.depotid";
                
            DbObject obj = db.QueryItem(sql, new { depot_id = depot_id });
            // For example, depot D01 with codes D0101 and D0107 gives max_code 8, padded to D0108;
            // a depot with no employees gives D0101.
            return obj.GetString("depotid") + obj.GetString("max_code").Trim().PadLeft(2, '0');
        }

        public void EditStates(DbBase db, int states, string id)
        {
            db.Update("b_employe", new { states = states }, new { id = id });
        }

        public void CleanEmployeWeiXinOpenBind(DbBase db, string id)
        {
            db.Execute(@"UPDATE a SET a.weixin_openid=NULL FROM b_employe a where a.id=@id",new { id = id });
        }

        public void CleanPaltUserWeiXinOpenBind(DbBase db, string id)
        {
            // Clears the binding on the platform user linked through b_employe.user_id, not on the
            // employee row itself.
            db.Execute(@"UPDATE a SET a.weixin_openid=NULL FROM plat_user a
INNER JOIN b_employe b ON a.id = b.user_id
WHERE b.id = @id",new { id = id });
        }

        public void EditChangeDepot(DbBase db, string depot_id, string id)
        {
            db.Update("b_employe", new { depot_id = depot_id }, new { id = id });
        }

        public void AddChangeDepotFlow(DbBase db, string depot_id, DateTime date, string name, string id)
        {
            // The new b_employedpt row stores the employee id in code, states '0', and the creator
            // name and date passed in.
            db.Execute(@"Insert into b_employedpt(id,states,code,depot_id,cr_name,cr_date)
              select dbo.func_newid(),'0',@id,@depot_id,@name,@date",new { depot_id = depot_id, date = date, name = name,id = id});
        }
    }
}
