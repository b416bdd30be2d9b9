/*
 * Exposes request endpoints, each tagged by ApiAttr with a route name, that maintain warehouse
 * seat (storage location) archives and the style and style-color seat assignments attached to
 * them. Every endpoint opens a DbBase from self.GetDbBase inside a using block, reads its input
 * through self (Get, Params, GetDbObject, GetDbArray, UserName, GetDate, NewId), and hands the SQL
 * work to DASeat, DASeatStyColCopy or DSStyleSeat. Query endpoints return a CloudDataEntity whose
 * Data holds JSON; write endpoints return nothing, and duplicate seat numbers are rejected with
 * ResultException. Multi-step writes run between BeginTransaction and Commit, and most style and
 * style-color changes then publish an Upd_StyleSeat message through ProducterHelper.SendRabbitMQ,
 * keyed by the affected style_id.
 */
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using GARLAVEX.Archives.DataAccess;
using Cloud.DataService.BusinessLogic;
using Cloud.Public.BusinessLogic;
using Cloud.Public.BusinessLogic.RabbitMQ;

namespace GARLAVEX.Archives.BusinessLogic
{
    /// <summary>
    /// Each public method is a separate endpoint whose route is the first ApiAttr string. Methods
    /// keep no state between calls; everything comes from the current request through self and from
    /// the database.
    /// </summary>
    [ApiAttr("仓库货位档案业务处理")]
    public class BLSeat : BaseBusiness
    {
        #region 仓库货位
        /// <summary>
        /// 查询选择的仓库
        /// </summary>
        /// <returns></returns>
        [ApiAttr("archives.seat.seldepot.item.get", "查询选择的仓库")]
        public CloudDataEntity GetDepot()
        {
            // The whole request parameter set goes to DASeat.GetDepot, so the filtering of the
            // depot list is decided in the data layer, and the result is serialized with
            // ModelToJson.
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DASeat da = new DASeat();
                result.Data = JsonHelper.ModelToJson(da.GetDepot(db, self.Params));
            }
            return result;
        }

        /// <summary>
        /// 查询选择仓库的货位
        /// </summary>
        /// <returns></returns>
        [ApiAttr("archives.seat.cargo.item.get", "查询选择仓库的货位")]
        public CloudDataEntity GetSeat()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                // depot_id is not validated here; an empty or missing value is passed unchanged to
                // GetSeat.
                string depot_id = self.Get("depot_id").Value;
                DASeat da = new DASeat();
                result.Data = JsonHelper.ModelToJson(da.GetSeat(db, depot_id));
            }
            return result;
        }

        /// <summary>
        /// 添加仓库货位
        /// </summary>
        /// <returns></returns>
        [ApiAttr("archives.seat.item.add", "添加仓库货位")]
        public void AddSeat()
        {
            using (DbBase db = self.GetDbBase())
            {
                DASeat da = new DASeat();
                DbObject dbitem = self.GetDbObject;
                // New seats always start with expired set to 0. Creator and generation time come
                // from the session, not from the client. maxnums, cubnums and comment are read
                // with GetValue, so they keep whatever type and value the request supplied.
                var item = new
                {
                    id = dbitem.GetString("id"),
                    expired = 0,
                    depot_id = dbitem.GetString("depot_id"),
                    seatid = dbitem.GetString("seatid"),
                    maxnums = dbitem.GetValue("maxnums"),
                    cubnums = dbitem.GetValue("cubnums"),
                    comment = dbitem.GetValue("comment"),
                    creator = self.UserName,
                    gentime = self.GetDate
                };
                // Both the row id and the seat number must be non-empty; the same label and error
                // code 301 are used for both checks.
                self.CheckStringParams("仓位编号", dbitem.GetString("id"), true, 301);
                self.CheckStringParams("仓位编号", dbitem.GetString("seatid"), true, 301);
                // checkseatid receives the row id together with the depot and the seat number; a
                // true result means a conflicting seat exists, and the insert is aborted before
                // anything is written.
                if (da.checkseatid(db, item.id, item.depot_id, item.seatid))
                {
                    throw new ResultException("仓位编号不允许重复！");
                }

                // The insert happens only after both string checks and the duplicate check have
                // passed.
                da.AddSeat(db, item);
            }
        }

        /// <summary>
        /// 修改仓库货位
        /// </summary>
        /// <returns></returns>
        [ApiAttr("archives.seat.item.edit", "修改仓库货位")]
        public void EditSeat()
        {
            using (DbBase db = self.GetDbBase())
            {
                DASeat da = new DASeat();
                DbObject dbitem = self.GetDbObject;
                // Only the editable columns are in the update object; id and depot_id are read
                // from the request for the checks and the key, so an edit never moves a seat to
                // another depot.
                var item = new
                {
                    seatid = dbitem.GetString("seatid"),
                    maxnums = dbitem.GetValue("maxnums"),
                    cubnums = dbitem.GetValue("cubnums"),
                    comment = dbitem.GetValue("comment"),
                    creator = self.UserName,
                    gentime = self.GetDate
                };
                self.CheckStringParams("仓位编号", dbitem.GetString("id"), true, 301);
                self.CheckStringParams("仓位编号", dbitem.GetString("seatid"), true, 301);

                // The same duplicate rule as AddSeat, using the depot_id sent with the edit
                // request, which is not itself written.
                if (da.checkseatid(db, dbitem.GetString("id"), dbitem.GetString("depot_id"), item.seatid))
                {
                    throw new ResultException("仓位编号不允许重复！");
                }
                // The row id is passed separately as the key of the row to update.
                da.EditSeat(db, item, dbitem.GetString("id"));
            }
        }

        /// <summary>
        /// 删除仓库货位
        /// </summary>
        /// <returns></returns>
        [ApiAttr("archives.seat.item.del", "删除仓库货位")]
        public void DelSeat()
        {
            using (DbBase db = self.GetDbBase())
            {
                string id = self.Get("id").Value;
                // The id is validated before any DASeat call, so an empty id never reaches the
                // delete.
                self.CheckStringParams("id", id, true, 301);

                DASeat da = new DASeat();
                da.DelSeat(db, id);
            }
        }

        /// <summary>
        /// 更新仓库货位状态
        /// </summary>
        /// <returns></returns>
        [ApiAttr("archives.seat.states.update", "更新仓库货位状态")]
        public void UpdateStates()
        {
            using (DbBase db = self.GetDbBase())
            {
                DASeat da = new DASeat();
                string id = self.Params["id"].Value;
                // states is converted with ToInt32 from the raw parameter, while id is validated
                // on the next step before the write.
                int states = self.Params["states"].ToInt32();
                self.CheckStringParams("仓位id", id, true, 301);

                da.UpdateStates(db, states, id);
            }
        }
        #endregion

        #region 仓位批量处理
        //批量更新仓位状态
        [ApiAttr("archives.seart.batchedit.states.set", "批量更新仓位状态")]
        public void BatchEditStates()
        {
            // The array of rows is read before the connection opens. One states value from the
            // request is applied to every id in it through separate UpdateStates calls, and no
            // transaction is opened here. An empty array performs no update.
            DbArray sublist = self.GetDbArray;
            using (DbBase db = self.GetDbBase())
            {
                int states = self.Get("states").AsInt32;
                DASeat seat = new DASeat();
                foreach (DbObject sub in sublist)
                {
                    seat.UpdateStates(db, states, sub.GetString("id"));
                }
            }
        }


        /// <summary>
        /// 获取源仓库列表
        /// </summary>
        /// <returns></returns>
        [ApiAttr("archives.seat.source.copy.get", "获取源仓库列表")]
        public CloudDataEntity GetCopySourceDepot()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                // The source depot list comes from DASeatStyColCopy, while the target list on the
                // next endpoint comes from DASeat. Both receive the full parameter set.
                result.Data = JsonHelper.ModelToJson(new DASeatStyColCopy().GetCopySourceDepot(db, self.Params));
            }
            return result;
        }

        /// <summary>
        /// 获取目标仓库列表
        /// </summary>
        /// <returns></returns>
        [ApiAttr("archives.seat.target.copy.get", "获取目标仓库列表")]
        public CloudDataEntity GetCopyTargetDepot()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DASeat da = new DASeat();
                // Results are serialized the same way as GetDepot, with ModelToJson over the
                // data-layer result.
                result.Data = JsonHelper.ModelToJson(da.GetCopyTargetDepot(db, self.Params));
            }
            return result;
        }
        #endregion

        #region 款式仓位设置
        /// <summary>
        /// 获取款式仓位明细
        /// </summary>
        /// <returns></returns>
        [ApiAttr("archives.seat.style.sub.get", "获取款式仓位明细")]
        public CloudDataEntity GetSeatStyleSub()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                // code is the id of a style-seat header row. Detail rows in b_seatstylesub refer
                // to their header through their code column, as the style_id lookups further down
                // show.
                string code = self.Get("code").Value;
                self.CheckStringParams("款式编码", code, true, 301);

                DASeat da = new DASeat();
                result.Data = JsonHelper.ModelToJson(da.getSeatStyleSub(db, code));
            }
            return result;
        }

        /// <summary>
        /// 添加仓库货位款式
        /// </summary>
        /// <returns></returns>
        [ApiAttr("archives.seat.style.item.add", "添加仓库货位款式")]
        public void AddSeatStyle()
        {
            using (DbBase db = self.GetDbBase())
            {
                DASeat da = new DASeat();
                DbObject dbitem = self.GetDbObject;
                // defseat_id and defseatnums are read with GetValue and may be absent; creator and
                // gentime come from the session.
                var item = new
                {
                    id = dbitem.GetString("id"),
                    depot_id = dbitem.GetString("depot_id"),
                    style_id = dbitem.GetString("style_id"),
                    defseat_id = dbitem.GetValue("defseat_id"),
                    defseatnums = dbitem.GetValue("defseatnums"),
                    creator = self.UserName,
                    gentime = self.GetDate
                };
                // Only the id is required here; depot_id and style_id are passed on without
                // checks.
                self.CheckStringParams("id", dbitem.GetString("id"), true, 301);

                da.AddSeatStyle(db, item);
            }
        }

        /// <summary>
        /// 分页查询款式仓位设置
        /// </summary>
        /// <returns></returns>
        [ApiAttr("archives.seat.style.page.get", "分页查询款式仓位设置")]
        public CloudDataEntity GetSeatstyle()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DbPageTable table = new DbPageTable();
                // pageindex is converted from the raw parameter, and the page size is left at the
                // DbPageTable default.
                table.PageIndex = self.Get("pageindex").ToInt32();
                string depot_id = self.Get("depot_id").Value;
                self.CheckStringParams("仓库编号", depot_id, true, 301);

                DASeat da = new DASeat();
                // getSeatStyle returns the filled table. RecordCount is copied so the caller can
                // show the total across all pages, not only the current page.
                table = da.getSeatStyle(db, table, depot_id, self.Params);
                result.Data = table.ToJson();
                result.RecordCount = table.RecordCount;
            }
            return result;
        }

        /// <summary>
        /// 修改仓库货位款式
        /// </summary>
        /// <returns></returns>
        [ApiAttr("archives.seat.style.item.edit", "修改仓库货位款式")]
        public void EditSeatStyle()
        {
            using (DbBase db = self.GetDbBase())
            {
                DASeat da = new DASeat();
                DbObject dbitem = self.GetDbObject;
                //控制变量
                string saveoption = SystemParamsHelper.GetParams().GetString("P1002110");

                // saveoption comes from system parameter P1002110 and selects how the detail seat
                // list changes. "覆盖当前仓位" replaces one seat, "覆盖所有仓位" clears the list first, and
                // any other value only adds the seat if it is missing. The header and detail
                // writes below are committed together.
                db.BeginTransaction();

               
                //判断一下是否已存在，如果存在执行编辑，否则执行新增
                if (da.existsStySeat(db, dbitem.GetString("id")))
                {
                    // The existing header is loaded before any delete so that its old default
                    // seat, defseat_id, is still known.
                    var seatstyle = da.GetSeatStyleArchives(db, dbitem.GetString("id"));
                    DSStyleSeat ds = new DSStyleSeat(self.Params);
                    if( saveoption == "覆盖当前仓位")
                    {
                        // Removes the detail row for the old default seat, then adds the requested
                        // seat unless it is already listed. Example: old default A, new seat B,
                        // details A and C, giving C and B.
                        da.delStySeat(db, dbitem.GetString("id"), seatstyle.GetString("defseat_id"));
                        if (!ds.ExistsSeat(db, dbitem.GetString("id"), dbitem.GetString("seat_id")))
                        {
                            ds.AddSeatItem(db, dbitem.GetString("id"), dbitem.GetString("seat_id"));
                        }
                    }else if(saveoption== "覆盖所有仓位")
                    {
                        //删除所有
                        da.delStySeatAll(db, dbitem.GetString("id"));
                        // All detail rows are removed first, so the new seat is added without an
                        // existence check. Example: details A and C with new seat B give B alone.
                        ds.AddSeatItem(db, dbitem.GetString("id"), dbitem.GetString("seat_id"));
                    }else
                    {
                        // Keeps every current detail row and only appends the requested seat.
                        // Example: details A and C with new seat B give A, C and B; if B is
                        // already present nothing changes.
                        if (!ds.ExistsSeat(db, dbitem.GetString("id"), dbitem.GetString("seat_id")))
                        {
                            ds.AddSeatItem(db, dbitem.GetString("id"), dbitem.GetString("seat_id"));
                        }
                    }
                    // The header's default seat is set from the request field seat_id (not
                    // defseat_id), and the update records updator instead of creator.
                    var item = new
                    {
                        defseat_id = dbitem.GetValue("seat_id"),
                        defseatnums = dbitem.GetValue("defseatnums"),
                        gentime = self.GetDate,
                        updator = self.UserName
                    };
                    da.EditSeatStyle(db, item, dbitem.GetString("id"));
                    
                }
                else {
                    // With no existing header, one is created whose default seat is the requested
                    // seat_id.
                    var item = new
                    {
                        id = dbitem.GetString("id"),
                        depot_id = dbitem.GetValue("depot_id"),
                        style_id = dbitem.GetValue("style_id"),
                        defseat_id = dbitem.GetValue("seat_id"),
                        defseatnums = dbitem.GetValue("defseatnums"),
                        gentime = self.GetDate,
                        creator = self.UserName
                    };
                    // The header is inserted before any detail work, so the detail rows written
                    // next already have a header to refer to.
                    da.AddSeatStyle(db, item);
                    DSStyleSeat ds = new DSStyleSeat(self.Params);
                    if (saveoption == "覆盖当前仓位")
                    {
                        // In this branch delStySeat is given the new seat_id itself, so any detail
                        // row for that seat is removed and then added again by the check below.
                        da.delStySeat(db, item.id, dbitem.GetString("seat_id"));
                        if (!ds.ExistsSeat(db, item.id, dbitem.GetString("seat_id")))
                        {
                            ds.AddSeatItem(db, item.id, dbitem.GetString("seat_id"));
                        }
                    }
                    else if (saveoption == "覆盖所有仓位")
                    {
                        //删除所有
                        da.delStySeatAll(db, item.id);
                        // Same as the existing-header case: clear every detail row of this header,
                        // then add the requested seat.
                        ds.AddSeatItem(db, item.id, dbitem.GetString("seat_id"));
                    }
                    else
                    {
                        if (!ds.ExistsSeat(db, item.id, dbitem.GetString("seat_id")))
                        {
                            ds.AddSeatItem(db, item.id, dbitem.GetString("seat_id"));
                        }
                    }
                }
                // Header and detail changes become visible together only here.
                db.Commit();

                // The message is sent only after Commit, so it is never reached if a step above
                // throws. Its payload is the request parameters round-tripped through JSON into a
                // CloudParamEntity, keyed by the style_id from the request body.
                ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson(self.Params)),
                                            EnumProducterType.Upd_StyleSeat,
                                            dbitem.GetString("style_id"),
                                            null,
                                            "id");
            }
        }

        /// <summary>
        /// 删除仓库款式默认仓位
        /// </summary>
        /// <returns></returns>
        [ApiAttr("archives.seat.style.def.del", "删除仓库款式默认仓位")]
        public void DeldefSeatStyle()
        {
            using (DbBase db = self.GetDbBase())
            {
                
                DbObject dbitem = self.GetDbObject;
                string id = dbitem.GetString("id");
                self.CheckStringParams("id", id, true, 301);

                DASeat da = new DASeat();
                // Clears the style's default seat by writing empty strings to both default
                // columns; the detail seat rows are not touched.
                var item = new
                {
                    defseat_id = "",
                    defseatnums = "",
                    gentime = self.GetDate,
                    updator = self.UserName
                };
                da.EditSeatStyle(db, item, id);
            }
        }

        /// <summary>
        /// 修改仓库货位款式-PDA上传使用
        /// </summary>
        /// <returns></returns>
        [ApiAttr("archives.seat.style.item.edit.pda", "修改仓库货位款式-PDA上传使用")]
        public void EditSeatStylePDA()
        {
            using (DbBase db = self.GetDbBase())
            {
                DASeat da = new DASeat();
                // items and subs arrive as JSON strings inside the parameters, and each array is
                // processed only if it is non-null. Everything below runs in one transaction.
                DbArray items = JsonHelper.JsonToDbArray(self.Get("items").Value);
                DbArray subs = JsonHelper.JsonToDbArray(self.Get("subs").Value);

                db.BeginTransaction();

                //批量生成仓位款式存储
                if (items != null)
                {
                    foreach (DbObject dbItem in items)
                    {
                        // Upload replaces data. Any header already held for the same depot and
                        // style, which may have a different id, is removed with its details. Then
                        // any row with the incoming id is removed too. Example: header X exists
                        // for depot D and style S, and Y arrives; X and its details go, Y is
                        // cleared if present, and Y is inserted fresh.
                        DbObject dbbfdata = da.existStyleSeat(db, dbItem.GetString("depot_id"), dbItem.GetString("style_id"));
                        if (dbbfdata != null)
                        {
                            // Details are deleted before their header in both pairs of calls.
                            da.DelSeatStyleSubByCode(db, dbbfdata.GetString("id"));
                            da.DelSeatStyle(db, dbbfdata.GetString("id"));
                        }

                        da.DelSeatStyleSubByCode(db, dbItem.GetString("id"));
                        da.DelSeatStyle(db, dbItem.GetString("id"));

                        var item = new
                        {
                            id = dbItem.GetString("id"),
                            depot_id = dbItem.GetValue("depot_id"),
                            style_id = dbItem.GetValue("style_id"),
                            defseat_id = dbItem.GetValue("defseat_id"),
                            defseatnums = dbItem.GetValue("defseatnums"),
                            gentime = self.GetDate,
                            creator = self.UserName
                        };


                        // Only the header is inserted here; its detail rows come from the separate
                        // subs array.
                        da.AddSeatStyle(db, item);
                    }
                }
                //批量生成仓位款式明细存储
                if (subs != null)
                {
                    foreach (DbObject dbSubItem in subs)
                    {
                        // Each detail row gets a fresh id from self.NewId. code links it to its
                        // header id, and seatnums is read as an integer.
                        var item = new
                        {
                            id = self.NewId,
                            code = dbSubItem.GetString("code"),
                            seat_id = dbSubItem.GetString("seat_id"),
                            seatnums = dbSubItem.GetInt32("seatnums"),
                            creator = self.UserName,
                            gentime = self.GetDate
                        };
                        da.AddSeatStyleSub(db, item);
                    }
                }
                // Both arrays are committed together. Unlike the web-side edits, no Upd_StyleSeat
                // message is published by this endpoint.
                db.Commit();
            }
        }

        /// <summary>
        /// 修改仓库货位款色-PDA上传使用
        /// </summary>
        /// <returns></returns>
        [ApiAttr("archives.seat.stylec.item.edit.pda", "修改仓库货位款色-PDA上传使用")]
        public void EditSeatStylecPDA()
        {
            using (DbBase db = self.GetDbBase())
            {
                DASeat da = new DASeat();
                DbArray items = JsonHelper.JsonToDbArray(self.Get("items").Value);
                DbArray subs = JsonHelper.JsonToDbArray(self.Get("subs").Value);

                db.BeginTransaction();

                //批量生成仓位款色存储
                if (items != null)
                {
                    foreach (DbObject dbItem in items)
                    {
                        // The style-color upload uses the same replace pattern as
                        // EditSeatStylePDA, but existing headers are matched by depot, style and
                        // color together.
                        DbObject dbbfdata = da.existStylecSeat(db, dbItem.GetString("depot_id"), dbItem.GetString("style_id"), dbItem.GetString("color_id"));
                        if (dbbfdata != null)
                        {
                            // Details are deleted before their header in both pairs of calls.
                            da.DelSeatStylecSubByCode(db, dbbfdata.GetString("id"));
                            da.DelSeatStyleColor(db, dbbfdata.GetString("id"));
                        }

                        da.DelSeatStylecSubByCode(db, dbItem.GetString("id"));
                        da.DelSeatStyleColor(db, dbItem.GetString("id"));

                        var item = new
                        {
                            id = dbItem.GetString("id"),
                            depot_id = dbItem.GetValue("depot_id"),
                            style_id = dbItem.GetValue("style_id"),
                            color_id = dbItem.GetValue("color_id"),
                            defseat_id = dbItem.GetValue("defseat_id"),
                            defseatnums = dbItem.GetValue("defseatnums"),
                            gentime = self.GetDate,
                            creator = self.UserName
                        };
                        // Only the header is inserted here; its detail rows come from the subs
                        // array.
                        da.AddSeatStyleColor(db, item);
                    }
                }
                // The details are written whether or not items came, as in the style upload.
                if (subs != null)
                {
                    //批量生成仓位款色明细存储
                    foreach (DbObject dbSubItem in subs)
                    {
                        // Each detail row gets a new id, and code links it to a style-color header
                        // id.
                        var item = new
                        {
                            id = self.NewId,
                            code = dbSubItem.GetString("code"),
                            seat_id = dbSubItem.GetString("seat_id"),
                            seatnums = dbSubItem.GetInt32("seatnums"),
                            creator = self.UserName,
                            gentime = self.GetDate
                        };
                        da.AddSeatStyleColorSub(db, item);
                    }
                }

                // Header and detail uploads are committed together, again without a message.
                db.Commit();

            }
        }
        /// <summary>
        /// 删除仓库货位款式
        /// </summary>
        /// <returns></returns>
        [ApiAttr("archives.seat.style.item.del", "删除仓库货位款式")]
        public void DelSeatStyle()
        {
            // dbstyle is declared outside the using block so that the style_id read inside it can
            // still be used after the connection is disposed.
            DbObject dbstyle = new DbObject();
            using (DbBase db = self.GetDbBase())
            {
                string id = self.Get("id").Value;
                self.CheckStringParams("id", id, true, 301);
                // style_id must be read before the delete, because afterwards the header row is
                // gone and cannot be queried.
                dbstyle = db.QueryItem("select style_id from b_seatstyle where id=@id",new {
                    id  
                });
                DASeat da = new DASeat();
                da.DelSeatStyle(db, id);
            }
            // A message is sent only when a header with that id existed; the send happens after
            // the connection closes.
            if (!dbstyle.IsEmpty())
            {
                ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson(self.Params)),
                                            EnumProducterType.Upd_StyleSeat,
                                            dbstyle.GetString("style_id"),
                                            null,
                                            "id");
            }
        }
        #endregion

        #region 仓位款式-明细
        /// <summary>
        /// 添加仓库货位款式明细
        /// </summary>
        /// <returns></returns>
        [ApiAttr("archives.seat.stylesub.item.add", "添加仓库货位款式明细")]
        public void AddSeatStyleSub()
        {
            using (DbBase db = self.GetDbBase())
            {
                DASeat da = new DASeat();
                // Header fields come from top-level parameters and the seats from the body array.
                // AddSeatStyle2 is called once per array entry with the same header values,
                // followed by a detail row for that seat.
                DbArray list = self.GetDbArray;
                db.BeginTransaction();
                foreach (DbObject item in list)
                {
                    var s_item = new
                    {
                        id = self.Get("id").Value,
                        depot_id = self.Get("depot_id").Value,
                        style_id = self.Get("style_id").Value,
                        username = self.UserName
                    };
                    da.AddSeatStyle2(db, s_item);

                    // The detail row's code is the header id from the request, and its seat_id is
                    // the id of the array entry. seatnums is passed as a string.
                    var subitem = new
                    {
                        id =self.NewId,
                        code = self.Get("id").Value,
                        seat_id = item.GetString("id"),
                        seatnums = item.GetString("seatnums"),
                        creator = self.UserName,
                        gentime = self.GetDate
                    };
                    da.AddSeatStyleSub(db, subitem);
                }
                // All header and detail writes for the request commit together, and a single
                // message is then published for the request's style_id.
                db.Commit();
                ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson(self.Params)),
                                            EnumProducterType.Upd_StyleSeat,
                                            self.Get("style_id").Value,
                                            null,
                                            "id");
            }
        }

        /// <summary>
        /// 修改仓库货位款式明细
        /// </summary>
        /// <returns></returns>
        [ApiAttr("archives.seat.stylesub.item.edit", "修改仓库货位款式明细")]
        public void EditSeatStyleSub()
        {
            using (DbBase db = self.GetDbBase())
            {
                DASeat da = new DASeat();
                DbObject dbitem = self.GetDbObject;
                // Only seat_id and seatnums are changed on the detail row, with updator and
                // gentime taken from the session.
                var item = new
                {
                    seat_id = dbitem.GetString("seat_id"),
                    seatnums = dbitem.GetString("seatnums"),
                    updator = self.UserName,
                    gentime = self.GetDate
                };
                self.CheckStringParams("id", dbitem.GetString("id"), true, 301);


                da.EditSeatStyleSub(db, item, dbitem.GetString("id"));
                // The style is found through the detail row's code, which points to its header.
                // The lookup runs after the edit, and the edit does not change code.
                DbObject dbstyle = db.QueryItem("select distinct a.style_id from b_seatstyle a where a.id in(select aa.code from b_seatstylesub aa where aa.id=@id)", 
                                                new
                                                {
                                                    id=dbitem.GetString("id")
                                                });
                // A message is sent only if a header was found for the detail row.
                if(!dbstyle.IsEmpty())
                {
                    ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson(self.Params)),
                                                EnumProducterType.Upd_StyleSeat,
                                                dbstyle.GetString("style_id"),
                                                null,
                                                "id");
                }
            }
        }

        /// <summary>
        /// 删除仓库货位款式明细
        /// </summary>
        /// <returns></returns>
        [ApiAttr("archives.seat.stylesub.item.del", "删除仓库货位款式明细")]
        public void DelSeatStyleSub()
        {
            using (DbBase db = self.GetDbBase())
            {
                string id = self.Get("id").Value;
                self.CheckStringParams("id", id, true, 301);
                // The style lookup runs before the delete, because afterwards the subquery finds
                // no detail row and returns nothing.
                DbObject dbstyle = db.QueryItem("select distinct a.style_id from b_seatstyle a where a.id in(select aa.code from b_seatstylesub aa where aa.id=@id)",
                                                new
                                                {
                                                    id = id
                                                });
                DASeat da = new DASeat();
                
                da.DelSeatStyleSub(db, id);
                // A message is sent only if a header was found before the delete.
                if (!dbstyle.IsEmpty())
                {
                    ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson(self.Params)),
                                                EnumProducterType.Upd_StyleSeat,
                                                dbstyle.GetString("style_id"),
                                                null,
                                                "id");
                }
            }
        }
        #endregion

        #region 仓位款色-明细
        /// <summary>
        /// 添加仓库货位款色
        /// </summary>
        /// <returns></returns>
        [ApiAttr("archives.seat.stylecolor.item.add", "添加仓库货位款色")]
        public void AddSeatStyleColor()
        {
            // The body object is read before the connection opens, so it is still in scope for the
            // message sent after the using block closes.
            var dbitem = self.GetDbObject;
            using (DbBase db = self.GetDbBase())
            {
                DASeat da = new DASeat();

                var item = new
                {
                    id = dbitem.GetString("id"),
                    depot_id = dbitem.GetString("depot_id"),
                    style_id = dbitem.GetString("style_id"),
                    color_id = dbitem.GetString("color_id"),
                    defseat_id = dbitem.GetValue("defseat_id"),
                    defseatnums = dbitem.GetValue("defseatnums"),
                    creator = self.UserName,
                    gentime = self.GetDate
                };
                // Only the id is required; depot, style and color are passed on without checks.
                self.CheckStringParams("id", dbitem.GetString("id"), true, 301);
                
                da.AddSeatStyleColor(db, item);
            }
            // The message uses the style_id from the request body and is sent whether or not the
            // insert changed anything visible.
            ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson(self.Params)),
                                            EnumProducterType.Upd_StyleSeat,
                                            dbitem.GetString("style_id"),
                                            null,
                                            "id");
        }

        /// <summary>
        /// 修改仓库货位款色
        /// </summary>
        /// <returns></returns>
        [ApiAttr("archives.seat.stylecolor.item.edit", "修改仓库货位款色")]
        public void EditSeatStyleColor()
        {
            using (DbBase db = self.GetDbBase())
            {
                DASeat da = new DASeat();
                DbObject dbitem = self.GetDbObject;
                // Updates the style-color header's default seat and quantity.
                var item = new
                {
                    defseat_id = dbitem.GetValue("defseat_id"),
                    defseatnums = dbitem.GetValue("defseatnums"),
                    updator = self.UserName,
                    gentime = self.GetDate
                };

                self.CheckStringParams("仓库款色", dbitem.GetString("id"), true, 301);
                da.EditSeatStyleColor(db, item, dbitem.GetString("id"));

                
                // Makes sure the new default seat also appears in the style-color detail list. A
                // detail row with a new id is added only when existsStyleColorSeat finds no row
                // for this code and seat pair.
                var sub = new
                {
                    id = self.NewId,
                    code = dbitem.GetString("id"),
                    seat_id = dbitem.GetValue("defseat_id"),
                    creator = self.UserName,
                    gentime = self.GetDate
                };
                if(!da.existsStyleColorSeat(db,new {
                    code=sub.code,
                    seat_id=sub.seat_id
                })){
                    da.AddSeatStyleSub2(db, sub);
                }
                // style_id is read directly from the style-color header by id for the message key.
                DbObject dbstyle = db.QueryItem("select a.style_id from b_seatstylec a where a.id=@id",
                                                new
                                                {
                                                    id = dbitem.GetString("id")
                                                });
                ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson(self.Params)),
                                                EnumProducterType.Upd_StyleSeat,
                                                dbstyle.GetString("style_id"),
                                                null,
                                                "id");
            }
        }

        /// <summary>
        /// 删除仓库货位款色
        /// </summary>
        /// <returns></returns>
        [ApiAttr("archives.seat.stylecolor.item.del", "删除仓库货位款色")]
        public void DelSeatStyleColor()
        {
            using (DbBase db = self.GetDbBase())
            {
                string id = self.Get("id").Value;
                self.CheckStringParams("id", id, true, 301);
                // The style lookup runs before the delete so the header still exists when it is
                // queried.
                DbObject dbstyle = db.QueryItem("select a.style_id from b_seatstylec a where a.id=@id",
                                                new
                                                {
                                                    id = id
                                                });
                DASeat da = new DASeat();
                
                da.DelSeatStyleColor(db, id);
                ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson(self.Params)),
                                            EnumProducterType.Upd_StyleSeat,
                                            dbstyle.GetString("style_id"),
                                            null,
                                            "id");
            }
        }
        #endregion

        #region 仓位款色明细
        /// <summary>
        /// 添加仓库货位款色明细
        /// </summary>
        /// <returns></returns>
        [ApiAttr("archives.seat.stylecolorsub.item.add", "添加仓库货位款色明细")]
        public void AddSeatStyleColorSub()
        {
            using (DbBase db = self.GetDbBase())
            {
                DASeat da = new DASeat();
                DbArray list = self.GetDbArray;
                db.BeginTransaction();
                //批量生成仓位款色存储
                foreach (DbObject item in list)
                {
                    // code identifies the style-color header and comes from the top-level
                    // parameters, while each array entry supplies a seat and its quantity. Pairs
                    // already present are skipped, so repeated seats add nothing.
                    var sub = new
                    {
                        id = self.NewId,
                        code = self.Get("code").Value,
                        seat_id = item.GetString("id"),
                        seatnums = item.GetString("seatnums"),
                        creator = self.UserName,
                        gentime = self.GetDate
                    };
                    if (!da.existsStyleColorSeat(db, new
                    {
                        code = sub.code,
                        seat_id = sub.seat_id
                    }))
                    {
                        da.AddSeatStyleSub2(db, sub);
                    }
                 }
                // Detail inserts are committed together before any message is sent.
                db.Commit();
                // One message is published per array entry, and each looks up the same code, so
                // three seats produce three identical messages for one style_id.
                foreach (DbObject item in list)
                {
                    DbObject dbstyle = db.QueryItem("select a.style_id from b_seatstylec a where a.id=@id",
                                        new
                                        {
                                            id = self.Get("code").Value
                                        });
                    ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson(self.Params)),
                                                    EnumProducterType.Upd_StyleSeat,
                                                    dbstyle.GetString("style_id"),
                                                    null,
                                                    "id");
                }
            }
        }

        /// <summary>
        /// 修改仓库货位款色明细
        /// </summary>
        /// <returns></returns>
        [ApiAttr("archives.seat.stylecolorsub.item.edit", "修改仓库货位款色明细")]
        public void EditSeatStyleColorSub()
        {
            using (DbBase db = self.GetDbBase())
            {
                DASeat da = new DASeat();
                DbObject dbitem = self.GetDbObject;
                // Only the quantity of a style-color detail row is editable here; its seat and
                // code stay unchanged.
                var item = new
                {
                    seatnums = dbitem.GetString("seatnums"),
                    updator = self.UserName,
                    gentime = self.GetDate
                };
                self.CheckStringParams("仓位", dbitem.GetString("id"), true, 301);
                da.EditSeatStyleColorSub(db, item, dbitem.GetString("id"));
                // The style is found through the detail row's code, which points to its
                // style-color header.
                DbObject dbstyle = db.QueryItem("select distinct a.style_id from b_seatstylec a where a.id in(select aa.code from b_seatstylecsub aa where aa.id=@id)",
                                        new
                                        {
                                            id = dbitem.GetString("id")
                                        });
                ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson(self.Params)),
                                                EnumProducterType.Upd_StyleSeat,
                                                dbstyle.GetString("style_id"),
                                                null,
                                                "id");
            }
        }

        /// <summary>
        /// 删除仓库货位款色明细
        /// </summary>
        /// <returns></returns>
        [ApiAttr("archives.seat.stylecolorsub.item.del", "删除仓库货位款色明细")]
        public void DelSeatStyleColorSub()
        {
            using (DbBase db = self.GetDbBase())
            {
                // The id comes from the body object instead of a named parameter. The style lookup
                // then runs before the delete so the detail row still exists.
                DbObject dbitem = self.GetDbObject;
                string id = dbitem.GetString("id");
                DbObject dbstyle = db.QueryItem("select distinct a.style_id from b_seatstylec a where a.id in(select aa.code from b_seatstylecsub aa where aa.id=@id)",
                                        new
                                        {
                                            id = id
                                        });
                DASeat da = new DASeat();
                
                da.DelSeatStyleColorSub(db, id);
                ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson(self.Params)),
                                                EnumProducterType.Upd_StyleSeat,
                                                dbstyle.GetString("style_id"),
                                                null,
                                                "id");
            }
        }
        #endregion

        #region 部分热区
        /// <summary>
        /// 添加款色
        /// </summary>
        /// <returns></returns>
        [ApiAttr("archives.seat.stylecolor.sel.add", "添加款色")]
        public void AddSeatSelstyleColor()
        {
            // depot_id is checked before the connection opens, so an empty value fails without
            // touching the database.
            string depot_id = self.Get("depot_id").Value;
            if (string.IsNullOrEmpty(depot_id))
            {
                throw new ResultException("仓库编号不能为空！");
            }
            using (DbBase db = self.GetDbBase())
            {
                DASeat da = new DASeat();
                // The full parameter set and the depot go to AddSeatStyleColor2, which decides
                // which style-colors are added.
                da.AddSeatStyleColor2(db, self.Params,depot_id);
            }
        }

        /// <summary>
        /// 获取款色仓位
        /// </summary>
        /// <returns></returns>
        [ApiAttr("archives.seat.stylecolor.data.get", "获取款色仓位")]
        public CloudDataEntity QuerySeatStyleColor()
        {
            CloudDataEntity result = new CloudDataEntity();
            string depot_id = self.Get("depot_id").Value;
            // The same depot requirement as AddSeatSelstyleColor, checked before the connection
            // opens.
            if (string.IsNullOrEmpty(depot_id))
            {
                throw new ResultException("仓库编号不能为空！");
            }

            using (DbBase db = self.GetDbBase())
            {
                // The page table is created with the current user id, and the page index comes
                // from the typed Params.PageIndex, unlike GetSeatstyle, which converts a raw
                // parameter.
                DbPageTable table = new DbPageTable(self.UserId);
                table.PageIndex = self.Params.PageIndex;
                DASeat da = new DASeat();
                table = da.getSeatStyleColorPage(db, table, depot_id);
                result.RecordCount = table.RecordCount;
                result.Data = table.ToJson();
            }

            return result;
        }

        /// <summary>
        /// 删除仓库款色默认仓位
        /// </summary>
        /// <returns></returns>
        [ApiAttr("archives.seat.stylecolor.def.del", "删除仓库款色默认仓位")]
        public void DeldefSeatStyleColor()
        {
            using (DbBase db = self.GetDbBase())
            {

                DbObject dbitem = self.GetDbObject;
                string id = dbitem.GetString("id");
                self.CheckStringParams("id", id, true, 301);

                DASeat da = new DASeat();
                // Clears the style-color default seat by writing empty strings to both default
                // columns; detail rows added by EditSeatStyleColor stay in place.
                var item = new
                {
                    defseat_id = "",
                    defseatnums = "",
                    gentime = self.GetDate,
                    updator = self.UserName
                };
                da.EditSeatStyleColor(db, item, id);
            }
        }
        #endregion
    }
}
