/*
 * Manages payment methods. They are read through view_skfs, written to the b_looksub table, and
 * compared with the system list in view_skfs_sys, where a row counts as a system entry when its id
 * equals a system code. query reports a derived state of 2 for system-matched rows that are not
 * -1. initSysSkfs copies missing system entries into b_looksub under code '2001'. refreshShortCut
 * keeps a shortcut unique among code '2001' rows. checkValue throws on duplicates, while
 * existsSysSKFS, getSkfsItem and getsysSkfs return results for the caller to act on.
 */
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace GARLAVEX.Archives.DataAccess
{
    public class DASkfs
    {
        /// <summary>
        /// 查询收款方式
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbArray query(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // bysys is 1 when a.id matches a system code. The returned states becomes 2 when bysys
            // is 1 and the stored state is not -1; otherwise it keeps the stored value. byout
            // comes from the system row when bysys is 1. For example, a system-matched row stored
            // with 1 shows 2, while one stored with -1 stays -1.
            s.AppendLine(@"select a.id,a.states,
	CASE WHEN CAST(CASE WHEN b.code IS NOT NULL THEN 1 ELSE 0 END AS BIT) = 1
		AND a.states <> -1 THEN 2 ELSE a.states END AS states,
	a.code,a.lookid,a.name,a.showorder,
	CAST(CASE WHEN b.code IS NOT NULL THEN 1 ELSE 0 END AS BIT) AS bysys,
	CAST(CASE WHEN b.code IS NOT NULL THEN b.byout ELSE a.byout END AS BIT) AS byout,
	a.value_bit,a.byfcalc,a.comment,a.cr_name,a.cr_date,a.update_name,a.update_date,
	a.by_set2,a.by_set3,a.byfacc,
	a.by_not_vsb,a.by_shortcut
FROM view_skfs a
LEFT JOIN dbo.view_skfs_sys b ON a.id = b.code
where 1=1 
");
            if(p.CheckParameter("filter_states"))
            {
                // A filter of 1 accepts derived states 1 and 2, so active system-matched rows list
                // with the other active ones. Any other value is compared to the derived state
                // exactly, e.g. -1.
                if (p.Get("filter_states").AsInt32 == 1)
                {
                    s.AppendLine(@"and CASE WHEN CAST(CASE WHEN b.code IS NOT NULL THEN 1 ELSE 0 END AS BIT) = 1
		AND a.states <> -1 THEN 2 ELSE a.states END in(1,2)");
                }
                else
                {
                    s.AppendLine(
                        @"and CASE WHEN CAST(CASE WHEN b.code IS NOT NULL THEN 1 ELSE 0 END AS BIT) = 1
		AND a.states <> -1 THEN 2 ELSE a.states END =@filter_states");
                }

            }
            if (p.CheckParameter("filter_search_text"))
            {
                s.AppendLine("and (a.name like '%'+@filter_search_text+'%')");
            }
            s.AppendLine("order by a.showorder,a.lookid,a.name;");

            // filter_states is read through the indexer and filter_search_text through Get; both
            // are passed even when their clauses were not added.
            return db.Query(s.ToSql(), new
            {
                filter_states = p["filter_states"].Value,
                filter_search_text = p.Get("filter_search_text").Value
            });
        }

        /// <summary>
        /// 验证编号或名称是否重复
        /// </summary>
        /// <param name="db"></param>
        /// <param name="obj"></param>
        public void checkValue(DbBase db, DbObject obj)
        {
            // Rejects the row when another row (different id) shares either lookid or name; one
            // message covers both cases.
            string sql = "select 1 from view_skfs where (lookid=@lookid or name = @name) and id<>@id";
            if (db.ExistsSql(sql, new { lookid = obj.GetString("lookid"), name = obj.GetString("name"), id = obj.GetString("id") }))
            {
                throw new ResultException("编号或名称不能重复！");
            }
        }

        /// <summary>
        /// 是否存在相同的系统内置收款方式的名称
        /// </summary>
        /// <param name="db"></param>
        /// <param name="lookid"></param>
        /// <param name="name"></param>
        public bool existsSysSKFS(DbBase db, string lookid, string name)
        {
            // lookid is compared with the system code, or name with the system name; either match
            // returns true.
            return db.ExistsSql("select code from view_skfs_sys where code = @lookid or name = @name", new { lookid = lookid, name = name });
        }

        /// <summary>
        /// 增加收款方式
        /// </summary>
        /// <param name="db"></param>
        /// <param name="data"></param>
        public void add(DbBase db, object data)
        {
            db.Insert("b_looksub", data);
        }

        /// <summary>
        /// 修改收款方式
        /// </summary>
        /// <param name="db"></param>
        /// <param name="data"></param>
        public void edit(DbBase db, object data, string id)
        {
            db.Update("b_looksub", data, new { id = id });
        }

        /// <summary>
        /// 删除收款方式
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        public void del(DbBase db, string id)
        {
            db.Delete("b_looksub", new { id = id });
        }

        /// <summary>
        /// 修改收款方式的状态
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <param name="id"></param>
        public void editStates(DbBase db, object p,string id)
        {
            db.Update("b_looksub", p, new { id = id });
        }

        /// <summary>
        /// 初始化系统的收款方式
        /// </summary>
        /// <param name="db"></param>
        public void initSysSkfs(DbBase db)
        {
            // Each system entry whose name is not yet in view_skfs is inserted with its code as
            // id, lookid and showorder, under code '2001', with states 1, bysys 1 and value_bit 0.
            // The NOT EXISTS check makes repeat runs skip names already present.
            db.Execute(
                @"INSERT INTO dbo.b_looksub(id,states,code,lookid,name,showorder,bysys,cr_date,cr_name,value_bit)
SELECT a.code,1,'2001',a.code,a.name,a.code,1,GETDATE(),'系统初始化',0
FROM view_skfs_sys a
WHERE NOT EXISTS(SELECT 1 FROM dbo.view_skfs t1 WHERE a.name = t1.name)
    --排除内置的收款方式
    --and a.code < 9000
    ;", null);
        }

        /// <summary>
        /// 刷新快捷键
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        public void refreshShortCut(DbBase db, string id)
        {
            // When row @id has a non-empty shortcut, that shortcut is cleared from every other
            // code '2001' row, so the given row keeps it. For example, if A is set to F2 and B
            // already had F2, B becomes empty. If the row is missing or has no shortcut, nothing
            // changes.
            string sql = 
                @"IF EXISTS(SELECT 1 FROM b_looksub WHERE id = @id AND ISNULL(by_shortcut,'')<>'')
BEGIN
	DECLARE @short VARCHAR(10);
	SELECT @short = by_shortcut FROM dbo.b_looksub WHERE id = @id;
	UPDATE a
	SET a.by_shortcut = ''
	FROM b_looksub a
	WHERE a.code = '2001'
        AND a.id <> @id
		AND ISNULL(by_shortcut,'') = @short;
END;";
            db.Execute(sql, new { id = id });
        }


        /// <summary>
        /// 检查收款方式是否存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public DbObject getSkfsItem(DbBase db, string id)
        {
            // Fetches one view_skfs row by id, so callers can look up an existing entry.
            return db.QueryItem(
                @"SELECT * FROM dbo.view_skfs WHERE id = @id",
                new { id = id });
        }

        /// <summary>
        /// 检查系统的收款方式编号
        /// </summary>
        /// <param name="db"></param>
        /// <param name="lookid"></param>
        /// <returns></returns>
        public DbObject getsysSkfs(DbBase db, string lookid)
        {
            // Looks up a system entry by code, using the lookid the caller passes in.
            return db.QueryItem(
                @"select * from view_skfs_sys where code = @lookid",
                new { lookid = lookid });
        }
    }
}
