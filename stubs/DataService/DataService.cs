// Replaces Cloud.DataService.BusinessLogic: the detail lines of a style's storage locations and of a packing box.
using Cloud.Public;
using Cloud.Public.Entity;

namespace Cloud.DataService.BusinessLogic
{
    /// <summary>A style-location header's seats (b_seatstylesub: code is the header, seat_id the seat).</summary>
    public class DSStyleSeat
    {
        public DSStyleSeat(CloudParamEntity p) { }

        public bool ExistsSeat(DbFactory db, string code, string seatId)
        {
            return db.ExistsSql("select 1 from b_seatstylesub where code = @code and seat_id = @seat_id", new { code, seat_id = seatId });
        }

        public void AddSeatItem(DbFactory db, string code, string seatId)
        {
            db.Execute("insert into b_seatstylesub (id, code, seat_id) values (dbo.func_newid(), @code, @seat_id)", new { code, seat_id = seatId });
        }
    }

    /// <summary>A packing box's lines (u_styleboxsub: code is the box) and its total (u_stylebox.znums).</summary>
    public class DSStyleBox
    {
        public DSStyleBox(CloudParamEntity p) { }

        public void DeleteSub(DbFactory db, string boxId)
        {
            db.Delete("u_styleboxsub", new { code = boxId });
        }

        public void AddSub(DbFactory db, string boxId, string clothingId, int nums)
        {
            db.Execute("insert into u_styleboxsub (id, code, clothing_id, nums) values (dbo.func_newid(), @code, @clothing_id, @nums)", new { code = boxId, clothing_id = clothingId, nums });
        }

        public void UpdateStyleBox(DbFactory db, object data, string boxId)
        {
            db.Update("u_stylebox", data, new { id = boxId });
        }
    }
}
