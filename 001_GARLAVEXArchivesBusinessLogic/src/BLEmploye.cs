/*
 * Serves the salesperson archive API: each public method is bound to an action name through
 * ApiAttr, reads its input from self (Params, GetDbObject, Get), opens one DbBase in a using block
 * and hands the work to a new DAEmploye. The add paths check required strings, reject an id/code
 * pair that ExistsWhere reports, and then insert an anonymous row whose _states value is 0 for a
 * back-office add or 1 for an offline POS add. Edit, ChangeDepot and EditStates write first and
 * then publish a copy of the request parameters to RabbitMQ under EnumProducterType.Employe with
 * the salesperson id, so the message goes out only after the database calls return.
 */
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.BusinessLogic.enums;
using Cloud.Public.BusinessLogic.RabbitMQ;
using Cloud.Public.DataAccess;
using Cloud.Public.Entity;
using GARLAVEX.Archives.DataAccess;
using System;
using System.Data;
using System.Text;

namespace GARLAVEX.Archives.BusinessLogic
{
    [ApiAttr("营业员档案业务")]
    public class BLEmploye : BaseBusiness
    {
        //营业员所属店铺查询
        #region 查询店铺列表 archives.employe.depot.get
        [ApiAttr("archives.employe.depot.get", "查询店铺列表")]
        public CloudDataEntity QueryDepot()
        {
            // Returns a depot tree for a picker as JSON in Data: a root node first, then one child
            // for each row from getDepotList.
            CloudDataEntity entityResult = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                DAEmploye da = new DAEmploye();

                // Request parameters pass straight through, so any filtering of depots is decided
                // by getDepotList.
                DbArray arr = da.getDepotList(dbBase, self.Params);

                DbArray arrData = new DbArray();
                DbObject objItem = new DbObject();
                // The root key is held in key so every child below can point back to it through
                // parentid, while the root's own parentid of -1 marks it as top level.
                long key = self.OrderId;
                objItem.Add("key", key);
                objItem.Add("parentid", -1);
                // The root puts a display label in depotid and leaves s_name and depot_id empty.
                objItem.Add("depotid", "所有营业员");
                objItem.Add("s_name", "");
                objItem.Add("depot_id", "");
                //第一个添加初始值
                arrData.Add(objItem);
                // Example: two depot rows give three objects, the root with parentid -1 and two
                // children whose parentid equals the root key; an empty depot list gives only the
                // root.
                foreach (DbObject row in arr)
                {
                    objItem = new DbObject();
                    // Each child takes its own key from self.OrderId read at this point, apart
                    // from the root's key held in key.
                    objItem.Add("key", self.OrderId);
                    objItem.Add("parentid", key);
                    objItem.Add("depotid", row.GetString("depotid"));
                    objItem.Add("s_name", row.GetString("s_name"));
                    // The depot row's id column is exposed as depot_id, while its depotid column
                    // stays under depotid.
                    objItem.Add("depot_id", row.GetString("id"));
                    arrData.Add(objItem);
                }

                entityResult.Data = JsonHelper.ModelToJson(arrData);

            }//end using

            return entityResult;
        }
        #endregion

        #region 分页查询营业员档案 archives.employe.page.get
        [ApiAttr("archives.employe.page.get", "分页查询营业员档案")]
        public CloudDataEntity PageQueryEmploye()
        {
            // Only the page number is set here; PageQuery fills the page table from the request
            // parameters, and the page goes back as JSON with the total in RecordCount.
            CloudDataEntity entityResult = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                DAEmploye da = new DAEmploye();
                DbPageTable pagingIndex = new DbPageTable();
                // pageindex is read from the request and converted with ToInt32; page size and
                // filters are left to PageQuery.
                pagingIndex.PageIndex = self.Get("pageindex").ToInt32();
                pagingIndex = da.PageQuery(dbBase, pagingIndex, self.Params);
                entityResult.Data = pagingIndex.ToJson();
                entityResult.RecordCount = pagingIndex.RecordCount;
            }//end using

            return entityResult;
        }
        #endregion

        #region 新增营业员 archives.employe.item.add
        [ApiAttr("archives.employe.item.add", "新增营业员")]
        public CloudDataEntity Add()
        {
            CloudDataEntity entityResult = new CloudDataEntity();
            using (DbBase dbBase = self.GetDbBase())
            {
                DAEmploye da = new DAEmploye();
                DbObject o = self.GetDbObject;
                // id, name and depot_id must be non-empty; code is not required here because it
                // may be generated below.
                self.CheckStringParams("营业员编号", o.GetString("id"), true);
                self.CheckStringParams("营业员名称", o.GetString("name"), true);
                self.CheckStringParams("营业员所在店铺", o.GetString("depot_id"), true);

                // The duplicate test uses the posted id and code, and a match stops the add with
                // ResultException before any write.
                bool exists = da.ExistsWhere(dbBase, o.GetString("id"), o.GetString("code"));
                if (exists)
                {
                    throw new ResultException("营业员编号已经存在！");
                }
                if (String.IsNullOrWhiteSpace(o.GetString("depot_id")))
                {
                    throw new ResultException("店铺编号不能为空！");
                }
                string empcode = o.GetString("code");
                // When system parameter P1002007 is on, the posted code is replaced by one from
                // getEmpCode for the chosen depot, and whichever code is used is returned to the
                // caller in Data.
                if (self.SystemParams.GetBoolean("P1002007"))
                {
                    //自动生成营业员编号时使用
                    empcode = da.getEmpCode(dbBase, o.GetString("depot_id"));
                }
                entityResult.Data = empcode;

                //必填校验
                TableCheckEmpty checkTool = new TableCheckEmpty();
                // CheckEmpty is given 100103 and the whole posted object; Edit passes the same
                // value, so both paths run the same required-field check.
                checkTool.CheckEmpty(dbBase, 100103, o);

                // The insert row has _states 0 and takes updator and d_updated from the session,
                // not the request; unlike AddPos and Edit it carries no st_work or ec_vs_set.
                var entity = new
                {
                    id = o.GetValue("id"),
                    _states = 0,
                    code = empcode,
                    name = o.GetValue("name"),
                    helpid = o.GetValue("helpid"),
                    depot_id = o.GetValue("depot_id"),
                    st_sex = o.GetValue("st_sex"),
                    st_dut = o.GetValue("st_dut"),
                    st_num = o.GetValue("st_num"),
                    st_phone = o.GetValue("st_phone"),
                    st_sacle = o.GetValue("st_sacle"),
                    st_birthday = o.GetValue("st_birthday"),
                    st_entry = o.GetValue("st_entry"),
                    st_leave = o.GetValue("st_leave"),
                    st_area = o.GetValue("st_area"),
                    st_address = o.GetValue("st_address"),
                    bytake = o.GetValue("bytake"),
                    image_url = o.GetValue("image_url"),
                    comment = o.GetValue("comment"),
                    updator = self.UserName,
                    d_updated = self.GetDate,
                    guid = "123"
                };
                da.addEmp(dbBase, entity);
            }//end using

            return entityResult;
        }
        #endregion

        #region 新增营业员-上传营业员离线POS使用 archives.employe.item.add.pos
        [ApiAttr("archives.employe.item.add.pos", "新增营业员-上传营业员离线POS使用")]
        public void AddPos()
        {
            // Offline POS upload: code is required because no code is generated on this path, and
            // no CheckEmpty runs, so only the four string checks and the duplicate test come
            // before the insert.
            using (DbBase dbBase = self.GetDbBase())
            {
                DAEmploye da = new DAEmploye();
                DbObject o = self.GetDbObject;
                self.CheckStringParams("营业员编号", o.GetString("id"), true);
                self.CheckStringParams("营业员编号", o.GetString("code"), true);
                self.CheckStringParams("营业员名称", o.GetString("name"), true);
                self.CheckStringParams("营业员所在店铺", o.GetString("depot_id"), true);

                bool exists = da.ExistsWhere(dbBase, o.GetString("id"), o.GetString("code"));
                if (exists)
                {
                    throw new ResultException("营业员编号已经存在！");
                }

                // The posted code is stored unchanged and nothing is returned to the caller.
                var entity = new
                {
                    id = o.GetValue("id"),
                    _states = 1,//离线POS增加的营业员
                    code = o.GetValue("code"),
                    name = o.GetValue("name"),
                    helpid = o.GetValue("helpid"),
                    depot_id = o.GetValue("depot_id"),
                    st_sex = o.GetValue("st_sex"),
                    st_dut = o.GetValue("st_dut"),
                    st_num = o.GetValue("st_num"),
                    st_phone = o.GetValue("st_phone"),
                    st_sacle = o.GetValue("st_sacle"),
                    st_birthday = o.GetValue("st_birthday"),
                    st_entry = o.GetValue("st_entry"),
                    st_leave = o.GetValue("st_leave"),
                    st_area = o.GetValue("st_area"),
                    st_address = o.GetValue("st_address"),
                    st_work = o.GetValue("st_work"),
                    bytake = o.GetValue("bytake"),
                    image_url = o.GetValue("image_url"),
                    comment = o.GetValue("comment"),
                    updator = self.UserName,
                    d_updated = self.GetDate,
                    ec_vs_set = o.GetValue("ec_vs_set")
                };
                da.addEmp(dbBase, entity);
            }//end using
        }
        #endregion

        #region 删除营业员 archives.employe.item.del
        [ApiAttr("archives.employe.item.del", "删除营业员")]
        public void Del()
        {
            using (DbBase dbBase = self.GetDbBase())
            {
                // The id comes from the request parameters and must be non-empty; delItem does the
                // removal and no queue message is sent.
                string id = self.Get("id").Value;
                self.CheckStringParams("营业员编号", id, true);
                DAEmploye da = new DAEmploye();
                da.delItem(dbBase, id);
            }//end using
        }
        #endregion

        #region 编辑营业员 archives.employe.item.edit
        [ApiAttr("archives.employe.item.edit", "编辑营业员")]
        public void Edit()
        {
            using (DbBase dbBase = self.GetDbBase())
            {
                DAEmploye da = new DAEmploye();
                DbObject o = self.GetDbObject;
                // All four keys are required here, including code, since the posted code is
                // written as is.
                self.CheckStringParams("营业员编号", o.GetString("id"), true);
                self.CheckStringParams("营业员编号", o.GetString("code"), true);
                self.CheckStringParams("营业员名称", o.GetString("name"), true);
                self.CheckStringParams("营业员所在店铺", o.GetString("depot_id"), true);

                // The same ExistsWhere test as in Add runs with the posted id and code, and a
                // match aborts before CheckEmpty and the update.
                if (da.ExistsWhere(dbBase, o.GetString("id"), o.GetString("code")))
                {
                    throw new ResultException("营业员编号已经存在！");
                }
                //必填校验
                TableCheckEmpty checkTool = new TableCheckEmpty();
                checkTool.CheckEmpty(dbBase, 100103, o);

                // The update row leaves out id and _states; id goes separately to editEmp to pick
                // the record, and password is taken from the request.
                var entity = new
                {
                    code = o.GetValue("code"),
                    name = o.GetValue("name"),
                    helpid = o.GetValue("helpid"),
                    depot_id = o.GetValue("depot_id"),
                    st_sex = o.GetValue("st_sex"),
                    st_dut = o.GetValue("st_dut"),
                    st_num = o.GetValue("st_num"),
                    st_phone = o.GetValue("st_phone"),
                    st_sacle = o.GetValue("st_sacle"),
                    st_birthday = o.GetValue("st_birthday"),
                    st_entry = o.GetValue("st_entry"),
                    st_leave = o.GetValue("st_leave"),
                    st_area = o.GetValue("st_area"),
                    st_address = o.GetValue("st_address"),
                    st_work = o.GetValue("st_work"),
                    bytake = o.GetValue("bytake"),
                    image_url = o.GetValue("image_url"),
                    comment = o.GetValue("comment"),
                    updator = self.UserName,
                    d_updated = self.GetDate,
                    ec_vs_set = o.GetValue("ec_vs_set"),
                    password = o.GetValue("password")
                };
                // The queue message follows editEmp: self.Params is serialized to JSON and read
                // back as a CloudParamEntity, and that object is sent with the Employe type and
                // the salesperson id.
                da.editEmp(dbBase, entity, o.GetString("id"));
                ////发送Rabbitmq队列
                ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson(self.Params)), EnumProducterType.Employe, o.GetString("id"));

            }//end using
        }
        #endregion

        #region 营业员转店 archives.employe.dpt.edit
        [ApiAttr("archives.employe.dpt.edit", "营业员转店")]
        public void ChangeDepot()
        {
            using (DbBase dbBase = self.GetDbBase())
            {
                // Both id and the target depot_id come from the request and must be non-empty.
                string id = self.Get("id").Value;
                string depot_id = self.Get("depot_id").Value;
                self.CheckStringParams("营业员编号", id, true);
                self.CheckStringParams("店铺编号", depot_id, true);
                DAEmploye da = new DAEmploye();
                // The depot is updated first, then a flow record stores the new depot, the current
                // date and the user for the same id, and the queue message is sent only after both
                // calls return.
                da.EditChangeDepot(dbBase, depot_id, id);
                da.AddChangeDepotFlow(dbBase, depot_id, self.GetDate, self.UserName, id);
                ////发送Rabbitmq队列
                ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson(self.Params)), EnumProducterType.Employe, id);
            }//end using
        }
        #endregion

        #region 营业员状态编辑 archives.employe.states.edit
        [ApiAttr("archives.employe.states.edit", "营业员状态编辑")]
        public void EditStates()
        {
            using (DbBase dbBase = self.GetDbBase())
            {
                // The transaction opens before input is read, so a failed id check happens inside
                // it; the status write and the WeChat unbinding below commit together.
                dbBase.BeginTransaction();

                string id = self.Get("id").Value;
                // states is converted with ToInt32 and not range-checked here; only -3 and -1
                // trigger the extra step.
                int states = self.Get("states").ToInt32();
                self.CheckStringParams("id", id, true);
                DAEmploye da = new DAEmploye();
                da.EditStates(dbBase, states, id);
                //状态为-3或-1时清除微信绑定
                if(states == -3||states == -1)
                {
                    da.CleanEmployeWeiXinOpenBind(dbBase,id);
                }
                // Commit comes before the queue message, so consumers hear only of a committed
                // change; an exception before this line skips both the commit and the message.
                dbBase.Commit();

                ////发送Rabbitmq队列
                ProducterHelper.SendRabbitMQ(JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson(self.Params)), EnumProducterType.Employe, id);
            }//end using


        }
        #endregion
    }
}
