/*
 * Copies seat setup from one source warehouse into each warehouse in a JSON list of targets, then
 * sends a queue message with the styles held in each target. AddSeatAndStyleSub first deletes the
 * target's seats and seat colours. It then recreates each source seat under a new id, reattaches
 * style and style-colour defaults to that id, and copies the sub rows. AddSeatStyleSub deletes
 * nothing and leaves the seat, style and colour copying to the DASeatStyColCopy Addcopy methods.
 * In both, all writes for all targets share one transaction, and messages are sent only after
 * Commit.
 */
using System.Data;
using System.Text;
using GARLAVEX.Archives.DataAccess;
using System.Linq;

using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.DataAccess;
using Cloud.Public.Entity;

using Cloud.Params.BusinessLogic;
using Cloud.DataService.BusinessLogic;

using Cloud.Public.BusinessLogic.RabbitMQ;


namespace GARLAVEX.Archives.BusinessLogic
{
	[ApiAttr("档案管理-仓库货位拷贝")]
	public class BLSeatStyColCopy : BaseBusiness
	{
		[ApiAttr("archives.seat.yck.copy.get", "获取源仓库列表")]
		public CloudDataEntity GetCopyYDepot()
		{
			var data = new CloudDataEntity();//实体数据

			using (DbBase db = this.self.GetDbBase())
			{
				DASeatStyColCopy da = new DASeatStyColCopy();
				data.Data = da.GetCopySourceDepot(db, this.self.Params).ModelToJson();
			}

			return data;
		}

		[ApiAttr("archives.seat.mdck.copy.get", "获取目标仓库列表")]
		public CloudDataEntity GetCopyMDepot()
		{
			var data = new CloudDataEntity();//实体数据

			using (DbBase db = this.self.GetDbBase())
			{
				DASeatStyColCopy da = new DASeatStyColCopy();
				data.Data = da.GetCopyTargetDepot(db, this.self.Params).ModelToJson();
			}

			return data;
		}

		[ApiAttr("archives.seatstylesub.copy.add", "拷贝仓库货位")]
		public void AddSeatAndStyleSub()
		{

			using (DbBase db = this.self.GetDbBase())
			{

				DASeatStyColCopy dao = new DASeatStyColCopy();

				string depot_idY = this.self.Get("depot_idY").Value;
				// Each element is read for its depot_id. An empty array still opens and commits a
				// transaction and sends no messages.
				DbArray depot_idM = this.self.Get("depot_idM").Value.JsonToDbArray();
				db.BeginTransaction();
				foreach (DbObject s in depot_idM)
				{
					string depot_idMv = s.GetString("depot_id");
					// Seat colours are deleted before seats, the reverse of the insert order.
					dao.DelSeatColor(db, this.self.Params, depot_idY, depot_idMv);
					dao.DelSeat(db, this.self.Params, depot_idY, depot_idMv);


					DbArray arr = dao.getSeat(db, depot_idY);

					foreach (DbObject d in arr)
                    {
						// Each copied seat gets a new id. The style and style-colour defaults
						// below set defseat_id to this new id, not to the source seat's id.
						string uuid = this.self.NewId;
						var tuple = new { id = uuid,states=1, depot_id = depot_idMv, seatid = d.GetString("seatid"), maxnums = d.GetString("maxnums"),
							cubnums = d.GetString("cubnums"), comment = d.GetString("comment"), cr_name = this.self.UserName, cr_date = this.self.GetDate};
						dao.AddSeat(db, tuple);
						// Style defaults are looked up by the source seat's id, so only that
						// seat's rows are copied.
						DbArray styleseat = dao.getSeatStyle(db, depot_idY,d.GetString("id"));
						foreach (DbObject j in styleseat)
						{
							string uuidseatstyle = this.self.NewId;
							var styleseatinsql = new { id = uuidseatstyle, depot_id = depot_idMv, style_id = j.GetString("style_id"), defseat_id = uuid, defseatnums = j.GetString("defseatnums"), cr_name = this.self.UserName, cr_date = this.self.GetDate };
							dao.AddSeatStyle(db, styleseatinsql);
						}
						DbArray styleseatc = dao.getSeatStyleColor(db, depot_idY, d.GetString("id"));
						foreach (DbObject j in styleseatc)
						{
							string uuidseatstylec = this.self.NewId;
							var styleseatcinsql = new { id = uuidseatstylec, depot_id = depot_idMv, style_id = j.GetString("style_id"), color_id = j.GetString("color_id"), defseat_id = uuid, defseatnums = j.GetString("defseatnums"), cr_name = this.self.UserName, cr_date = this.self.GetDate };
							dao.AddSeatStyleColor(db, styleseatcinsql);
						}
					}


					// This runs after the target's seats, styles and colours were inserted in the
					// same transaction, so the query sees them. Each returned row is inserted with
					// a new id and the current user and date.
					DbArray arrseatstylesub = dao.getSeatStyleSub(db, depot_idY, depot_idMv);
					foreach (DbObject item in arrseatstylesub)
					{
						string uuid = this.self.NewId;
						var tuple = new { id = uuid, code = item.GetString("code"), seat_id = item.GetString("seat_id"), seatnums = item.GetString("seatnums"), cr_name = this.self.UserName, cr_date = this.self.GetDate };
						dao.AddSeatStyleSub(db, tuple);
					}
					DbArray arrseatstylecsub = dao.getSeatStyleColorSub(db, depot_idY, depot_idMv);
					foreach (DbObject item in arrseatstylecsub)
					{
						string uuid = this.self.NewId;
						var tuple = new { id = uuid, code = item.GetString("code"), seat_id = item.GetString("seat_id"), seatnums = item.GetString("seatnums"), cr_name = this.self.UserName, cr_date = this.self.GetDate };
						dao.AddSeatStyleColorSub(db, tuple);
					}
				}

				// Commit happens before any message, so an exception during copying sends none,
				// and the queue only hears of committed rows.
				db.Commit();
				foreach (DbObject s in depot_idM)
				{
					string depot_idMv = s.GetString("depot_id");
					// After Commit, style ids for each target are read from both the style and the
					// style-colour tables and sent as two messages of the same producer type.
					DbArray arr = db.Query("select distinct style_id as id from b_seatstyle where depot_id=@depot_id", new { depot_id = depot_idMv });
					DbArray arrc = db.Query("select distinct style_id as id from b_seatstylec where depot_id=@depot_id", new { depot_id = depot_idMv });
					// The request parameters are turned into a CloudParamEntity by a JSON round
					// trip.
					ProducterHelper.SendRabbitMQ(this.self.Params.ModelToJson().JsonToModel<CloudParamEntity>(), EnumProducterType.上下架更新款式条码, "" , arr, "id");
					ProducterHelper.SendRabbitMQ(this.self.Params.ModelToJson().JsonToModel<CloudParamEntity>(), EnumProducterType.上下架更新款式条码, "" , arrc, "id");
				}
			}
		}
		[ApiAttr("archives.seatstylesub.copy.edit", "更新仓库货位")]
		public void AddSeatStyleSub()
		{
			using (DbBase db = this.self.GetDbBase())
			{

				DASeatStyColCopy dao = new DASeatStyColCopy();

				string depot_idY = this.self.Get("depot_idY").Value;
				DbArray depot_idM = this.self.Get("depot_idM").Value.JsonToDbArray();
				db.BeginTransaction();
				foreach (DbObject s in depot_idM)
				{
					string depot_idMv = s.GetString("depot_id");

					// Unlike AddSeatAndStyleSub, nothing in the target is deleted first. These
					// three calls take the source and target ids and copy seats, styles and style
					// colours themselves.
					dao.AddcopySeat(db, this.self.Params, depot_idY, depot_idMv);
					dao.AddcopySeatStyle(db, this.self.Params, depot_idY, depot_idMv);
					dao.AddcopySeatStyleColor(db, this.self.Params, depot_idY, depot_idMv);

					// This runs after the three Addcopy steps in the same transaction, and each
					// row is inserted with a new id.
					DbArray copyarrseatstylesub = dao.getcopySeatStyleSub(db,depot_idY,depot_idMv);
					foreach (DbObject item in copyarrseatstylesub)
					{
						string uuid = this.self.NewId;
						var tuple = new { id = uuid, code = item.GetString("code"), seat_id = item.GetString("seat_id"), seatnums = item.GetString("seatnums"), cr_name = this.self.UserName, cr_date = this.self.GetDate };
						dao.AddSeatStyleSub(db, tuple);
					}
					DbArray copyarrseatstylecsub = dao.getcopySeatStyleColorSub(db, depot_idY, depot_idMv);
					foreach (DbObject item in copyarrseatstylecsub)
					{
						string uuid = this.self.NewId;
						var tuple = new { id = uuid, code = item.GetString("code"), seat_id = item.GetString("seat_id"), seatnums = item.GetString("seatnums"), cr_name = this.self.UserName, cr_date = this.self.GetDate };
						dao.AddSeatStyleColorSub(db,tuple);
					}
				}

				db.Commit();
				// The same after-commit messages as in AddSeatAndStyleSub.
				foreach (DbObject s in depot_idM)
				{
					string depot_idMv = s.GetString("depot_id");
					DbArray arr = db.Query("select distinct style_id as id from b_seatstyle where depot_id=@depot_id", new { depot_id = depot_idMv });
					DbArray arrc = db.Query("select distinct style_id as id from b_seatstylec where depot_id=@depot_id", new { depot_id = depot_idMv });
					ProducterHelper.SendRabbitMQ(this.self.Params.ModelToJson().JsonToModel<CloudParamEntity>(), EnumProducterType.上下架更新款式条码, "", arr, "id");
					ProducterHelper.SendRabbitMQ(this.self.Params.ModelToJson().JsonToModel<CloudParamEntity>(), EnumProducterType.上下架更新款式条码, "", arrc, "id");
				}
			}
		}
		}
}
