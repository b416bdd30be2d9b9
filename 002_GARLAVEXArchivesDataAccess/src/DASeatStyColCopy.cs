/*
 * Copies the location setup of a source warehouse (ydepot_id) to a target warehouse (mdepot_id):
 * the b_seat locations, the style and style-colour rows with their default location, and the
 * per-location quantity lines under those rows. A replacing copy clears the target with
 * DelSeatColor and then DelSeat, and inserts with AddSeat, AddSeatStyle and AddSeatStyleColor. A
 * merging copy keeps what the target has and uses AddcopySeat and the AddcopySeatStyle methods.
 * The get...Sub queries return source lines remapped to target ids, and the object-based Add
 * methods insert rows. The remapping pairs rows by seatid and style_id (plus color_id), so target
 * locations and style rows must exist before those queries run.
 */
namespace GARLAVEX.Archives.DataAccess
{
    using Cloud.Public;
    using Cloud.Public.Entity;
    using System.Text;

    /// <summary>
    /// Holds no state; each method builds its SQL and runs it on the DbBase it is given, so the
    /// caller decides which statements run together.
    /// </summary>
    public class DASeatStyColCopy
    {
        /// <summary>
        /// Lists the depots that own at least one location and pass the depot filter from
        /// p.GetDepot, which is placed as the body of the EXISTS clause.
        /// </summary>
        public object GetCopySourceDepot(DbBase db, CloudParamEntity p)
        {
            StringBuilder sqlInfo = new StringBuilder();
            // The inner join yields one row per location, and GROUP BY folds them back to one row
            // per depot; a depot with three locations gives three joined rows and one result row.
            sqlInfo.AppendFormat(@"SELECT b.id as depot_id,b.depotid,b.s_name AS depot_name,b.helpid 
                                FROM dbo.b_seat a INNER JOIN dbo.b_depot b ON a.depot_id=b.id
                                WHERE exists({0})
                                GROUP BY b.id,b.depotid,b.s_name,b.helpid 
                                ORDER BY b.depotid;",
                                  p.GetDepot(1,"b.id"));
            return db.Query(sqlInfo.ToString());
        }

        /// <summary>
        /// Same depot filter as GetCopySourceDepot but with no join to b_seat, so depots without
        /// any locations can be chosen as targets.
        /// </summary>
        public object GetCopyTargetDepot(DbBase db, CloudParamEntity p)
        {
            StringBuilder sqlInfo = new StringBuilder();
            sqlInfo.AppendFormat(@"select id as depot_id,depotid,s_name AS depot_name,helpid from b_depot a where   exists({0})
                ORDER BY a.depotid",
                                  p.GetDepot(1,"a.id"));
            return db.Query(sqlInfo.ToString());
        }

        /// <summary>
        /// Clears the target's lines, style rows and locations in that order; the lines go first
        /// because the subquery finds them through the target's b_seat and b_seatstyle rows, which
        /// the next two statements remove.
        /// </summary>
        public void DelSeat(DbBase db, CloudParamEntity p, string ydepot_id, string mdepot_id)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // A line is deleted only when both its seat_id is a target location and its code is a
            // target style row.
            builder.AppendLine(@"
DELETE b_seatstylesub WHERE id IN(SELECT c.id FROM dbo.b_seat a 
INNER JOIN b_seatstyle b ON a.depot_id=b.depot_id
INNER JOIN b_seatstylesub c ON a.id=c.seat_id AND b.id=c.code
WHERE a.depot_id=@mdepot_id);
DELETE dbo.b_seatstyle WHERE depot_id=@mdepot_id;
DELETE dbo.b_seat WHERE depot_id=@mdepot_id;
");
            builder.Execute(new
            {
                ydepot_id = ydepot_id,
                mdepot_id = mdepot_id,
                username = p.UserName
            });
        }

        /// <summary>
        /// Same clearing as DelSeat, for the style-and-colour tables. It leaves the target's
        /// locations, through which it finds the lines, so it runs before DelSeat, which deletes them.
        /// </summary>
        public void DelSeatColor(DbBase db, CloudParamEntity p, string ydepot_id, string mdepot_id)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            builder.AppendLine(@"
DELETE b_seatstylecsub WHERE id IN(SELECT c.id FROM dbo.b_seat a 
INNER JOIN b_seatstylec b ON a.depot_id=b.depot_id
INNER JOIN b_seatstylecsub c ON a.id=c.seat_id AND b.id=c.code
WHERE a.depot_id=@mdepot_id);
DELETE dbo.b_seatstylec WHERE depot_id=@mdepot_id;
");
            builder.Execute(new
            {
                ydepot_id = ydepot_id,
                mdepot_id = mdepot_id,
                username = p.UserName
            });
        }

        /// <summary>
        /// Replace form: inserts every source location into the target with a new id and state 1.
        /// The ON condition compares only the two parameters, so when the warehouses differ every
        /// source row counts as not matched and is inserted. Run DelSeat first, or
        /// seatid values are duplicated.
        /// </summary>
        public void AddSeat(DbBase db, CloudParamEntity p, string ydepot_id, string mdepot_id)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // When ydepot_id equals mdepot_id the ON clause is true for every row, and with only a
            // WHEN NOT MATCHED branch nothing is inserted, so copying a depot onto itself changes
            // nothing. New rows take states 1, the current time and p.UserName.
            builder.AppendLine(@"
MERGE INTO b_seat AS a
USING
(
	SELECT a.*
	FROM dbo.b_seat a 
	INNER JOIN dbo.b_depot b ON a.depot_id=b.id
	WHERE b.id=@ydepot_id
	) AS b ON @mdepot_id = @ydepot_id
WHEN NOT MATCHED THEN INSERT(id,states,depot_id,seatid,maxnums,cubnums,comment,cr_date,cr_name)
VALUES(dbo.func_newid(),1,@mdepot_id,b.seatid,b.maxnums,b.cubnums,b.comment,GETDATE(),@username);");
            builder.Execute(new
            {
                ydepot_id = ydepot_id,
                mdepot_id = mdepot_id,
                username = p.UserName
            });
        }

        /// <summary>
        /// Inserts each source style row whose style_id the target lacks, so after DelSeat every
        /// source style is copied. defseat_id and defseatnums are copied as they are, so defseat_id
        /// keeps the source location's id; no seatid translation is done here, unlike in
        /// AddcopySeatStyle.
        /// </summary>
        public void AddSeatStyle(DbBase db, CloudParamEntity p, string ydepot_id, string mdepot_id)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            builder.AppendLine(@"
MERGE INTO b_seatstyle AS aa
USING
(
	SELECT * FROM b_seatstyle WHERE depot_id=@ydepot_id
	) AS bb ON aa.depot_id = @mdepot_id AND aa.style_id = bb.style_id
WHEN NOT MATCHED THEN INSERT(id,depot_id,style_id,defseat_id,defseatnums,cr_name,cr_date)
VALUES(dbo.func_newid(),@mdepot_id,bb.style_id,bb.defseat_id,bb.defseatnums,@username,getdate());");
            builder.Execute(new
            {
                ydepot_id = ydepot_id,
                mdepot_id = mdepot_id,
                username = p.UserName
            });
        }
        /// <summary>
        /// Colour-level form of AddSeatStyle: a source row is skipped only when the target already
        /// has the same style_id and color_id pair.
        /// </summary>
        public void AddSeatStyleColor(DbBase db, CloudParamEntity p, string ydepot_id, string mdepot_id)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            builder.AppendLine(@"
MERGE INTO b_seatstylec AS aa
USING
(
	SELECT * FROM b_seatstylec WHERE depot_id=@ydepot_id
	) AS bb ON aa.depot_id = @mdepot_id AND aa.style_id = bb.style_id AND aa.color_id = bb.color_id
WHEN NOT MATCHED THEN INSERT(id,depot_id,style_id,color_id,defseat_id,defseatnums,cr_name,cr_date)
VALUES(dbo.func_newid(),@mdepot_id,bb.style_id,color_id,bb.defseat_id,bb.defseatnums,@username,getdate());");
            builder.Execute(new
            {
                ydepot_id = ydepot_id,
                mdepot_id = mdepot_id,
                username = p.UserName
            });
        }

        /// <summary>
        /// Returns every location row of the given depot.
        /// </summary>
        public DbArray getSeat(DbBase db, string ydepot_id)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            builder.AppendLine(@"SELECT * FROM dbo.b_seat WHERE depot_id=@ydepot_id");
            return db.Query(builder.Sql.ToString(),
                            new
                            {
                                ydepot_id = ydepot_id
                            });
        }

        /// <summary>
        /// Returns the depot's style rows whose default location is the given location id.
        /// </summary>
        public DbArray getSeatStyle(DbBase db, string ydepot_id,string defseat_id)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            builder.AppendLine(@"SELECT * FROM b_seatstyle WHERE depot_id=@ydepot_id and defseat_id=@defseat_id");
            return db.Query(builder.Sql.ToString(),
                            new
                            {
                                ydepot_id = ydepot_id,
                                defseat_id = defseat_id

                            });
        }

        /// <summary>
        /// Colour-level form of getSeatStyle, reading b_seatstylec.
        /// </summary>
        public DbArray getSeatStyleColor(DbBase db, string ydepot_id, string defseat_id)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            builder.AppendLine(@"SELECT * FROM b_seatstylec WHERE depot_id=@ydepot_id and defseat_id=@defseat_id");
            return db.Query(builder.Sql.ToString(),
                            new
                            {
                                ydepot_id = ydepot_id,
                                defseat_id = defseat_id
                            });
        }

        /// <summary>
        /// Remaps source style lines onto target ids. table1 pairs each target location with the
        /// source location of the same seatid. The derived table pairs each target style row with
        /// the source row of the same style_id. Joining them on old_depotid, which is always
        /// ydepot_id, crosses every location pair with every style pair. The inner join then keeps
        /// only pairs that have a source line. Example: source location seatid A with style row X
        /// holding seatnums 5 gives one row with the target's A id, the target's X id and 5.
        /// </summary>
        public DbArray getSeatStyleSub(DbBase db, string ydepot_id, string mdepot_id)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // The WHERE on b.depot_id drops rows that found no partner, so both LEFT JOINs act as
            // inner joins. A seatid or style_id that occurs twice in a depot yields one pair per
            // combination.
            builder.AppendLine(@"
with table1 as 
(
    SELECT a.id AS new_id,a.depot_id AS new_depotid,b.id AS old_id,b.depot_id AS old_depotid
FROM dbo.b_seat a
LEFT JOIN dbo.b_seat b ON a.seatid=b.seatid
WHERE a.depot_id=@mdepot_id AND b.depot_id=@ydepot_id
)
select aa.new_id as seat_id,bb.new_id as code,c.seatnums
from table1 aa
left join (
	SELECT a.id AS new_id,a.depot_id AS new_depotid,b.id AS old_id,b.depot_id AS old_depotid
	FROM dbo.b_seatstyle a
	LEFT JOIN dbo.b_seatstyle b ON a.style_id=b.style_id
	WHERE a.depot_id=@mdepot_id AND b.depot_id=@ydepot_id
	) bb on aa.old_depotid=bb.old_depotid
INNER JOIN b_seatstylesub c ON aa.old_id=c.seat_id AND bb.old_id=c.code;
");
            return db.Query(builder.Sql.ToString(),
                            new
                            {
                                ydepot_id = ydepot_id,
                                mdepot_id = mdepot_id
                            });
        }

        /// <summary>
        /// Colour-level form of getSeatStyleSub: style rows pair on style_id and color_id, and the
        /// lines come from b_seatstylecsub.
        /// </summary>
        public DbArray getSeatStyleColorSub(DbBase db, string ydepot_id, string mdepot_id)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            builder.AppendLine(@"
with table1 as 
(
    SELECT a.id AS new_id,a.depot_id AS new_depotid,b.id AS old_id,b.depot_id AS old_depotid
FROM dbo.b_seat a
LEFT JOIN dbo.b_seat b ON a.seatid=b.seatid
WHERE a.depot_id=@mdepot_id AND b.depot_id=@ydepot_id
)
select aa.new_id as seat_id,bb.new_id as code,c.seatnums
from table1 aa
left join (
	SELECT a.id AS new_id,a.depot_id AS new_depotid,b.id AS old_id,b.depot_id AS old_depotid
	FROM dbo.b_seatstylec a
	LEFT JOIN dbo.b_seatstylec b ON a.style_id=b.style_id AND a.color_id = b.color_id
	WHERE a.depot_id=@mdepot_id AND b.depot_id=@ydepot_id
	) bb on aa.old_depotid=bb.old_depotid
INNER JOIN b_seatstylecsub c ON aa.old_id=c.seat_id AND bb.old_id=c.code;
");
            return db.Query(builder.Sql.ToString(),
                            new
                            {
                                ydepot_id = ydepot_id,
                                mdepot_id = mdepot_id
                            });
        }

        /// <summary>
        /// Inserts one row into b_seat from the given object; the column mapping is left to
        /// DbBase.Insert.
        /// </summary>
        public void AddSeat(DbBase db, object data)
        {
            db.Insert("b_seat", data);
        }

        public void AddSeatStyle(DbBase db, object data)
        {
            db.Insert("b_seatstyle", data);
        }

        public void AddSeatStyleColor(DbBase db, object data)
        {
            db.Insert("b_seatstylec", data);
        }

        /// <summary>
        /// Inserts a location quantity line, such as a row produced by getSeatStyleSub, into
        /// b_seatstylesub.
        /// </summary>
        public void AddSeatStyleSub(DbBase db, object data)
        {
            db.Insert("b_seatstylesub", data);
        }

        public void AddSeatStyleColorSub(DbBase db, object data)
        {
            db.Insert("b_seatstylecsub", data);
        }

        /// <summary>
        /// Merging form of AddSeat: the NOT IN filter leaves out source locations whose seatid the
        /// target already has, so existing target locations stay and only missing seatids are
        /// added. If any target location has a null seatid, NOT IN matches no row and nothing is
        /// inserted.
        /// </summary>
        public void AddcopySeat(DbBase db, CloudParamEntity p, string ydepot_id, string mdepot_id)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            builder.AppendLine(@"
MERGE INTO b_seat AS a
USING
(
	SELECT a.*
	FROM dbo.b_seat a 
	WHERE a.depot_id=@ydepot_id
	AND a.seatid NOT IN
	(
		SELECT seatid FROM dbo.b_seat WHERE depot_id=@mdepot_id
	) 
) AS b ON @mdepot_id = @ydepot_id
WHEN NOT MATCHED THEN INSERT(id,states,depot_id,seatid,maxnums,cubnums,comment,cr_date,cr_name)
VALUES(dbo.func_newid(),1,@mdepot_id,b.seatid,b.maxnums,b.cubnums,b.comment,GETDATE(),@username);");
            builder.Execute(new
            {
                ydepot_id = ydepot_id,
                mdepot_id = mdepot_id,
                username = p.UserName
            });
        }

        /// <summary>
        /// Fills only the target style rows whose defseat_id is null or 0 and whose style also has
        /// a non-zero default location in the source. Rows in the target that already have a
        /// location are never overwritten. The new value is the target's location with the seatid
        /// of the source's default.
        /// </summary>
        public void AddcopySeatStyle(DbBase db, CloudParamEntity p, string ydepot_id, string mdepot_id)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // #Temp1 is dropped first if present so SELECT INTO does not fail when the session
            // already holds it, for example after AddcopySeatStyleColor. Only a WHEN MATCHED
            // branch exists, so styles missing from the target get no rows. The scalar subquery
            // gives null when the target has no location with the source default's seatid, so
            // AddcopySeat should run first. It raises an error if two target locations share that
            // seatid.
            builder.AppendLine(@"
IF OBJECT_ID('tempdb..#Temp1') <> 0 DROP TABLE #Temp1;
SELECT * 
INTO #Temp1
FROM b_seatstyle a WHERE depot_id=@mdepot_id
AND EXISTS (SELECT style_id
FROM dbo.b_seatstyle 
WHERE depot_id=@ydepot_id AND style_id=a.style_id AND ISNULL(defseat_id,0) <>0);

MERGE INTO b_seatstyle AS aa
USING
(
SELECT * FROM b_seatstyle a WHERE depot_id=@ydepot_id
AND EXISTS (SELECT * FROM #Temp1 b WHERE ISNULL(b.defseat_id,0) =0 AND  b.style_id=a.style_id)
	) AS bb 
ON aa.depot_id = @mdepot_id AND aa.style_id = bb.style_id
WHEN MATCHED THEN 
    UPDATE  
    SET aa.defseat_id = (SELECT t.id FROM dbo.b_seat s,dbo.b_seat t WHERE s.id = bb.defseat_id AND t.depot_id = @mdepot_id AND t.seatid = s.seatid);");
            builder.Execute(new
            {
                ydepot_id = ydepot_id,
                mdepot_id = mdepot_id,
                username = p.UserName
            });
        }

        /// <summary>
        /// Colour-level counterpart of AddcopySeatStyle. A row matches on both style_id and
        /// color_id, and only target rows with an empty default location are updated, with the
        /// target's location of the same seatid.
        /// </summary>
        public void AddcopySeatStyleColor(DbBase db, CloudParamEntity p, string ydepot_id, string mdepot_id)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // Reuses the temporary table name #Temp1, dropping it first, so this method and
            // AddcopySeatStyle can run one after the other on the same session. As there, null
            // comes back when no target location has the matching seatid.
            builder.AppendLine(@"
IF OBJECT_ID('tempdb..#Temp1') <> 0 DROP TABLE #Temp1;
SELECT * 
INTO #Temp1
FROM b_seatstylec a WHERE depot_id=@mdepot_id
AND EXISTS (SELECT style_id,color_id
FROM dbo.b_seatstylec 
WHERE depot_id=@ydepot_id AND style_id=a.style_id and color_id=a.color_id AND ISNULL(defseat_id,0) <>0);

MERGE INTO b_seatstylec AS aa
USING
(
SELECT * FROM b_seatstylec a WHERE depot_id=@ydepot_id
AND EXISTS (SELECT * FROM #Temp1 b WHERE ISNULL(b.defseat_id,0) =0 AND  b.style_id=a.style_id AND b.color_id=a.color_id)
	) AS bb 
ON aa.depot_id = @mdepot_id AND aa.style_id = bb.style_id AND aa.color_id=bb.color_id
WHEN MATCHED THEN 
    UPDATE  
    SET aa.defseat_id = (SELECT t.id FROM dbo.b_seat s,dbo.b_seat t WHERE s.id = bb.defseat_id AND t.depot_id = @mdepot_id AND t.seatid = s.seatid);");
            builder.Execute(new
            {
                ydepot_id = ydepot_id,
                mdepot_id = mdepot_id,
                username = p.UserName
            });
        }

        /// <summary>
        /// Same remapping as getSeatStyleSub, except that target style rows which already have any
        /// line in b_seatstylesub are left out. A style row that has lines keeps them, and one
        /// without lines receives all of the source's remapped lines.
        /// </summary>
        public DbArray getcopySeatStyleSub(DbBase db, string ydepot_id, string mdepot_id)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            builder.AppendLine(@"
with table1 as 
(
    SELECT a.id AS new_id,a.depot_id AS new_depotid,b.id AS old_id,b.depot_id AS old_depotid
FROM dbo.b_seat a
LEFT JOIN dbo.b_seat b ON a.seatid=b.seatid
WHERE a.depot_id=@mdepot_id AND b.depot_id=@ydepot_id
)
select aa.new_id as seat_id,bb.new_id as code,c.seatnums
from table1 aa
left join (
	SELECT a.id AS new_id,a.depot_id AS new_depotid,b.id AS old_id,b.depot_id AS old_depotid
	FROM dbo.b_seatstyle a
	LEFT JOIN dbo.b_seatstyle b ON a.style_id=b.style_id
	WHERE a.depot_id=@mdepot_id AND b.depot_id=@ydepot_id
    AND NOT EXISTS
	(
		SELECT code
		FROM dbo.b_seatstylesub 
		WHERE code=a.id
	)
) bb on aa.old_depotid=bb.old_depotid
INNER JOIN b_seatstylesub c ON aa.old_id=c.seat_id AND bb.old_id=c.code;
");
            return db.Query(builder.Sql.ToString(),
                            new
                            {
                                ydepot_id = ydepot_id,
                                mdepot_id = mdepot_id
                            });

        }
        /// <summary>
        /// Colour-level form of getcopySeatStyleSub: target style-colour rows that already have
        /// lines in b_seatstylecsub are skipped, and pairs match on style_id and color_id.
        /// </summary>
        public DbArray getcopySeatStyleColorSub(DbBase db, string ydepot_id, string mdepot_id)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            builder.AppendLine(@"
with table1 as 
(
    SELECT a.id AS new_id,a.depot_id AS new_depotid,b.id AS old_id,b.depot_id AS old_depotid
FROM dbo.b_seat a
LEFT JOIN dbo.b_seat b ON a.seatid=b.seatid
WHERE a.depot_id=@mdepot_id AND b.depot_id=@ydepot_id
)
select aa.new_id as seat_id,bb.new_id as code,c.seatnums
from table1 aa
left join (
	SELECT a.id AS new_id,a.depot_id AS new_depotid,b.id AS old_id,b.depot_id AS old_depotid
	FROM dbo.b_seatstylec a
	LEFT JOIN dbo.b_seatstylec b ON a.style_id=b.style_id and a.color_id=b.color_id
	WHERE a.depot_id=@mdepot_id AND b.depot_id=@ydepot_id
    AND NOT EXISTS
	(
		SELECT code
		FROM dbo.b_seatstylecsub 
		WHERE code=a.id
	)
) bb on aa.old_depotid=bb.old_depotid
INNER JOIN b_seatstylecsub c ON aa.old_id=c.seat_id AND bb.old_id=c.code;
");
            return db.Query(builder.Sql.ToString(),
                            new
                            {
                                ydepot_id = ydepot_id,
                                mdepot_id = mdepot_id
                            });

        }
    }
}
