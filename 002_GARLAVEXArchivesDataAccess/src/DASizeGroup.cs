/*
 * Reads and writes size-group data across two tables. b_sizegroup holds one row per group, with
 * name, code, states and showorder. b_sizegroups links a group to b_size rows and carries pm_nums
 * and size_help, and its code column is matched against the group argument each method calls id.
 * Each method runs one statement through the db object it is given. Callers combine the methods,
 * for example CheckData before Add or Edit, and DelSize alongside Del.
 */
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace GARLAVEX.Archives.DataAccess
{
    [ApiAttr("尺码组数据处理")]
    public class DASizeGroup
    {
        /// <summary>
        /// 获取尺码组的尺码列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public  string GetSizeList(DbBase db, string id)
        {
            // Lists every active size (a.states=1), not just the group's members; states is 1 when
            // a link row exists for this group and -1 otherwise. Linked sizes sort first, then by
            // showorder and sizeid. For example, with active S, M and L where only M is linked,
            // the order is M(1), then S(-1) and L(-1).
            string sql = @"SELECT a.id,CASE WHEN b.id IS NULL THEN -1 ELSE 1 END AS states,
	a.sizeid,a.sizename,a.showorder,a.comment,b.pm_nums,b.size_help
FROM b_size a
LEFT JOIN dbo.b_sizegroups b ON a.id=b.size_id AND b.code=@id
WHERE a.states=1
ORDER BY CASE WHEN b.id IS NULL then 1 else 0 end, a.showorder,a.sizeid
";
            // The table from QueryTable is handed back as a JSON string rather than a DbArray.
            return JsonHelper.ModelToJson(db.QueryTable(sql, new { id = id }));
        }

        /// <summary>
        /// 通过尺码组明查询尺码
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public DbArray GetSizeArray(DbFactory db, string id)
        {
            // The inner join keeps only active sizes linked to this group, unlike GetSizeList.
            string sql = @"SELECT a.sizeid,a.sizename,a.showorder
FROM b_size a
INNER JOIN dbo.b_sizegroups b ON a.id=b.size_id AND b.code=@id
WHERE a.states=1
ORDER BY a.showorder,a.sizeid
";
            return db.Query(sql, new { id = id });
        }

        /// <summary>
        /// 增加或者修改尺码组的尺码关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="data"></param>
        /// <param name="states"></param>
        /// <param name="p"></param>
        public void UpdateStates(DbBase db, object data, int states, object p)
        {
            // -1 deletes link rows matching p, 1 inserts data, and -3 updates rows matching p with
            // data; any other value does nothing and raises no error.
            if (states == -1)
            {
                db.Delete("b_sizegroups", p);
            }
            else if (states == 1)
            {
                db.Insert("b_sizegroups", data);
            }
            else if (states == -3)
            {
                db.Update("b_sizegroups", data, p);
            }
        }

        /// <summary>
        /// 检查尺码组的名称和编号是否重复
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="code"></param>
        public void CheckData(DbBase db, string id, string name, string code)
        {
            // id<>@id leaves out the group's own row, so an edit that keeps its name passes. The
            // name is checked before the code, so when both repeat, only the name message is
            // thrown.
            if (db.ExistsSql("select 1 from b_sizegroup where id<>@id and name=@name", new { id = id, name = name }))
            {
                throw new ResultException("尺码组名称不能重复！");
            }
            if (db.ExistsSql("select 1 from b_sizegroup where id<>@id and code=@code", new { id = id, code = code }))
            {
                throw new ResultException("尺码组编号不能重复！");
            }
        }


        /// <summary>
        /// 检查辅助尺寸在尺码组是否出现过
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <param name="size_help"></param>
        /// <param name="size_id"></param>
        /// <returns></returns>
        public DbArray getSizeHelpList(DbBase db, string id, string size_help, string size_id)
        {
            // Finds other sizes in the same group already using this size_help; size_id<>@size_id
            // excludes the size being saved. Because null or empty size_help rows are filtered
            // out, an empty size_help argument always returns no rows.
            string sql = @"SELECT * 
FROM dbo.b_sizegroups a
WHERE a.code = @id and a.size_help = @size_help and a.size_id <> @size_id
	AND ISNULL(a.size_help,'') <> ''";
            return db.Query(sql, new { id = id, size_help = size_help, size_id = size_id });
        }

        /// <summary>
        /// 增加尺码组的主表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="data"></param>
        public void Add(DbBase db, object data)
        {
            db.Insert("b_sizegroup", data);
        }

        /// <summary>
        /// 修改尺码组的主表数据信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="data"></param>
        /// <param name="id"></param>
        public void Edit(DbBase db, object data, string id)
        {
            db.Update("b_sizegroup", data, new { id = id });
        }

        /// <summary>
        /// 删除尺码组的附表信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        public void DelSize(DbBase db, string id)
        {
            // Removes every link row for the group; the main row is left for Del, which matches
            // b_sizegroup.id instead of code.
            db.Execute("delete from b_sizegroups where code=@id", new { id = id });
        }

        /// <summary>
        /// 删除尺码组的主表信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        public void Del(DbBase db, string id)
        {
            db.Execute("delete from b_sizegroup where id=@id", new { id = id });
        }

        /// <summary>
        /// 修改尺码组的状态
        /// </summary>
        /// <param name="db"></param>
        /// <param name="states"></param>
        /// <param name="id"></param>
        public void UpdateGroupStates(DbBase db, int states, string id)
        {
            db.Update("b_sizegroup", new { states = states }, new { id = id });
        }

        /// <summary>
        /// 查询尺码组
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbArray PageQuery(DbBase db, CloudParamEntity p)
        {
            StringBuilder sb = new StringBuilder();
            // A filter_states of -2 turns the state filter off; any other value must equal states
            // exactly, e.g. 1 returns only groups with states=1.
            sb.AppendLine("select * from b_sizegroup where (@filter_states = -2 or states=@filter_states)");

            if (p.CheckParameter("filter_search_text"))
            {
                // The LIKE clause is added only when filter_search_text is present, but the value
                // is still passed in the parameters below either way.
                sb.AppendLine(" and (name like '%'+@filter_search_text+'%' )");
            }

            sb.AppendLine("order by showorder,code");

            return db.Query(sb.ToString(), new
            {
                filter_search_text = p.Get("filter_search_text").Value,
                filter_states = p.Get("filter_states").Value
            });
        }
    }
}
