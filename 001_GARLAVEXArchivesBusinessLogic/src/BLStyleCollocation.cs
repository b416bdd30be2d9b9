/*
 * Exposes request endpoints for style collocation, meaning main styles (主款), the matching styles
 * (搭配款) tied to them, and the bill that holds them. Each endpoint reads its values from the
 * request through self, opens a DbBase for that call only, and hands the work to
 * DAStyleCollocation. EditStates moves a bill through audit, posting and their reversals using the
 * chk_sure and sure flags inside one transaction. SaveSub picks a header and detail table pair by
 * menu id and finds the matching styles for the main styles on a bill. It then writes header and
 * detail rows with multiplied quantities in batches of 100 headers, and finally refreshes prices
 * for that bill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.BusinessLogic.system;
using Cloud.Public.Entity;
using GARLAVEX.Archives.DataAccess;
using Cloud.Public.DataAccess.system;

namespace GARLAVEX.Archives.BusinessLogic
{
    /// <summary>
    /// 款式搭配
    /// </summary>
    [ApiAttr("档案管理-款式搭配")]
    public class BLStyleCollocation : BaseBusiness
    {
        #region 款式搭配
        /// <summary>
        /// 添加主款
        /// </summary>
        [ApiAttr("business.quotadp.stylezk.add", "添加选择的主款")]
        public void AddStyleZK()
        {
            // The style code is the "code" request value and is not checked here, unlike the bill
            // id in AddStyleDP. The data layer also gets the whole request Params, the current
            // date and the user name.
            string stylecode = self.Get("code").Value;

            // The connection lives only for this call and is disposed when the using block ends.
            // This method itself starts no transaction.
            using (DbBase db = self.GetDbBase())
            {
                DAStyleCollocation da = new DAStyleCollocation();
                da.addStyleZK(db, self.Params, self.GetDate, self.UserName, stylecode);
            }
        }

        /// <summary>
        /// 添加搭配款
        /// </summary>
        [ApiAttr("business.quotadpsub.styledp.add", "添加选择的搭配款")]
        public void AddStyleDP()
        {
            string clothingId = self.Get("clothing_id").Value;
            string stylecode = self.Get("code").Value;
            // The bill id is checked with CheckStringParams before any connection is opened. Only
            // clothing_id is checked; the style code is passed on as it came.
            self.CheckStringParams("单据id", clothingId, true, 301);

            using (DbBase db = self.GetDbBase())
            {
                DAStyleCollocation da = new DAStyleCollocation();
                da.addStyleDP(db, self.Params, clothingId, stylecode, self.GetDate, self.UserName);
            }
        }

        /// <summary>
        /// 删除主款
        /// </summary>
        [ApiAttr("business.quotadp.stylezk.del", "删除选择的主款")]
        public void DelStyleZK()
        {
            using (DbBase db = self.GetDbBase())
            {
                // Here the code is read inside the using block, after the connection is open. That
                // is the only difference in order from AddStyleZK.
                string stylecode = self.Get("code").Value;
                DAStyleCollocation da = new DAStyleCollocation();
                da.delStyleZK(db, self.Params, stylecode);
            }
        }

        /// <summary>
        /// 删除搭配款
        /// </summary>
        [ApiAttr("business.quotadpsub.styledp.del", "删除选择的搭配款")]
        public void DelStyleDP()
        {
            string clothingId = self.Get("clothing_id").Value;
            string stylecode = self.Get("code").Value;

            using (DbBase db = self.GetDbBase())
            {
                DAStyleCollocation da = new DAStyleCollocation();
                // Both the clothing id and the style code go to the data layer unchecked, together
                // with the request Params.
                da.delStyleDP(db, self.Params, clothingId, stylecode);
            }
        }

        /// <summary>
        /// 修改确认主款
        /// </summary>
        [ApiAttr("business.quotadp.stylezklist.edit", "修改主款状态")]
        public void EditStylezkList()
        {
            // AsInt32 turns the "sure" request value into an int, which is passed on as the new
            // status for the main style list.
            int sure = self.Get("sure").AsInt32;
            using (DbBase db = self.GetDbBase())
            {
                DAStyleCollocation da = new DAStyleCollocation();
                da.editStylezkList(db, self.Params, sure);
            }
        }

        /// <summary>
        /// 获取主款列表
        /// </summary>
        [ApiAttr("business.quotadp.stylezklist.get", "获取主款列表")]
        public CloudDataEntity GetStylezkList()
        {
            // The response object is built before the connection opens, so it is returned even
            // when the query yields an empty model.
            var obj = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                string id = self.Get("id").Value;
                DAStyleCollocation da = new DAStyleCollocation();
                // ModelToJson serializes whatever model the data layer returns into the response's
                // Data string.
                obj.Data = JsonHelper.ModelToJson(da.getStylezkList(db, self.Params, id));
            }
            return obj;
        }

        /// <summary>
        /// 获取搭配款列表
        /// </summary>
        [ApiAttr("business.quotadpsub.styledplist.get", "获取搭配款列表")]
        public CloudDataEntity GetStyledpList()
        {
            var obj = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                string clothingId = self.Get("clothing_id").Value;
                string stylecode = self.Get("code").Value;
                DAStyleCollocation da = new DAStyleCollocation();
                // Unlike GetStylezkList, the request Params are not passed here. Only the clothing
                // id and the style code reach the query.
                obj.Data = JsonHelper.ModelToJson(da.getStyledpList(db, clothingId, stylecode));
            }
            return obj;
        }
        /// <summary>
        /// 获取主款的颜色尺码列表
        /// </summary>
        [ApiAttr("business.quotadp.stylezk.colorsizelist.get", "获取主款颜色尺码列表")]
        public CloudDataEntity GetStylezkcolorsizeList()
        {
            var obj = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                string id = self.Get("id").Value;
                // The "code" request value fills the clothingId slot here, while the other
                // endpoints read "code" as a style code.
                string clothingId = self.Get("code").Value;
                // Only the style id is required. The second value may be empty and is still passed
                // through.
                self.CheckStringParams("款式id", id, true, 301);
                DAStyleCollocation da = new DAStyleCollocation();
                obj.Data = JsonHelper.ModelToJson(da.getStylezkcolorsizeList(db, id, clothingId));
            }
            return obj;
        }
        /// <summary>
        /// 获取搭配款的颜色尺码列表
        /// </summary>
        [ApiAttr("business.quotadpsub.styledp.colorsizelist.get", "获取搭配款颜色尺码列表")]
        public CloudDataEntity GetStyledpcolorsizeList()
        {
            var obj = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                string clothingId = self.Get("clothing_id").Value;
                string stycleId = self.Get("style_id").Value;
                string stylecode = self.Get("code").Value;
                DAStyleCollocation da = new DAStyleCollocation();
                // The argument order is style id, then clothing id, then style code. This differs
                // from the order in which the values are read above.
                obj.Data = JsonHelper.ModelToJson(da.getStyledpcolorsizeList(db, stycleId, clothingId, stylecode));
            }
            return obj;
        }

        /// <summary>
        /// 修改搭配款SKU数量
        /// </summary>
        [ApiAttr("business.quotadpsub.sub.edit", "修改搭配款数量")]
        public void EditSub()
        {
            using (DbBase db = self.GetDbBase())
            {
                DAStyleCollocation da = new DAStyleCollocation();
                string clothingId = self.Get("clothing_id").Value;
                string dpclothingId = self.Get("dp_clothing_id").Value;
                // dp_nums is passed on as the raw request string, with no parsing or check here.
                string dpnums = self.Get("dp_nums").Value;
                string stylecode = self.Get("code").Value;
                da.editsub(db, dpnums, clothingId, dpclothingId, stylecode);
            }
        }

        /// <summary>
        /// 分页查询搭配款
        /// </summary>
        [ApiAttr("business.quotadp.zk.page.get", "分页查询搭配款")]
        public CloudDataEntity ZKPageQuery()
        {
            var data = new CloudDataEntity() { };
            using (DbBase db = this.self.GetDbBase())
            {
                DAStyleCollocation da = new DAStyleCollocation();
                Cloud.Public.Entity.DbPageTable ptdata = new Cloud.Public.Entity.DbPageTable();
                // The page index comes from the request and the page size is fixed at 20.
                // pageQuery returns the filled page table, and its JSON and total record count
                // become the response.
                ptdata.PageIndex = this.self.Get("pageindex").ToInt32();
                ptdata.PageSize = 20;
                ptdata = da.pageQuery(db, ptdata, this.self.Params);
                data.Data = ptdata.ToJson();
                data.RecordCount = ptdata.RecordCount;
            }
            return data;
        }
        #endregion

        #region 单据信息
        /// <summary>
        /// 增加搭配款单据信息
        /// </summary>
        [ApiAttr("business.quotadp.item.add", "增加搭配款单据信息")]
        public CloudDataEntity Add()
        {
            CloudDataEntity data = new CloudDataEntity();

            // DASystemFormBill supplies the next bill code for "u_quotadp" for the current user.
            DASystemFormBill dasf = new DASystemFormBill();

            using (DbBase db = self.GetDbBase())
            {
                DbObject dbo = self.GetDbObject;

                // The new id is made before the insert so it can be returned with the code,
                // letting the client address the new bill right away.
                string id = self.NewId;

                // A new bill starts with sure, chk_sure and states all at 0, so it is unaudited
                // and unposted. Only set_date, set_text and comment come from the posted object;
                // the creator and creation time come from the session.
                var model = new { id = id, sure = 0, code = dasf.GetCode(db, "u_quotadp", self.UserId), set_date = dbo.GetValue("set_date"), set_text = dbo.GetValue("set_text"), comment = dbo.GetValue("comment"), chk_sure = 0, states = 0, cr_date = self.GetDate, cr_name = self.UserName };

                DAStyleCollocation da = new DAStyleCollocation();

                da.add(db, model);

                // Only the id and the generated code go back to the caller, not the whole stored
                // model.
                DbObject objdata = new DbObject();
                objdata.Add("id", id);
                objdata.Add("code", model.code);

                data.Data = JsonHelper.ModelToJson(objdata);
            }

            return data;
        }

        /// <summary>
        /// 修改搭配款单据信息
        /// </summary>
        [ApiAttr("business.quotadp.item.edit", "修改搭配款单据信息")]
        public void Edit()
        {
            using (DbBase db = self.GetDbBase())
            {
                DbObject dbo = self.GetDbObject;
                string id = dbo.GetString("id");
                self.CheckStringParams("单据编号", id, true, 301);
                // This can overwrite states directly along with the three text and date fields.
                // chk_sure and sure are not touched here; EditStates is the path that changes
                // them.
                var model = new { states = dbo.GetValue("states"), set_date = dbo.GetValue("set_date"), set_text = dbo.GetValue("set_text"), comment = dbo.GetValue("comment") };
                DAStyleCollocation da = new DAStyleCollocation();
                da.edit(db, model, id);
            }

        }

        /// <summary>
        /// 删除搭配款单据信息
        /// </summary>
        [ApiAttr("business.quotadp.item.del", "删除搭配款单据信息")]
        public void Del()
        {
            string id = self.Get("id").Value;

            this.self.CheckStringParams("单据编号", id, true, 301);

            using (DbBase db = self.GetDbBase())
            {
                DAStyleCollocation da = new DAStyleCollocation();

                // The header delete and the two related deletes run in one transaction. If any of
                // them throws, Commit is not reached.
                db.BeginTransaction();
                da.del(db, id);
                da.deldpc(db, id);
                da.delsub(db, id);
                db.Commit();
            }
        }

        /// <summary>
        /// 修改搭配款单据状态
        /// </summary>
        [ApiAttr("business.quotadp.item.states.edit", "修改搭配款单据信息状态")]
        public void EditStates()
        {
            // The posted object carries the bill id, the target action in states, the audit or
            // posting date, and the check flag used only when posting.
            DbObject dbo = this.self.GetDbObject;
            string id = dbo.GetString("id");
            int states = dbo.GetInt32("states");
            DateTime date = dbo.GetDateTime("date");
            bool ischeck = dbo.GetBoolean("check");

            // All three values are checked before the bill is loaded, so a request with a missing
            // id, state or date opens no connection.
            this.self.CheckStringParams("单据编号", dbo.GetString("id"), true, 301);
            this.self.CheckIntParams("状态", states, true, 301);
            this.self.CheckDateTimeParams("日期", date, true, 301);

            using (DbBase db = this.self.GetDbBase())
            {
                DAStyleCollocation da = new DAStyleCollocation();
                // The bill is read first, so a missing bill stops the call before a transaction
                // begins.
                DbObject objbill = da.getBill(db, id);
                if (objbill == null)
                {
                    throw new ResultException("单据不存在，不允许此操作！");
                }
                // One transaction covers the bill update and, when posting, the follow-up style
                // changes, so they are committed together.
                db.BeginTransaction();
                // states selects the action: 1 audits, 2 posts, 3 reverses the audit and 4
                // reverses the posting. Any other value matches no case, and the empty transaction
                // is still committed.
                switch (states)
                {
                    //审核
                    case 1:
                        // Auditing is allowed only while chk_sure is 0. It sets chk_sure and
                        // states to 1 and records the user and the date from the request.
                        if (objbill.GetInt32("chk_sure") > 0)
                        {
                            throw new ResultException("单据已审核，不允许此操作！");
                        }
                        //做修改。
                        da.edit(db, new { chk_sure = 1, states = 1, chk_name = this.self.UserName, chk_date = date }, id);
                        break;
                    //登帐
                    case 2:
                        // Posting needs an audited bill that has not been posted yet. Posting sets
                        // sure to 2 and reversing a posting sets it back to 0.
                        if (objbill.GetInt32("sure") > 0)
                        {
                            throw new ResultException("单据已登帐，不允许此操作！");
                        }
                        if (objbill.GetInt32("chk_sure") == 0)
                        {
                            throw new ResultException("单据没有审核，不允许此操作！");
                        }

                        //做修改。
                        da.edit(db, new { sure = 2, states = 1, sure_name = this.self.UserName, sure_date = date }, id);

                        // The check flag picks which data-layer call follows the posting. The
                        // checked path also receives the current date and user name.
                        if (ischeck)
                        {
                            //查询款式老的价格随着单据的修改而修改
                            da.checkeditdpsure(db, this.self.Params, id, this.self.GetDate, this.self.UserName);
                        }
                        else
                        {
                            da.editdpsure(db, this.self.Params, id);
                        }

                        break;
                    //反审核
                    case 3:
                        // Reversing an audit needs an audited bill that is not posted. For
                        // example, chk_sure 1 with sure 2 is rejected, so the posting has to be
                        // reversed first.
                        if (objbill.GetInt32("chk_sure") == 0)
                        {
                            throw new ResultException("此单据没有审核，不允许此操作！");
                        }
                        else if (objbill.GetInt32("sure") > 0)
                        {
                            throw new ResultException("此单据已登帐，不允许此操作！");
                        }
                        //做修改。
                        da.edit(db, new { chk_sure = 0, states = 0, chk_name = this.self.UserName, chk_date = this.self.GetDate }, id);
                        break;
                    //反登帐
                    case 4:
                        // Reversing a posting sets sure and states to 0. chk_sure is left at 1, so
                        // the bill stays audited and can be posted again.
                        if (objbill.GetInt32("sure") == 0)
                        {
                            throw new ResultException("此单据没有登账，不允许反登账！");
                        }
                        //做修改。
                        da.edit(db, new { sure = 0, states = 0, sure_name = this.self.UserName, sure_date = this.self.GetDate }, id);
                        break;
                }
                // Commit runs only if no ResultException was thrown in the switch. After a
                // rejection the bill update is never committed.
                db.Commit();
            }
        }
        #endregion

        /// <summary>
        /// 根据需求单明细号将搭配款读入明细
        /// </summary>
        [ApiAttr("business.indent.quotadpsub.save", "需求单明细表读入搭配款数据")]
        public void SaveSub()
        {
            // Expands the matching styles into a demand bill's detail tables. The bill's main
            // styles and detail rows are read, and each matching style of those main styles that
            // is not already on the bill is added as a new style header with its own detail rows.
            using (DbBase db = this.self.GetDbBase())
            {
                DAStyleCollocation da = new DAStyleCollocation();
                string code = this.self.Get("code").Value;
                // The menu id from the request Params decides which pair of style and detail
                // tables this bill lives in.
                int menuid = this.self.Params.MenuId;
                this.self.CheckStringParams("单据编号", code, true, 301);
                string styledpc = "";
                var tabelname = "";
                var tabelnamesub = "";
                // Maps the menu id to a header table and a detail table. For example, 1020106
                // selects u_planstyle and u_plansub, while 1021001 and 3001008 both select
                // u_quotastyle and u_quotasub.
                switch (menuid)
                {
                    //款式调整
                    case 2001005:
                    //款式调整
                    case 3001001://款式调整
                    case 3001002://反批
                    case 3001005://简易调拨
                    case 3001006://简易批发
                    case 3001007://款式报价
                    case 1020101://需求申请
                    case 1020102://需求计划
                    case 1020103://采购计划
                    case 1020104://生产计划
                    case 1020105://生产入库
                        tabelname = "u_indentstyle";
                        tabelnamesub = "u_indentsub";
                        break;
                    case 1020106://采购订单
                        tabelname = "u_planstyle";
                        tabelnamesub = "u_plansub";
                        break;
                    case 1020108://配货单
                        tabelname = "u_indepotplanstyle";
                        tabelnamesub = "u_indepotplansub";
                        break;
                    case 1020109://移仓计划
                        tabelname = "u_indepotstyle";
                        tabelnamesub = "u_indepotsub";
                        break;
                    case 1020110://移仓入库
                        tabelname = "u_outdepotplanstyle";
                        tabelnamesub = "u_outdepotplansub";
                        break;
                    case 1020111://移仓出库
                        tabelname = "u_outdepotstyle";
                        tabelnamesub = "u_outdepotsub";
                        break;
                    case 1021001://报价
                    case 3001008://报价
                        tabelname = "u_quotastyle";
                        tabelnamesub = "u_quotasub";
                        break;
                    case 1021002://商品销售
                    case 3001009://商品销售
                        tabelname = "u_sellstyle";
                        tabelnamesub = "u_sellsub";
                        break;
                    case 1023001://出库申请
                    case 1023002://配货单
                    case 2001011://出库单
                    case 3001003:
                    case 3001012://返单
                    case 3001013://云批
                        tabelname = "u_outindentsqstyle";
                        tabelnamesub = "u_outindentsqsub";
                        break;
                    case 1023004://出库计划
                    case 2001012://出库通知
                    case 3001004:
                    case 3001015://退仓
                        tabelname = "u_outindentsetstyle";
                        tabelnamesub = "u_outindentsetsub";
                        break;
                    case 1022001://移仓计划
                    case 1022002://移仓计划
                    case 3001017://移仓计划
                    case 3001038://移仓计划
                        tabelname = "u_moveplanstyle";
                        tabelnamesub = "u_moveplansub";
                        break;
                    case 1022003://直接移仓
                    case 2001006://简单移仓
                    case 3001018://直接移仓 
                        tabelname = "u_movestyle";
                        tabelnamesub = "u_movesub";
                        break;
                    case 1022005://消单申请
                    case 2001008://云批
                    case 3001039://销售开单
                        tabelname = "u_msellstyle";
                        tabelnamesub = "u_msellsub";
                        break;
                }

                // A menu id with no case leaves both names empty, and the method returns without
                // writing anything.
                if (tabelname == "" || tabelnamesub == "")
                    return;
                // These are the main styles already on the bill. With none there is nothing to
                // expand, and with no detail rows there are no quantities to multiply.
                DbArray objmainstyle = da.Getindent(db, code, menuid,tabelname);
                if (objmainstyle.Count() == 0)
                    return;
                DbArray objsubstyle = da.Getindentsub(db, code, menuid,tabelnamesub);
                if (objsubstyle.Count() == 0)
                    return;
                // A box id that starts with "L" gives the starting box number. For example,
                // "L00012" splits on 'L' to "00012", which is 12; any other prefix starts counting
                // at 0.
                var objbox = da.GetindentBoxid(db, code,menuid, tabelname);
                var sbo = objbox.GetString("boxid").Substring(0, 1);
                var boxidmax = 0;
                if (sbo == "L")
                    boxidmax = Convert.ToInt32(objbox.GetString("boxid").Split('L')[1]);
                // The list of main styles that have collocations. The method stops when the list
                // is empty or when its first row's sure field reads "False".
                DbArray objquotadp = da.Getquotadpzk(db);
                if (objquotadp.Count() == 0 || objquotadp[0].GetString("sure") == "False")
                {
                    return;
                }
                // These are the candidate matching styles for this bill, read from the header
                // table chosen above.
                DbArray styledp = da.Getquotadpdp(db, code, tabelname);
                if (styledp.Count() == 0 || objquotadp[0].GetString("sure") == "False")
                {
                    return;
                }
                (from objsty in objmainstyle select objsty).ToList().ForEach(objsty =>
                {
                    objquotadp.ForEach(j =>
                    {
                        if (j.GetString("style_id") == objsty.GetString("style_id"))
                        {
                            // SqlValue doubles any quote inside the id before it is wrapped in
                            // quotes for the IN-style list passed to Getquotadpsub.
                            styledpc += "'" + SqlValue(j.GetString("style_id")) + "'" + ",";
                        }
                    });

                    styledp.RemoveAll(n => n.GetString("style_id") == objsty.GetString("style_id"));
                });
                // Drops the trailing comma, so "'A','B'," becomes "'A','B'".
                styledpc = styledpc.Remove(styledpc.Length - 1, 1);
                StringBuilder stb = new StringBuilder();
                var iCnt = 0;

                // Each remaining matching style becomes one new header row. Its new id is written
                // into style_code on every detail row created for it.
                styledp.ForEach(m =>
                {
                    // These are the matching style's SKU rows, limited by the list of main styles
                    // found on the bill.
                    DbArray styledpsub = da.Getquotadpsub(db, m.GetString("style_id"), styledpc);
                    var id = this.self.NewId;
                    var barcode = "";
                    // snum collects the total quantity of all detail rows written for this header,
                    // and it becomes the header's nums.
                    var snum = 0;
                    // Each added style header gets the next box number, padded to five digits
                    // after "L"; for example 8 becomes "L00009". After 9999 no range matches, and
                    // barcode stays empty.
                    if (boxidmax >= 0 && boxidmax < 9)
                    {
                        boxidmax = boxidmax + 1;
                        barcode = "L0000" + boxidmax;
                    }
                    else if (boxidmax >= 9 && boxidmax < 99)
                    {
                        boxidmax = boxidmax + 1;
                        barcode = "L000" + boxidmax;
                    }
                    else if (boxidmax >= 99 && boxidmax < 999)
                    {
                        boxidmax = boxidmax + 1;
                        barcode = "L00" + boxidmax;
                    }
                    else if (boxidmax >= 999 && boxidmax < 9999)
                    {
                        boxidmax = boxidmax + 1;
                        barcode = "L0" + boxidmax;
                    }

                    // Rows sharing a dp_clothing_id are one matching SKU reached from several main
                    // SKUs. Only groups of two or more are handled here.
                    var y2 = (from x in styledpsub group x by x.GetString("dp_clothing_id") into y where y.Count() > 1 select y).ToList();

                    if (y2.Count() > 0)
                    {
                        y2.ForEach(y =>
                        {
                            var Typelist = new List<DbObject>();
                            var summuns = 0;
                            styledpsub.ForEach(g =>
                            {
                                if (g.GetString("dp_clothing_id") == y.Key)
                                {
                                    Typelist.Add(g);
                                }
                            });
                            // The grouped rows are removed so the loop below does not write them
                            // again.
                            styledpsub.RemoveAll(u => u.GetString("dp_clothing_id") == y.Key);
                            // A group's quantity is the sum, over its rows, of the bill's nums for
                            // the main SKU with the same clothing_id times the row's nums. For
                            // example, bill quantities 10 and 5 with ratios 1 and 2 give 10*1 +
                            // 5*2 = 20.
                            Typelist.ForEach(obj =>
                            {
                                objsubstyle.ForEach(i => {
                                    if (i.GetString("clothing_id") == obj.GetString("clothing_id"))
                                    {
                                        var numsum = Convert.ToInt32(i.GetString("nums")) * Convert.ToInt32(obj.GetString("nums"));
                                        summuns += numsum;
                                    }
                                });
                            });

                            // One detail row is written per grouped SKU, carrying the summed
                            // quantity, the header id as style_code, the prices from the matching
                            // style row and a discount of 1.
                            stb.AppendLine(string.Format(@"insert into {9}(id,code,style_code,clothing_id,nums,j_cost,j_price,x_price,
discount,comment)values(
'{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}',1,'{8}');"
                                                , this.self.NewId, SqlValue(code), id, SqlValue(y.Key), summuns
                                                , SqlValue(m.GetValue("j_cost")), SqlValue(m.GetValue("j_price")), SqlValue(m.GetValue("x_price")), SqlValue(m.GetString("comment")),tabelnamesub));
                            snum += summuns;
                        });

                    }
                    // Each ungrouped row gets one detail insert per bill detail row with the same
                    // clothing_id. For example, a bill quantity of 4 with a ratio of 3 gives 12;
                    // with no such bill row, nothing is written and nothing is added to snum.
                    foreach (var obj in styledpsub)
                    {
                        objsubstyle.ForEach(i => {
                            if (i.GetString("clothing_id") == obj.GetString("clothing_id"))
                            {
                                var numsum = Convert.ToInt32(i.GetString("nums")) * Convert.ToInt32(obj.GetString("nums"));
                                snum += numsum;
                                stb.AppendLine(string.Format(@"insert into {9}(id,code,style_code,clothing_id,nums,j_cost,j_price,x_price,
discount,comment)values(
'{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}',1,'{8}');"
                                                         , this.self.NewId, SqlValue(code), id, SqlValue(obj.GetString("dp_clothing_id")), numsum
                                                         , SqlValue(m.GetValue("j_cost")), SqlValue(m.GetValue("j_price")), SqlValue(m.GetValue("x_price")), SqlValue(m.GetString("comment")), tabelnamesub));
                            }
                        });
                    }

                    // The header row is written after its details, with the box barcode and snum
                    // as its quantity. Its placeholders list x_price before nums, then j_price and
                    // j_cost, which is not the column order used in the detail inserts, so keep
                    // the arguments aligned when editing.
                    stb.AppendLine(string.Format(@"insert into {9}(id,code,boxid,style_id,x_price,discount,nums,j_price,j_cost,comment)
values('{0}','{1}','{2}','{3}','{4}',1,'{5}','{6}','{7}','{8}');"
                                        , id, SqlValue(code), barcode, SqlValue(m.GetString("style_id")), SqlValue(m.GetValue("x_price"))
                                        , snum, SqlValue(m.GetValue("j_price")), SqlValue(m.GetValue("j_cost")), SqlValue(m.GetString("comment")),tabelname));
                    iCnt++;

                    // Every 100 headers, the collected statements run as one batch in their own
                    // transaction and the buffer is cleared. Batches already committed stay in
                    // place if a later batch fails.
                    if (iCnt == 100)
                    {
                        db.BeginTransaction();
                        db.Execute(stb.ToString());
                        db.Commit();
                        stb.Clear();
                        iCnt = 0;
                    }
                });
                // Statements left over after the last full batch of 100 are run the same way.
                if (stb.ToString() != "")
                {
                    db.BeginTransaction();
                    db.Execute(stb.ToString());
                    db.Commit();
                    stb.Clear();
                }
                //重算价格
                BLStylePriceRefreshPublic bll = new BLStylePriceRefreshPublic(self.Params);
                // The price refresh runs after every batch is committed, outside those
                // transactions, using the same bill code and menu id.
                bll.RefreshPricePublic(db, code, menuid);
            }
        }

        /// <summary>
        /// Makes a value fit inside a quoted SQL literal by doubling single quotes. For example,
        /// a'b becomes a''b, and null becomes an empty string.
        /// </summary>
        private static string SqlValue(object value)
        {
            return value == null ? "" : value.ToString().Replace("'", "''");
        }
    }
}
