/*
 * Data access for style boxes: a header row in u_stylebox and its item lines in u_styleboxsub,
 * where each line's code holds the header id. Headers are paged with optional filters, numbered by
 * getBoxid, created with add and changed with edit. Lines added through addSub also raise the
 * header's znums total. editSub and delSub leave that total alone, and refreshSummary recomputes
 * it from the lines. del removes a box's lines before the header itself.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System.Linq;
using System.Text;

namespace GARLAVEX.Archives.DataAccess
{
    public class DAStyleBox
    {
        /// <summary>
        /// Each filter is appended only when its parameter is present, after the constant 1=1
        /// condition so every clause can start with and. All four values are bound on every call,
        /// whether their filter is active or not. The box id filter is a substring match.
        /// </summary>
        public DbPageTable pageQuery(DbBase db, DbPageTable pg, CloudParamEntity p)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(@"SELECT a.*,b.prn_name,b.prn_date,b.prn_count,
    d1.s_name as setdepot_name,d2.s_name as depot_name
FROM u_stylebox a
left join s_print_info b on a.id = b.code
left join b_depot d1 on a.setdepot_id = d1.id
left join b_depot d2 on a.depot_id = d2.id
where 1=1");
            if (p.CheckParameter("filter_crdate"))
            {
                sb.AppendLine("and a.cr_date between @filter_begdate and @filter_enddate");
            }

            if (p.CheckParameter("filter_boxid"))
            {
                sb.AppendLine("and a.boxid like '%'+@filter_boxid+'%'");
            }

            if (p.CheckParameter("filter_states"))
            {
                sb.AppendLine(" and a.states = @filter_states");
            }

            pg.Sql = sb.ToString();
            // Handed to the paging call as its PrimaryKey, in the form of an ordering on cr_date
            // descending.
            pg.PrimaryKey = "cr_date desc";

            return db.PageQuery(pg, new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value, filter_boxid = p.Get("filter_boxid").Value,filter_states=p.Get("filter_states").Value });
        }

        /// <summary>
        /// Returns the prefix followed by a running number one above the highest last-five-digit
        /// suffix among boxes sharing that prefix, for example prefix "A" with max suffix 00041
        /// gives "A00042".
        /// </summary>
        public string getBoxid(DbBase db,string boxid)
        {
            // With no box under the prefix, MAX gives NULL, ISNULL turns it into 0 and the result
            // is 00001. LTRIM turns the number into text so it can be left-padded with zeros and
            // cut to five characters. A maximum of 99999 becomes 100000, whose last five
            // characters are 00000.
            string sql = @"SELECT RIGHT('000000'+LTRIM(ISNULL(MAX(RIGHT(boxid,5)),0)+1),5) as maxid
FROM dbo.u_stylebox 
WHERE boxid LIKE @boxid+'%'";
            DbObject q = db.QueryItem(sql, new { boxid = boxid });
            return boxid + q.GetString("maxid");
        }

        /// <summary>
        /// Returns every line of one box, matched through the line's code.
        /// </summary>
        public DbArray getSub(DbBase db,string  box_id)
        {

            string sql = "select * from u_styleboxsub where code = @code";

            return db.Query(sql, new { code = box_id });
        }
        public void add(DbBase db, object data)
        {
            db.Insert("u_stylebox", data);
        }

        public void addSub(DbBase db,DbObject obj)
        {
            // The MERGE adds nums to an existing line with the same code and clothing_id, or
            // inserts a new line, so the same item posted twice gives one line with the summed
            // quantity. The UPDATE that follows adds the same nums to the header's znums in both
            // cases, with NULLs counting as 0.
            string sql = @"MERGE INTO dbo.u_styleboxsub AS aa
USING
(
	SELECT @id AS id,
		@code AS code,
		@clothing_id AS clothing_id,
		@nums AS nums
	) AS bb ON aa.code = bb.code AND aa.clothing_id = bb.clothing_id
WHEN MATCHED THEN UPDATE SET aa.nums = ISNULL(aa.nums,0)+ISNULL(bb.nums,0)
WHEN NOT MATCHED THEN INSERT(id,code,clothing_id,nums)
VALUES(bb.id,bb.code,bb.clothing_id,bb.nums);

update a
set a.znums = isnull(a.znums,0)+isnull(@nums,0)
from u_stylebox a
where a.id = @code;
";

            db.Execute(sql, obj);

        }

        public void refreshSummary(DbBase db, string code)
        {
            // Sums the quantities of the box's lines and writes that total back to the header
            // through edit, bringing znums in line after editSub or delSub.
            DbObject q = db.QueryItem("select sum(nums) as znums from u_styleboxsub where code = @code", new { code = code });
            edit(db, new { znums = q.GetInt32("znums") }, new { id = code });
        }

        public void del(DbBase db, string id)
        {
            // Lines go first, then the header row they reference through code.
            db.Delete("u_styleboxsub", new { code = id });
            db.Delete("u_stylebox", new { id = id });
        }

        public void editSub(DbBase db,DbObject obj)
        {
            string sql = @"update
u_styleboxsub 
set nums = @nums
where id = @id";
            // Sets the quantity outright rather than adding to it, and leaves the header's znums
            // unchanged.
            db.Execute(sql, new { nums = obj.GetInt32("nums"), id = obj.GetString("id") });
        }

        public void edit(DbFactory db,object data,object where)
        {
            db.Update("u_stylebox", data, where);
        }

        public void delSub(DbBase db,string id)
        {
            db.Delete("u_styleboxsub", new { id = id });
        }


        //是否已经生成调匹装箱单
        public bool existsczbox(DbFactory db,string id)
        {
            // True when a u_tmbox row with czbox_use set to 1 points to this box through czbox_id.
            string sql = @"select 1 from u_tmbox where czbox_use=1 and czbox_id = @id";
            return db.ExistsSql(sql, new { id = id });
        }

        public bool existsSub(DbFactory db,string id)
        {
            // True when the box has at least one line.
            string sql = @"select 1 from u_styleboxsub t1 where t1.code = @id";

            return db.ExistsSql(sql, new { id = id });
        }

        public DbObject getItem(DbBase db,string id)
        {
            string sql = "select * from u_stylebox where id = @id";

            return db.QueryItem(sql, new { id = id });
        }

    }
}
