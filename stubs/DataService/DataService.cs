// Replaces Cloud.DataService.BusinessLogic: the detail lines of a style's storage locations.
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
}
