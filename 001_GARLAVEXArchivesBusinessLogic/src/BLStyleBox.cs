/*
 * Serves style boxes, which are header rows holding a generated box number, an audit flag (sure),
 * a state and a total quantity (znums), together with their per-clothing detail rows. Request
 * values are copied into anonymous objects and written through DAStyleBox, and CopyList also uses
 * DSStyleBox. New box numbers come from passing today's yyMMdd prefix to getBoxid. The sure flag
 * and any use by a packing list both block deletion. Edits and deletes of detail rows recompute
 * the header total through refreshSummary, keyed by the "code" field.
 */
using System;
using System.Text;
using Cloud.Public.Entity;
using Cloud.Public;
using Cloud.DataService.BusinessLogic;

namespace GARLAVEX.Archives.BusinessLogic
{
    [ApiAttr("档案管理-款式装箱-业务管理")]
    public class BLStyleBox : BaseBusiness
    {
        /// <summary>
        /// This is an instance field, so the lock in Add only serializes calls made on the same
        /// BLStyleBox instance.
        /// </summary>
        private object lockobj = new object();
        [ApiAttr("archives.stylebox.page.get", "分页查询数据")]
        public CloudDataEntity PageQuery()
        {
            var ret = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DataAccess.DAStyleBox das = new DataAccess.DAStyleBox();
                var pt = new DbPageTable();
                // Page size and index come straight from the request parameters. The response
                // carries the page as JSON plus pt.RecordCount.
                pt.PageSize = self.Params.PageSize;
                pt.PageIndex = self.Params.PageIndex;
                //获取经过分页处理之后的数据
                pt = das.pageQuery(db, pt, self.Params);
                ret.Data = pt.ToJson();
                ret.RecordCount = pt.RecordCount;
            }
            return ret;
        }
        [ApiAttr("archives.stylebox.list.copy", "批量同步其它箱明细")]
        public void CopyList()
        {
            //检查箱号是否填写
            string boxid = self.Get("box_id").Value;
            self.VarIsEmpty("箱号", boxid);
            using (DbBase db = self.GetDbBase())
            {
                // The request body is an array of target boxes, and only each element's "id" is
                // read.
                DbArray boxdb = self.GetDbArray;
                DataAccess.DAStyleBox das = new DataAccess.DAStyleBox();
                // The source rows are loaded once, before the transaction starts, so every target
                // receives the same set of rows.
                var data = das.getSub(db, boxid);
                var boxs_da = new DSStyleBox(self.Params);
                // All clears, inserts and total updates for every target share this transaction.
                // They are committed together only after the loop finishes.
                db.BeginTransaction();
                foreach (DbObject box in boxdb)
                {
                    // The source box itself is skipped, so it is never emptied and refilled from
                    // itself.
                    if (box.GetString("id") != boxid)
                    {
                        //清空款式装箱明细
                        boxs_da.DeleteSub(db, box.GetString("id"));
                        //逐一插入款式对应的尺码
                        int nums = 0;
                        foreach (DbObject clothing in data)
                        {
                            // The target's total is the sum of the copied quantities. For example,
                            // rows with nums 3 and 5 give znums 8.
                            nums += clothing.GetInt32("nums");
                            boxs_da.AddSub(db, box.GetString("id"), clothing.GetString("clothing_id"), clothing.GetInt32("nums"));
                        }
                        //更新备装箱数量
                        boxs_da.UpdateStyleBox(db, new
                        {
                            znums = nums
                        }, box.GetString("id"));
                    }
                }
                db.Commit();
            }
        }
        [ApiAttr("archives.stylebox.list.add", "批量添加款式装箱记录")]
        public CloudDataEntity BatchAdd()
        {
            var ret = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                    // A count of 0 is rejected. A negative count passes this check, the loop never
                    // runs, and an empty array is committed and returned.
                    int nums = self.Get("filter_nums").AsInt32;
                    string salestype = self.Get("salestype").AsString;
                    if (nums == 0)
                    {
                        throw new ResultException("没有设置批量生成的箱数量！");
                    }
                    db.BeginTransaction();
                    var tdas = new DataAccess.DAStyleBox();
                    DbArray boxs = new DbArray();
                    // Each getBoxid call runs after the previous iteration's add, inside the same
                    // open transaction.
                    for (int _i = 1; _i <= nums; _i++)
                    {
                        //追加年月日供箱号使用
                        string boxid = DateTime.Now.ToString("yyMMdd");
                        //提取数位，当前位+1的箱号，供录入使用
                        boxid = tdas.getBoxid(db, boxid);
                        //对象
                        var edit = new
                        {
                            id = self.NewId,//流水帐号
                            states = 0,//状态
                            boxid = boxid,//箱号
                            znums = 0,//总装数
                            salestype = salestype,//内外销
                            cr_date = self.GetDate,//录入日期
                            up_date = self.GetDate,//修改日期
                            cr_name = self.UserName,//录入人
                            up_name = self.UserName,//修改人
                            sure = false//是否审核
                        };
                        // The returned object copies only a subset of the inserted fields: id,
                        // boxid, states, znums (always 0), creation stamps and salestype.
                        DbObject box = new DbObject();
                            box.Set("id", edit.id);
                            box.Set("boxid", boxid);
                            box.Set("states", edit.states);
                            box.Set("znums", 0);
                            box.Set("cr_date", edit.cr_date);
                            box.Set("cr_name", edit.cr_name);
                            box.Set("salestype", salestype);
                        boxs.Add(box);

                        tdas.add(db, edit);
                    }
                    db.Commit();
                    // The response is the JSON array of every box created in this call, in
                    // creation order.
                    ret.Data = JsonHelper.ModelToJson<DbArray>(boxs);
            }
            return ret;
        }
        [ApiAttr("archives.stylebox.item.add", "添加款式装箱记录")]
        public CloudDataEntity Add()
        {
            var ret = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                // The lock holds across both getBoxid and add, so one Add on this instance cannot
                // read a box number before another has inserted its row.
                lock (lockobj)
                {
                    DataAccess.DAStyleBox tdas = new DataAccess.DAStyleBox();
                
                    DbObject parameters = self.GetDbObject;
                    //追加年月日供箱号使用
                    string boxid = DateTime.Now.ToString("yyMMdd");
                    //提取数位，当前位+1的箱号，供录入使用
                    boxid = tdas.getBoxid(db, boxid);
                    //对象
                    var edit = new
                    {
                        id = parameters.GetValue("id"),//流水帐号
                        states = 0,//状态
                        boxid = boxid,//箱号
                        znums = parameters.GetValue("znums"),//总装数
                        comment = parameters.GetValue("comment"),//备注
                        salestype = parameters.GetValue("salestype"),//内外销
                        setdepot_id = parameters.GetValue("setdepot_id"),//发货仓库
                        depot_id = parameters.GetValue("depot_id"),//收货仓库
                        cr_date = self.GetDate,//录入日期
                        up_date = self.GetDate,//修改日期
                        cr_name = self.UserName,//录入人
                        up_name = self.UserName,//修改人
                        sure = false//是否审核
                    };
                    tdas.add(db, edit);
                    // Only the generated box number is returned, not the row id.
                    ret.Data = boxid;
                }
            }
            return ret;
        }
        [ApiAttr("archives.stylebox.item.del", "删除款式装箱记录")]
        public void Del()
        {
            var edit_id = self.Get("id").Value;
            self.CheckStringParams("箱号", edit_id, true, 301);
            using (DbBase db = self.GetDbBase())
            {
                DataAccess.DAStyleBox das = new DataAccess.DAStyleBox();
                // The row is read first so that an audited box (sure true) is rejected before the
                // packing-list check and before the delete.
                var data = das.getItem(db, edit_id);
                if (data.GetBoolean("sure"))
                {
                    throw new ResultException("已审核，不允许此操作！");
                }
                checkczBox(db, edit_id);
                das.del(db, edit_id);
            }
        }

        [ApiAttr("archives.stylebox.item.edit", "编辑款式装箱记录")]
        public void Edit()
        {
            using (DbBase db = self.GetDbBase())
            {
                DbObject dboarguments = self.GetDbObject;
                // Only comment, sales type, the two depots and the update stamps change. The box
                // number, total, state and audit flag are left untouched.
                var edit = new
                {
                    comment = dboarguments.GetValue("comment"),//备注
                    salestype = dboarguments.GetValue("salestype"),//内外销
                    setdepot_id = dboarguments.GetValue("setdepot_id"),//发货仓库
                    depot_id = dboarguments.GetValue("depot_id"),//收货仓库
                    up_date = self.GetDate,//修改日期
                    up_name = self.UserName,//修改人
                };
                DataAccess.DAStyleBox das = new DataAccess.DAStyleBox();
                // The target row is chosen by the request's "id".
                das.edit(db, edit, new { id = dboarguments.GetString("id") });
            }
        }
        [ApiAttr("archives.stylebox.sub.add", "添加装箱明细")]
        public void AddSub()
        {
            using (DbBase db = self.GetDbBase())
            {
                DbObject dboarguments = self.GetDbObject;
                // An empty request body returns without touching the database.
                if (dboarguments.Count == 0) return;
                DataAccess.DAStyleBox das = new DataAccess.DAStyleBox();
                // The whole request object is passed to addSub. No total refresh or header stamp
                // update follows here, unlike EditSub.
                das.addSub(db, dboarguments);
            }
        }
        [ApiAttr("archives.stylebox.sub.edit", "编辑装箱明细")]
        public void EditSub()
        {
            using (DbBase db = self.GetDbBase())
            {
                DbObject dboarguments = self.GetDbObject;
                if (dboarguments.Count == 0) return;
                DataAccess.DAStyleBox das = new DataAccess.DAStyleBox();
                das.editSub(db, dboarguments);
                //调总数
                das.refreshSummary(db, dboarguments.GetString("code"));
                //更新主表状态
                das.edit(db,
                    new
                    {
                        up_date = self.GetDate,
                        up_name = self.UserName
                    },
                    new { id = dboarguments.GetString("code") });
            }
        }
        [ApiAttr("archives.stylebox.sub.del", "删除装箱明细")]
        public void DelSub()
        {
            using (DbBase db = self.GetDbBase())
            {
                DbObject dboarguments = self.GetDbObject;
                string edit_id = dboarguments.GetString("id");
                // Only the detail id is checked. The "code" used for the total refresh is read
                // without validation.
                self.CheckStringParams("款号明细", edit_id, true, 301);
                DataAccess.DAStyleBox das = new DataAccess.DAStyleBox();
                das.delSub(db, edit_id);
                //调总数
                das.refreshSummary(db, dboarguments.GetString("code"));
            }
        }
        [ApiAttr("archives.stylebox.chksure.set", "审核箱档案")]
        public void ChkSure()
        {
            string id = self.Get("id").Value;
            self.VarIsEmpty("箱号", id);
            using (DbBase db = self.GetDbBase())
            {
                // A true value audits the box. Any other value reverts it through unsure.
                bool sure = self.Get("sure").AsBoolean;
                if (sure)
                {
                    this.sure(db, id);
                }
                else
                {
                    this.unsure(db, id);
                }
            }
        }
        private void sure(DbFactory db, string id)
        {
            DataAccess.DAStyleBox das = new DataAccess.DAStyleBox();
            // Auditing sets both sure and states to 1 and records who changed it and when.
            das.edit(db, new { sure = 1, states = 1, up_date = self.GetDate, up_name = self.UserName }, new { id = id });
        }
        private void unsure(DbFactory db, string id)
        {
            DataAccess.DAStyleBox das = new DataAccess.DAStyleBox();
            string up_date = null;
            // Un-auditing writes a null update date and an empty updater name. It clears the
            // update stamp instead of recording the user who reverted it.
            das.edit(db, new { sure = 0, states = 0, up_date = up_date, up_name = "" }, new { id = id });
        }
        /// <summary>
        /// 检查装箱单是否有此箱被使用
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        private void checkczBox(DbFactory db, string id)
        {
            DataAccess.DAStyleBox das = new DataAccess.DAStyleBox();
            // A box that any packing list still uses cannot be deleted, whatever its audit state.
            if (das.existsczbox(db, id))
            {
                throw new ResultException("已有装箱单使用，不允许此操作！");
            }
        }
    }
}
