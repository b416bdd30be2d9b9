/*
 * Stores warehouse seats (b_seat) per depot and the default seats kept for styles and for
 * style-colour pairs. Styles use b_seatstyle with lines in b_seatstylesub, and style-colour pairs
 * use b_seatstylec with lines in b_seatstylecsub. Most methods are single-table insert, update or
 * delete calls keyed by id; the line tables can also be cleared by code, which is matched against
 * the parent seat-style id passed in. The queries list the depots the user may see, the seats of
 * one depot, and the depots that can be the source or target of a seat copy. They also return
 * paged style or style-colour lists joined with current stock. The two MERGE methods insert
 * missing parent rows and leave existing ones untouched.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System;
using System.Text;
using System.Linq;

namespace GARLAVEX.Archives.DataAccess
{
    /// <summary>
    /// 仓库货位
    /// </summary>
    public class DASeat
    {
        /// <summary>
        /// 检查仓库货位
        /// </summary>
        public bool checkseatid(DbFactory db,string id, string depot_id, string seatid)
        {
            // The id<>@id term skips the seat being edited, so it can keep its own seatid. A true
            // result means another seat in the same depot already uses the code.
            var sql = "select 1 from b_seat where seatid=@seatid and depot_id=@depot_id and id<>@id";
            return db.ExistsSql(sql, new { id, depot_id, seatid });
        }

        public object GetDepot(DbFactory db,CloudParamEntity p)
        {
            StringBuilder sb = new StringBuilder();
            // p.GetDepot builds the subquery placed inside exists, tied to a.id, so only the
            // depots it matches are listed, ordered by depotid.
            sb.AppendFormat("select id as depot_id,depotid,s_name AS depot_name,helpid from b_depot a where exists({0}) order by depotid",p.GetDepot(1,"a.id"));
            return db.Query(sb.ToString());
        }
        public object GetSeat(DbFactory db,string depot_id)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendFormat("SELECT id,states,a.seatid,a.maxnums,a.cubnums,a.comment FROM dbo.b_seat a WHERE a.depot_id=@depot_id order by seatid");
            return db.Query(sql.ToString(), new { depot_id });
        }
        public void CheckData(DbFactory db,string depot_id,string seatid)
        {
            // This throws when a seat with this seatid exists in a different depot; a seat with
            // the same code in the same depot does not trigger it.
            if(db.ExistsSql("select 1 from b_seat where depot_id<>@depot_id and seatid=@seatid", new { depot_id,seatid}))
            {
                throw new ResultException("仓库货位不能重复！");
            }
        }
        public void AddSeat(DbFactory db,object data)
        {
            db.Insert("b_seat",data);
        }
        public void EditSeat(DbFactory db,object data,string id)
        {
            db.Update("b_seat", data, new { id });
        }
        public void DelSeat(DbFactory db,string id)
        {
            db.Delete("b_seat",new { id});
        }
        public void UpdateStates(DbFactory db,int states,string id)
        {
            db.Update("b_seat", new { states }, new { id });
        }
        public object GetCopySourceDepot(DbFactory db,CloudParamEntity p)
        {
            StringBuilder sb = new StringBuilder();
            // Depots that have seats can act as copy sources, each listed once.
            sb.AppendFormat("SELECT DISTINCT b.id AS depot_id,b.depotid,b.s_name AS depot_name,b.helpid FROM dbo.b_seat a INNER JOIN dbo.b_depot b ON a.depot_id=b.id");
            return db.Query(sb.ToString());
        }
        public object GetCopyTargetDepot(DbFactory db,CloudParamEntity p)
        {
            StringBuilder sb = new StringBuilder();
            // A target must pass the depot filter from p.GetDepot and must have no seat at all. So
            // targets never hold seats, while GetCopySourceDepot lists just the depots that do.
            sb.AppendFormat("select depotid,s_name AS depot_name,helpid from b_depot c where exists({0})",p.GetDepot(1,"c.id"));
            sb.AppendLine(" AND NOT EXISTS(SELECT b.depotid, b.s_name AS depot_name, b.helpid\r\nFROM dbo.b_seat a\r\nINNER JOIN dbo.b_depot b ON a.depot_id = b.id WHERE a.depot_id = c.id)");
            return db.Query(sb.ToString());
        }
        public void AddSeatStyle(DbFactory db,object data)
        {
            db.Insert("b_seatstyle",data);
        }
        public void EditSeatStyle(DbFactory db,object data,string id)
        {
            db.Update("b_seatstyle",data,new { id});
        }
        public void DelSeatStyle(DbFactory db,string id)
        {
            db.Delete("b_seatstyle",new { id});
        }
        public void AddSeatStyleSub(DbFactory db,object data)
        {
            db.Insert("b_seatstylesub",data);
        }
        public void EditSeatStyleSub(DbFactory db,object data,string id)
        {
            db.Update("b_seatstylesub",data,new { id});
        }
        public void DelSeatStyleSub(DbFactory db,string id)
        {
            db.Delete("b_seatstylesub",new { id});
        }
        public void DelSeatStyleSubByCode(DbFactory db,string code)
        {
            db.Delete("b_seatstylesub",new { code});
        }
        public void DelSeatStylecSubByCode(DbFactory db,string code)
        {
            db.Delete("b_seatstylecsub",new { code});
        }
        public void AddSeatStyleColor(DbFactory db,object data)
        {
            db.Insert("b_seatstylec",data);
        }
        public void EditSeatStyleColor(DbFactory db,object data,string id)
        {
            db.Update("b_seatstylec",data,new { id});
        }
        public void DelSeatStyleColor(DbFactory db,string id)
        {
            db.Delete("b_seatstylec",new { id});
        }
        public void AddSeatStyleColorSub(DbFactory db,object data)
        {
            db.Insert("b_seatstylecsub",data);
        }
        public void EditSeatStyleColorSub(DbFactory db,object data,string id)
        {
            db.Update("b_seatstylecsub",data,new { id});
        }
        public void DelSeatStyleColorSub(DbFactory db,string id)
        {
            db.Delete("b_seatstylecsub",new { id});
        }

        public DbPageTable getSeatStyle(DbFactory db, DbPageTable pt, string depot_id,CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // Every style is returned whether or not it has a seat-style row in this depot.
            // Without one, id gets a fresh func_newid value and the seat columns come back null.
            // k_num sums the stock of all the style's clothing in the depot and defaults to 0.
            sb.AppendLine("SELECT ISNULL(b.id,dbo.func_newid()) AS id,@depot_id as depot_id,\r\n\ta.id AS style_id,a.styleid,a.s_name AS style_name,ISNULL(d.k_num,0) AS k_num,b.defseat_id,c.seatid,b.defseatnums\t\r\nFROM dbo.b_style a\r\nLEFT JOIN dbo.b_seatstyle b ON a.id = b.style_id AND b.depot_id=@depot_id\r\nLEFT JOIN dbo.b_seat c ON b.defseat_id=c.id\r\nLEFT JOIN (\r\n    SELECT a.depot_id,b.style_id,SUM(a.k_num) AS k_num\r\n    FROM dbo.b_stock a(nolock)\r\n    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id\r\n    GROUP BY a.depot_id,b.style_id\r\n) d ON d.style_id=a.id AND d.depot_id=@depot_id \r\nWHERE 1=1");
            // SetPowerStyle adds the user's style limit on a.id to the builder, so it has to run
            // before ToSql takes the text.
            sb.SetPowerStyle(p,"a.id");
            pt.Sql = sb.ToSql();
            pt.PrimaryKey = "styleid";
            return db.PageQuery(pt, new { depot_id });
        }
        public void delStySeat(DbFactory db, string id, string seat_id)
        {
            // Lines are keyed by code, which here receives the seat-style id, so this removes one
            // seat from one style's list; delStySeatAll clears the whole list.
            string sql = "delete from b_seatstylesub where code=@id and seat_id=@seat_id";
            db.Execute(sql, new { id, seat_id });
        }
        public void delStySeatAll(DbFactory db, string id)
        {
            string sql = "delete from b_seatstylesub where code=@id";
            db.Execute(sql, new { id });
        }
        public bool existsStySeat(DbFactory db, string id)
        {
            string sql = "select 1 from b_seatstyle where id=@id";
            return db.ExistsSql(sql, new { id });
        }
        public DbObject GetSeatStyleArchives(DbFactory db,string id)
        {
            string sql = "select * from b_seatstyle where id=@id";
            return db.QueryItem(sql, new { id });
        }

        public DbObject existStyleSeat(DbFactory db,string depot_id,string style_id)
        {
            var sql = "select id from b_seatstyle where depot_id=@depot_id and style_id=@style_id";
            return db.Single(sql, new { depot_id, style_id });
        }
        public DbObject existStylecSeat(DbFactory db,string depot_id,string style_id,string color_id)
        {
            string sql = "select id from b_seatstylec where depot_id=@depot_id and style_id=@style_id and color_id=@color_id";
            return db.Single(sql, new { depot_id, style_id,color_id});
        }
        public DbArray getSeatStyleSub(DbFactory db, string code)
        {
            string sql = "SELECT a.id,a.code,a.seat_id,b.seatid,a.seatnums\r\nFROM dbo.b_seatstylesub a\r\nINNER JOIN dbo.b_seat b ON a.seat_id = b.id\r\nWHERE a.code=@code\r\nORDER BY b.seatid;";
            return db.Query(sql, new { code });
        }
        public void AddSeatStyleColor2(DbFactory db,CloudParamEntity p, string depot_id)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // The MERGE below reads #sty, so AddPowerStyle on the same builder comes first.
            sb.AddPowerStyle(p);
            // Each distinct style and colour found in b_clothing for the allowed styles gets one
            // b_seatstylec row in the depot, with no default seat. Pairs already present are
            // skipped, so a repeat call adds only new pairs. For example, two styles with three
            // colours each and one existing pair give five inserts.
            sb.AppendLine("MERGE INTO b_seatstylec AS a\r\nUSING\r\n(\r\n\tSELECT a.style_id,a.color_id\r\n\tFROM dbo.b_clothing a,#sty t1\r\n    WHERE a.style_id = t1.id\r\n\tGROUP BY a.style_id,a.color_id\r\n\t) AS b ON a.depot_id = @depot_id AND a.style_id=b.style_id AND a.color_id=b.color_id\r\nWHEN NOT MATCHED THEN INSERT(id,depot_id,style_id,color_id,defseat_id,defseatnums,cr_date,cr_name)\r\nVALUES(dbo.func_id(),@depot_id,b.style_id,b.color_id,NULL,NULL,GETDATE(),@username);");
            sb.Execute(new { depot_id, username = p.UserName });
        }
        public DbPageTable getSeatStyleColorPage(DbFactory db, DbPageTable page, string depot_id)
        {
            // Both the main SQL and the inner join read #sty, which is why byPowerStyle is set for
            // this page.
            page.byPowerStyle = true;
            page.Sql = "SELECT a.*,b.styleid,b.s_name AS style_name,c.colorid,c.colorname AS color_name\r\nFROM dbo.b_seatstylec a,b_style b,dbo.b_color c,#sty t1\r\nWHERE a.depot_id = @depot_id AND a.style_id = b.id AND a.color_id = c.id\r\n\tAND b.id = t1.id";
            page.IsInnerQuery = true;
            // The inner query adds, for each maintable row, the stock total per style and colour
            // in the depot and the code of its default seat. k_num is null where no stock rows
            // exist.
            page.InnerFields = "dd.k_num,tt1.seatid as defseat_name";
            page.InnerSql = "LEFT JOIN (\r\n\tSELECT d1.depot_id,d2.style_id,d2.color_id,SUM(k_num) AS k_num\r\n\tFROM dbo.view_b_stock d1,dbo.b_clothing d2,#sty d3\r\n\tWHERE d1.depot_id = @depot_id AND d1.clothing_id=d2.id AND d2.style_id = d3.id\r\n\tGROUP BY d1.depot_id,d2.style_id,d2.color_id\r\n\t) dd ON maintable.depot_id = dd.depot_id AND maintable.style_id=dd.style_id AND maintable.color_id = dd.color_id\r\nLEFT JOIN b_seat tt1 on maintable.defseat_id = tt1.id";
            page.PrimaryKey = "styleid,colorid";
            return db.PageQuery(page, new { depot_id });
        }
        public void AddSeatStyleSub2(DbFactory db,object data)
        {
            db.Insert("b_seatstylecsub",data);
        }
        public bool existsStyleColorSeat(DbFactory db,object where)
        {
            // top 1 stops at the first match; where must carry code and seat_id.
            string sql = "select top 1 1 from b_seatstylecsub where code = @code and seat_id = @seat_id";
            return db.ExistsSql(sql, where);
        }

        public void AddSeatStyle2(DbFactory db,object where)
        {
            // A row is inserted only when the depot has no row for this style, so the id in where
            // is used only for a new row. where also needs depot_id, style_id and username.
            string sql = "MERGE INTO b_seatstyle AS aa\r\nUSING\r\n(\r\n\tSELECT @id AS id,@depot_id AS depot_id,@style_id AS style_id\r\n\t) AS bb ON aa.depot_id = bb.depot_id AND aa.style_id = bb.style_id\r\nWHEN NOT MATCHED THEN INSERT(id,depot_id,style_id,cr_name,cr_date)\r\nVALUES(bb.id,bb.depot_id,bb.style_id,@username,getdate());";
            db.Execute(sql, where);
        }
    }
}
