/*
 * Exposes style-archive operations as API endpoints. Each method reads request values, opens a
 * DbBase through GetDbBase inside a using block and hands the SQL work to a new DAStyle. Most
 * writes then publish a Styles message through the RabbitMQ producer, carrying either one style id
 * or a list of ids. Image-URL edits also write Redis keys built from BaseDB_Name and the style
 * code. Applying a style, whether singly, in a batch or by setting state 1, first runs a
 * color/size check and two size-group checks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using GARLAVEX.Archives.DataAccess;
using Cloud.DataService.BusinessLogic;
using RabbitMQ = Cloud.Public.BusinessLogic.RabbitMQ;

namespace GARLAVEX.Archives.BusinessLogic
{
    /// <summary>
    /// Derives from BaseBusiness, which supplies GetDbBase, GetDbObject, Get, CheckStringParams,
    /// UserName, GetDate and self.Params. No method keeps state between calls; each one builds its
    /// own DAStyle and connection.
    /// </summary>
    [ApiAttr("档案管理-款式档案-业务")]
    public class BLStyle : BaseBusiness
    {
        #region 增删改查


        /// <summary>
        /// Creates a style row from the request object. It runs the configured empty-field check,
        /// builds the column set, requires id, code and name, lets CheckData look for conflicts and
        /// then inserts inside a transaction. No message is published here, unlike Edit.
        /// </summary>
        [ApiAttr("archives.style.item.add", "增加款式档案")]
        public void Add()
        {
            using (var db = GetDbBase())
            {
                var da = new DAStyle();

                DbObject p = GetDbObject;

                //检查字段非空验证
                TableCheckEmpty checkTool = new TableCheckEmpty();
                // The table code 100102 is the same one Edit passes, so both paths apply one set
                // of required-field rules before any row is built.
                checkTool.CheckEmpty(db, 100102, p);

                // Text keys (id, styleid, s_name, helpid, st_xz) are read with GetString and the
                // rest with GetValue, passed on as they come. sub_id starts at 0 and state at 1.
                // The creator comes from the logged-in user, and both cr_date and update_date come
                // from GetDate.
                var p1 = new
                {
                    id = p.GetString("id"),
                    sub_id = 0,
                    styleid = p.GetString("styleid"),
                    s_name = p.GetString("s_name"),
                    helpid = p.GetString("helpid"),
                    brand_id = p.GetValue("brand_id"),
                    st_brand = p.GetValue("st_brand"),
                    st_year = p.GetValue("st_year"),
                    st_month = p.GetValue("st_month"),
                    st_dl = p.GetValue("st_dl"),
                    st_xl = p.GetValue("st_xl"),
                    st_cloth = p.GetValue("st_cloth"),
                    st_xz = p.GetString("st_xz"),
                    st_type = p.GetValue("st_type"),
                    st_sex = p.GetValue("st_sex"),
                    st_pitch = p.GetValue("st_pitch"),
                    st_patern = p.GetValue("st_patern"),
                    st_bd = p.GetValue("st_bd"),
                    st_selltype = p.GetValue("st_selltype"),
                    st_form = p.GetValue("st_form"),
                    st_stylist = p.GetValue("st_stylist"),
                    st_price = p.GetValue("st_price"),
                    image_url = p.GetValue("image_url"),
                    j_price = p.GetValue("j_price"),
                    x_price = p.GetValue("x_price"),
                    pj_price = p.GetValue("pj_price"),
                    px_price = p.GetValue("px_price"),
                    j_cost = p.GetValue("j_cost"),
                    h_cost = p.GetValue("h_cost"),
                    unit = p.GetValue("unit"),
                    comment = p.GetValue("comment"),
                    style_label = p.GetValue("style_label"),
                    st_material = p.GetValue("st_material"),
                    st_template = p.GetValue("st_template"),
                    st_element = p.GetValue("st_element"),
                    st_colour = p.GetValue("st_colour"),
                    st_clothlen = p.GetValue("st_clothlen"),
                    st_outside = p.GetValue("st_outside"),
                    st_thickness = p.GetValue("st_thickness"),
                    st_dh_month = p.GetValue("st_dh_month"),
                    st_dh_type = p.GetValue("st_dh_type"),
                    st_dh_date = p.GetValue("st_dh_date"),
                    st_attribute = p.GetValue("st_attribute"),
                    st_color_system = p.GetValue("st_color_system"),
                    st_color_block = p.GetValue("st_color_block"),
                    st_buyer = p.GetValue("st_buyer"),
                    supplier_id = p.GetValue("supplier_id"),
                    st_wl = p.GetValue("st_wl"),
                    st_ages = p.GetValue("st_ages"),
                    st_mbtype = p.GetValue("st_mbtype"),
                    st_sell_label = p.GetValue("st_sell_label"),
                    state = 1,
                    st_produces = p.GetValue("st_produces"),
                    st_ec1 = p.GetValue("st_ec1"),
                    st_ec2 = p.GetValue("st_ec2"),
                    st_ec3 = p.GetValue("st_ec3"),
                    st_weight = p.GetValue("st_weight"),
                    st_deser = p.GetValue("st_deser"),
                    cr_name = this.UserName,
                    cr_date = GetDate,
                    update_date = GetDate,
                    rptsizegrp_id = p.GetValue("rptsizegrp_id"),
                    st_htdate = p.GetValue("st_htdate"),
                    st_supplier1 = p.GetValue("st_supplier1"),
                    st_supplier2 = p.GetValue("st_supplier2"),
                    st_supplier3 = p.GetValue("st_supplier3"),
                    st_supplier4 = p.GetValue("st_supplier4")
                };

                // Each required check passes code 301. These run after CheckEmpty, so the
                // field-level rules have already been applied by this point.
                this.CheckStringParams("id", p1.id, true, 301);
                this.CheckStringParams("款式编码", p1.styleid, true, 301);
                this.CheckStringParams("款式名称", p1.s_name, true, 301);

                // Only these four values go to CheckData; none of the other columns take part in
                // the conflict check.
                da.CheckData(db, new { p1.id, p1.styleid, p1.s_name, p1.helpid });
                // Only the insert sits inside the transaction. Every check above runs before it
                // opens, so a failing check throws before anything is begun.
                db.BeginTransaction();
                da.Add(db, p1);
                db.Commit();
            }
        }

        /// <summary>
        /// Deletes by id straight away, without the document-check procedure that DelStyle calls
        /// first.
        /// </summary>
        [ApiAttr("archives.style.item.del", "删除款式档案")]
        public void Del()
        {
            using (var db = GetDbBase())
            {
                DAStyle da = new DAStyle();
                string id = this.Get("id").Value;

                this.CheckStringParams("id", id, true, 301);

                db.BeginTransaction();
                da.Del(db, id);
                db.Commit();

            }
        }

        /// <summary>
        /// Reads the "id" parameter but treats it as the style code, handing it to both the check
        /// procedure and delStyle as style_id. The code is validated before the connection is
        /// opened, so a missing code fails without touching the database.
        /// </summary>
        [ApiAttr("archives.style.item.bus.del", "删除启用过的款式")]
        public void DelStyle()
        {
            string styleid = this.Get("id").Value;

            CheckStringParams("款式编码", styleid, true, 301);
            using (var db = GetDbBase())
            {

                //检查款式单据
                db.Execute("[proc_check_stylestates] @style_id,-1,-1,1", new { style_id = styleid });
                // The check procedure runs before the transaction opens. Here it gets the style
                // code, -1 for color and size, and a final 1, while DelStyleColor and DelStyleSize
                // pass 2 and 3 with their own key filled in. If that call throws, the delete is
                // never reached.
                DAStyle da = new DAStyle();
                db.BeginTransaction();
                //更新店铺商品中款式删除状态
                da.delStyle(db, new { style_id = styleid });
                db.Commit();
            }
        }

        /// <summary>
        /// Follows the same sequence as DelStyle for one style and color pair. The check call gets
        /// the color in its second slot and -1 for size, then delstyleColor runs in its own
        /// transaction.
        /// </summary>
        [ApiAttr("archives.style.item.color.del", "删除款色数据")]
        public void DelStyleColor()
        {
            string sid = this.Get("style_id").Value;
            string cid = this.Get("color_id").Value;

            CheckStringParams("款式编码", sid, true, 301);
            CheckStringParams("颜色编号", cid, true, 301);
            using (var db = GetDbBase())
            {
                //检查款式单据
                db.Execute("[proc_check_stylestates] @style_id,@color_id,-1,2", new { style_id = sid, color_id = cid });
                DAStyle da = new DAStyle();
                db.BeginTransaction();
                //更新店铺商品中款式颜色的删除状态
                da.delstyleColor(db, sid, cid);
                db.Commit();
            }
        }

        /// <summary>
        /// The size fills the third slot of the check call and color is passed as -1. Both codes
        /// must be non-empty before the connection is opened.
        /// </summary>
        [ApiAttr("archives.style.item.size.del", "删除款码数据")]
        public void DelStyleSize()
        {
            string sid = this.Get("style_id").Value;
            string size = this.Get("size_id").Value;

            CheckStringParams("款式编码", sid, true, 301);
            CheckStringParams("尺码", size, true, 301);

            using (var db = GetDbBase())
            {

                //检查款式单据
                db.Execute("[proc_check_stylestates] @style_id,-1,@size_id,3", new { style_id = sid, size_id = size });
                DAStyle da = new DAStyle();
                db.BeginTransaction();
                //更新店铺商品中款式码的删除状态
                da.delstyleSize(db, sid, size);
                db.Commit();
            }
        }

        /// <summary>
        /// Updates an existing style keyed by id. It refuses a change of style code once
        /// Existsclothingsub reports related rows, then applies the same empty-field check as Add.
        /// After validation and CheckData it writes without a transaction, then publishes a Styles
        /// message for the id.
        /// </summary>
        [ApiAttr("archives.style.item.edit", "编辑款式档案")]
        public void Edit()
        {
            using (var db = GetDbBase())
            {
                DAStyle da = new DAStyle();

                DbObject p = GetDbObject;
                string id = p.GetString("id");
                //判断款式编码是否允许修改
                DbObject dbobj = da.GetStyle(db, p.GetString("id"));
                // The stored row is read first so the codes can be compared. For example, stored
                // "A100", requested "A101" and Existsclothingsub true raises the error; an
                // unchanged code skips that lookup entirely.
                if (dbobj.GetString("styleid") != p.GetString("styleid"))
                {
                    if (da.Existsclothingsub(db, new { id = p.GetString("id") }))
                    {
                        throw new ResultException("款号资料已生成，不允许修改款式编码！");
                    }
                }

                //检查字段非空验证
                TableCheckEmpty checkTool = new TableCheckEmpty();
                checkTool.CheckEmpty(db, 100102, p);

                // Unlike Add, this object has no id, state, sub_id or creator fields. It adds the
                // four st_sup_* fields and update_name, and the id travels separately as the key
                // argument to da.Edit.
                var p1 = new
                {
                    styleid = p.GetString("styleid"),
                    s_name = p.GetString("s_name"),
                    helpid = p.GetString("helpid"),
                    brand_id = p.GetValue("brand_id"),
                    st_brand = p.GetValue("st_brand"),
                    st_year = p.GetValue("st_year"),
                    st_month = p.GetValue("st_month"),
                    st_dl = p.GetValue("st_dl"),
                    st_xl = p.GetValue("st_xl"),
                    st_cloth = p.GetValue("st_cloth"),
                    st_type = p.GetValue("st_type"),
                    st_xz = p.GetString("st_xz"),
                    st_sex = p.GetValue("st_sex"),
                    st_pitch = p.GetValue("st_pitch"),
                    st_patern = p.GetValue("st_patern"),
                    st_bd = p.GetValue("st_bd"),
                    st_selltype = p.GetValue("st_selltype"),
                    st_form = p.GetValue("st_form"),
                    st_stylist = p.GetValue("st_stylist"),
                    st_price = p.GetValue("st_price"),
                    j_price = p.GetValue("j_price"),
                    x_price = p.GetValue("x_price"),
                    pj_price = p.GetValue("pj_price"),
                    px_price = p.GetValue("px_price"),
                    j_cost = p.GetValue("j_cost"),
                    h_cost = p.GetValue("h_cost"),
                    unit = p.GetValue("unit"),
                    comment = p.GetValue("comment"),
                    image_url = p.GetValue("image_url"),
                    style_label = p.GetValue("style_label"),
                    st_htdate = p.GetValue("st_htdate"),
                    st_material = p.GetValue("st_material"),
                    st_template = p.GetValue("st_template"),
                    st_element = p.GetValue("st_element"),
                    st_colour = p.GetValue("st_colour"),
                    st_clothlen = p.GetValue("st_clothlen"),
                    st_outside = p.GetValue("st_outside"),
                    st_thickness = p.GetValue("st_thickness"),
                    st_dh_month = p.GetValue("st_dh_month"),
                    st_dh_type = p.GetValue("st_dh_type"),
                    st_dh_date = p.GetValue("st_dh_date"),
                    st_attribute = p.GetValue("st_attribute"),
                    st_color_system = p.GetValue("st_color_system"),
                    st_color_block = p.GetValue("st_color_block"),
                    st_buyer = p.GetValue("st_buyer"),
                    supplier_id = p.GetValue("supplier_id"),
                    st_wl = p.GetValue("st_wl"),
                    st_ages = p.GetValue("st_ages"),
                    st_mbtype = p.GetValue("st_mbtype"),
                    st_sell_label = p.GetValue("st_sell_label"),
                    st_produces = p.GetValue("st_produces"),
                    st_ec1 = p.GetValue("st_ec1"),
                    st_ec2 = p.GetValue("st_ec2"),
                    st_ec3 = p.GetValue("st_ec3"),
                    st_weight = p.GetValue("st_weight"),
                    st_deser = p.GetValue("st_deser"),

                    st_supplier1 = p.GetValue("st_supplier1"),
                    st_supplier2 = p.GetValue("st_supplier2"),
                    st_supplier3 = p.GetValue("st_supplier3"),
                    st_supplier4 = p.GetValue("st_supplier4"),

                    st_sup_stycode = p.GetValue("st_sup_stycode"),
                    st_sup_styprice = p.GetValue("st_sup_styprice"),
                    st_sup_stydis = p.GetValue("st_sup_stydis"),
                    st_sup_stycard = p.GetValue("st_sup_stycard"),
                    update_name = this.UserName,
                    update_date = GetDate,
                    rptsizegrp_id = p.GetValue("rptsizegrp_id")
                };

                this.CheckStringParams("id", id, true, 301);
                this.CheckStringParams("款式编码", p1.styleid, true, 301);
                this.CheckStringParams("款式名称", p1.s_name, true, 301);

                // CheckData gets the existing id together with the new code, name and helpid, the
                // same shape of object as in Add.
                da.CheckData(db, new { id, p1.styleid, p1.s_name, p1.helpid });
                da.Edit(db, p1, id);

                // The params are written to JSON and read back into a new CloudParamEntity before
                // going to the producer. The message carries the style id under the key name "id",
                // and every publishing method below follows this same call pattern.
                RabbitMQ.ProducterHelper.SendRabbitMQ(
                     JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson<CloudParamEntity>(base.self.Params)),
                     RabbitMQ.EnumProducterType.Styles,
                     id,
                     null,
                     "id");
            }
        }

        /// <summary>
        /// Sets a style's state. Only states 1 triggers the color/size and size-group checks and
        /// da.ApplyStyle; any other value goes straight to da.EditStates.
        /// </summary>
        [ApiAttr("archives.style.states.edit", "编辑款式档案状态")]
        public void EditStates()
        {
            using (DbBase db = GetDbBase())
            {
                string id = this.Get("id").Value;
                int states = this.Get("states").ToInt32();

                this.CheckStringParams("id", id, true, 301);
                DAStyle da = new DAStyle();

                if (states == 1)
                {
                    da.CheckColorAndSize(db, id);
                    // The two checks have opposite polarity. CheckSizeGroup returning false means
                    // no size group is set, while CheckSizeGroupSize returning true means the
                    // sizes do not match the group. Both throw before the transaction begins.
                    if (da.CheckSizeGroup(db, id) == false)
                    {
                        throw new ResultException("没有设置款式尺码组！");
                    }
                    if (da.CheckSizeGroupSize(db, id))
                    {
                        throw new ResultException("款式尺码组与尺码组不匹配！");
                    }
                }

                // ApplyStyle, the state write and the user data-power update share one
                // transaction, which is committed only after all three have run.
                db.BeginTransaction();
                if (states == 1)
                {
                    da.ApplyStyle(db, new { id });
                }
                da.EditStates(db, states, GetDate, id, UserName);

                //应用会更新款的SIZE。
                //检查款信息的尺码，把用户-尺码信息添加到用户数据权限表中
                Cloud.Public.BusinessLogic.system.BLUserDataPower userpower = new Cloud.Public.BusinessLogic.system.BLUserDataPower(base.self.Params);
                // This runs for every state value, not only 1. It uses a BLUserDataPower built
                // from the current request params and is given the same db, so it runs within the
                // transaction opened above.
                userpower.ApplyStyle(db,id);

                db.Commit();

                // The message is sent only after Commit, so consumers hear about a change that has
                // already been saved.
                RabbitMQ.ProducterHelper.SendRabbitMQ(
                     JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson<CloudParamEntity>(base.self.Params)),
                     RabbitMQ.EnumProducterType.Styles,
                     id,
                     null,
                     "id");
            }
        }

        /// <summary>
        /// Copies attributes from the source style_id to the targets described by the request
        /// Params. It then asks GetCopyStyleId for the affected ids and publishes them as one list
        /// message with an empty single id. No transaction is opened here.
        /// </summary>
        [ApiAttr("archives.style.attr.copy.set", "拷贝款式属性")]
        public void CopyStyleToAtt()
        {
            string style_id = this.Get("style_id").Value;

            this.CheckStringParams("款式编号", style_id, true, 301);
            using (DbBase db = GetDbBase())
            {
                DAStyle da = new DAStyle();
                da.copyAttrToStylelist(db, style_id, base.self.Params);

                DbArray list = da.GetCopyStyleId(db, base.self.Params);

                RabbitMQ.ProducterHelper.SendRabbitMQ(
                    JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson<CloudParamEntity>(base.self.Params)),
                    RabbitMQ.EnumProducterType.Styles,
                    "", list, "id");
            }

        }

        /// <summary>
        /// Applies many draft styles in one call. The list comes from QueryFilter when filter_apply
        /// is present and from getStyleListStates0 otherwise. A style that fails a size-group check
        /// is skipped rather than aborting the batch, whereas ApplyStyle and EditStates throw.
        /// </summary>
        [ApiAttr("archives.style.list.apply", "批量应用草稿状态款式")]
        public void BatchApplyStyle()
        {
            using (DbBase db = GetDbBase())
            {
                //状态为草稿的款列表
                DAStyle da = new DAStyle();
                DbArray list = new DbArray();

                //根据查询条件获取款颜色尺码
                if (base.self.Params.CheckParameter("filter_apply"))
                {
                    list = da.QueryFilter(db, base.self.Params);
                }
                else //根据用户权限获取
                {
                    list = da.getStyleListStates0(db);
                }

                // An empty list returns before the system parameter is read, so nothing is written
                // or sent.
                if (list.Count == 0)
                {
                    return;
                }
                
                // The flag is read once before the loop. When it is true each applied style gets
                // its own message; when it is false no messages are sent at all.
                bool ok = SystemParamsHelper.GetParams().GetBoolean("P1001100"); 

                foreach (DbObject item in list)
                {
                    //更新款式颜色尺码
                    da.SetOnColorAndSize(db, item.GetString("id"));
                    if (da.CheckSizeGroup(db, item.GetString("id")) == false)
                    {
                        continue;
                    }
                    if (da.CheckSizeGroupSize(db, item.GetString("id")))
                    {
                        continue;
                    }
                    // Each style gets its own transaction, so an exception on one style stops the
                    // loop but leaves earlier styles committed. For example, with three drafts
                    // where the second has no size group, the first and third are applied and set
                    // to state 1.
                    db.BeginTransaction();
                    da.ApplyStyle(db, new { id = item.GetString("id") });
                    // The state change goes through the generic Edit with only states and
                    // update_date. EditStates instead calls da.EditStates and records the user
                    // name.
                    da.Edit(db, new { states = 1, update_date = GetDate }, item.GetString("id"));
                    db.Commit();

                    if(ok)
                    {
                        RabbitMQ.ProducterHelper.SendRabbitMQ(
                         JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson<CloudParamEntity>(base.self.Params)),
                         RabbitMQ.EnumProducterType.Styles,
                         item.GetString("id"),
                         null,
                         "id");
                    }

                }
            }

        }


        /// <summary>
        /// Runs the same three checks as EditStates does for state 1, then da.ApplyStyle. It opens
        /// no transaction and changes neither the state column nor the user data-power table.
        /// </summary>
        [ApiAttr("archives.style.item.apply", "应用款式")]
        public void ApplyStyle()
        {
            using (DbBase db = GetDbBase())
            {
                string id = this.Get("id").Value;

                this.CheckStringParams("款式编号", id, true, 301);

                DAStyle da = new DAStyle();
                //更新款式
                da.CheckColorAndSize(db, id);

                if (da.CheckSizeGroup(db, id) == false)
                {
                    throw new ResultException("没有设置尺码组！");
                }

                if (da.CheckSizeGroupSize(db, id))
                {
                    throw new ResultException("款式尺码与设置的尺码组不匹配！");
                }
                da.ApplyStyle(db, new { id = id });

                RabbitMQ.ProducterHelper.SendRabbitMQ(
                     JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson<CloudParamEntity>(base.self.Params)),
                     RabbitMQ.EnumProducterType.Styles,
                     id,
                     null,
                     "id");
            }
        }

        /// <summary>
        /// Only the page index is set here; da.Query receives the full Params for anything else it
        /// needs. Rows are returned through ModelTofastJSON with the total in RecordCount.
        /// </summary>
        [ApiAttr("archives.style.page.get", "分页查询款式档案")]
        public CloudDataEntity Query()
        {
            var re = new CloudDataEntity();

            using (DbBase db = GetDbBase())
            {
                var pageTable = new DbPageTable();
                pageTable.PageIndex = this.Get("pageindex").ToInt32();
                DAStyle da = new DAStyle();
                pageTable = da.Query(db, pageTable, base.self.Params);

                re.Data = JsonHelper.ModelTofastJSON<DbArray>(pageTable.Data);
                re.RecordCount = pageTable.RecordCount;
            }
            return re;
        }

        /// <summary>
        /// Returns a fixed list of column definitions without touching the database. It has 28
        /// entries numbered 100001 to 100029, with 100015 absent. Each entry pairs a field name
        /// with a caption and a number that varies per entry, and the remaining arguments are
        /// identical in every entry.
        /// </summary>
        [ApiAttr("archives.style.query.fields.get", "获取查询款式资料字段列表")]
        public CloudDataEntity GetQueryStylefields()
        {
            CloudDataEntity re = new CloudDataEntity();
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();
            list.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),
                new CloudFieldEntity(100002,"image_url","图片",77,"","",true,false,0),
                new CloudFieldEntity(100003,"styleid","款式编号",99,"","",true,false,0),
                new CloudFieldEntity(100004,"s_name","款式名称",88,"","",true,false,0),
                new CloudFieldEntity(100005,"brand_name","品牌名称",77,"","",true,false,0),
                new CloudFieldEntity(100006,"st_year","款式年份",55,"","",true,false,0),
                new CloudFieldEntity(100007,"st_month","款式季节",77,"","",true,false,0),
                new CloudFieldEntity(100008,"st_dl","款式大类",77,"","",true,false,0),
                new CloudFieldEntity(100009,"st_xl","款式小类",77,"","",true,false,0),
                new CloudFieldEntity(100010,"st_cloth","款式布种",77,"","",true,false,0),
                new CloudFieldEntity(100011,"st_xz","款式科目",77,"","",true,false,0),
                new CloudFieldEntity(100012,"st_type","款式种类",77,"","",true,false,0),
                new CloudFieldEntity(100013,"st_sex","款式性别",77,"","",true,false,0),
                new CloudFieldEntity(100014,"st_pitch","款式定位",77,"","",true,false,0),
                new CloudFieldEntity(100016,"st_patern","款式风格",77,"","",true,false,0),
                new CloudFieldEntity(100017,"st_bd","款式波段",77,"","",true,false,0),
                new CloudFieldEntity(100018,"st_selltype","销售类型",77,"","",true,false,0),
                new CloudFieldEntity(100019,"st_form","打板师傅",77,"","",true,false,0),
                new CloudFieldEntity(100020,"st_stylist","设计师",77,"","",true,false,0),
                new CloudFieldEntity(100021,"st_price","价格带",77,"","",true,false,0),
                new CloudFieldEntity(100022,"x_price","现价",66,"","",true,false,0),
                new CloudFieldEntity(100023,"unit","计量单位",77,"","",true,false,0),
                new CloudFieldEntity(100024,"comment","备注",120,"","",true,false,0),
                new CloudFieldEntity(100025,"colorid","颜色编码",200,"","",true,false,0),
                new CloudFieldEntity(100026,"colorname","颜色名称",200,"","",true,false,0),
                new CloudFieldEntity(100027,"sizeid","尺码编码",200,"","",true,false,0),
                new CloudFieldEntity(100028,"count_color","颜色数量",66,"","",true,false,0),
                new CloudFieldEntity(100029,"count_size","尺码数量",66,"","",true,false,0),

            });
            re.Data = JsonHelper.ModelToJson<List<CloudFieldEntity>>(list);
            return re;
        }

        /// <summary>
        /// Uses the same paging flow as Query but serializes with pageTable.ToJson instead of
        /// ModelTofastJSON.
        /// </summary>
        [ApiAttr("archives.style.price.getlist", "分页查询款式价格档案")]
        public CloudDataEntity QueryStylePrice()
        {
            var re = new CloudDataEntity();

            using (DbBase db = GetDbBase())
            {
                DAStyle da = new DAStyle();

                var pageTable = new DbPageTable();
                pageTable.PageIndex = this.Get("pageindex").ToInt32();

                pageTable = da.queryStylePrice(db, pageTable, base.self.Params);

                re.Data = pageTable.ToJson();
                re.RecordCount = pageTable.RecordCount;
            }
            return re;
        }

        [ApiAttr("archives.style.price.page.data.get", "分页查询款式价格档案")]
        public CloudDataEntity QueryPageStyleData()
        {
            var re = new CloudDataEntity();

            using (DbBase db = GetDbBase())
            {
                DAStyle da = new DAStyle();

                string sql = da.getPageData(db, base.self.Params);

                re.RecordCount = db.GetRowsCount(sql);

                re.Data = "SELECT a.id,styleid,s_name,helpid,j_price,x_price,j_cost,h_cost,pj_price,px_price,"
                + "\r\n\ta.brand_id,b.name AS brand_name,a.st_year,a.st_month,a.st_dl,a.st_xl,a.k_price"
                + "\r\nFROM dbo.b_style a ,dbo.view_brand b,"+ sql + " t1 "
                + "\r\nWHERE a.brand_id = b.id  and a.id = t1.id and t1.pageindex = @pageindex";

            }
            return re;
        }

        /// <summary>
        /// All filtering is left to syncXPriceToPJprice via Params. No validation, transaction or
        /// message happens here, so nothing is published to the Styles queue for these changes.
        /// </summary>
        [ApiAttr("archives.style.price.topjprice.set", "同步零售价到批发价")]
        public void SyncXPriceToPXprice()
        {
            using (DbBase db = GetDbBase())
            {
                DAStyle da = new DAStyle();
                da.syncXPriceToPJprice(db, base.self.Params);
            }
        }
        
        /// <summary>
        /// Writes the seven price fields, including k_price, plus update name and date for one id,
        /// then publishes. The id is checked after the price object is built but before anything is
        /// written.
        /// </summary>
        [ApiAttr("archives.style.price.edit", "更新款式档案价格")]
        public void EditStylePrice()
        {
            using (DbBase db = GetDbBase())
            {
                DAStyle da = new DAStyle();

                DbObject p = GetDbObject;
                var p1 = new
                {
                    j_price = p.GetValue("j_price"),
                    x_price = p.GetValue("x_price"),
                    j_cost = p.GetValue("j_cost"),
                    h_cost = p.GetValue("h_cost"),
                    pj_price = p.GetValue("pj_price"),
                    px_price = p.GetValue("px_price"),
                    k_price = p.GetValue("k_price"),
                    update_date = GetDate,
                    update_name = UserName
                };

                string id = p.GetString("id");

                this.CheckStringParams("款式编码", id, true, 301);

                da.Edit(db, p1, id);
                RabbitMQ.ProducterHelper.SendRabbitMQ(
                    JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson<CloudParamEntity>(base.self.Params)),
                    RabbitMQ.EnumProducterType.Styles,
                    id,
                    null,
                    "id");
            }
        }

        /// <summary>
        /// Saves the new image URL, reads the row back to learn its style code and caches the URL
        /// in Redis under that code. The cache write and the message both come after the database
        /// update.
        /// </summary>
        [ApiAttr("archives.style.image.edit", "修改款式图片路径")]
        public void EditImageUrl()
        {
            using (DbBase db = GetDbBase())
            {
                string id = this.Get("id").Value;

                CheckStringParams("款式id", id, true, 301);

                DAStyle da = new DAStyle();

                da.Edit(db, new { image_url = Get("imageurl").Value }, id);

                DbObject dbobj = da.getItem(db, id);

                //首先更新redis，以后如果为空的情况下就不读取数据库了
                string r_key = "cloudstore.system.params:database."
                          + CloudHelper.BaseDB_Name
                          + ".style:style_image_" + dbobj.GetString("styleid");

                // The key joins the base database name with the style code, so code A100 gives a
                // key ending ".style:style_image_A100". EditImageUrlForStyleId builds the same key
                // form, so both endpoints write one cache entry for a plain code.
                using (RedisHelper redisHelper = new RedisHelper())
                {
                    // The cached value is read again from the request, not from the saved row; the
                    // last argument is the expiry handed to Set.
                    redisHelper.Set<string>(r_key, Get("imageurl").Value, 2592000);
                }

                RabbitMQ.ProducterHelper.SendRabbitMQ(
                    JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson<CloudParamEntity>(base.self.Params)),
                    RabbitMQ.EnumProducterType.Styles,
                    id,
                    null,
                    "id");
            }
        }

        /// <summary>
        /// The "styleid" parameter goes to both editColorImageUrl and GetStyleByStyleColor, which
        /// resolve it to a style and color. The cache key and the message use values from the
        /// returned row, not from the request.
        /// </summary>
        [ApiAttr("archives.style.colorimg.editurl", "修改款色图片路径")]
        public CloudDataEntity EditColorImageUrl()
        {
            var re = new CloudDataEntity();

            using (DbBase db = GetDbBase())
            {
                string styleid = this.Get("styleid").Value;
                string imageurl = this.Get("imageurl").Value;

                CheckStringParams("文件名称", styleid, true, 301);

                DAStyle da = new DAStyle();
                int ret = da.editColorImageUrl(db, imageurl, styleid);

                // Tag 1001 marks that the update touched at least one row; otherwise Tag keeps its
                // default.
                if (ret > 0)
                {
                    re.Tag = 1001;
                }

                DbObject dbobj = da.GetStyleByStyleColor(db, styleid);

                if (dbobj.IsEmpty() == false)
                {
                    using (RedisHelper redisHelper = new RedisHelper())
                    {

                        // For example, a row with styleid A100 and colorid 01 gives a key ending
                        // "style_color_image_A100_01".
                        string r_key = "cloudstore.system.params:database."
                           + CloudHelper.BaseDB_Name
                           + ".style:style_color_image_" + dbobj.GetString("styleid")
                           + "_" + dbobj.GetString("colorid");
                        redisHelper.Set<string>(r_key, imageurl, 2592000);
                    }
                }

                if (dbobj.IsEmpty() == false)
                {
                    // The message id comes from the row's style_id field, while the cache key
                    // above used its styleid field.
                    RabbitMQ.ProducterHelper.SendRabbitMQ(
                        JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson<CloudParamEntity>(base.self.Params)),
                        RabbitMQ.EnumProducterType.Styles,
                        dbobj.GetString("style_id"),
                        null,
                        "id");
                }
                return re; 
            }
        }

        /// <summary>
        /// A code ending in _1 to _9 sets a numbered image slot on the base code. Any other code
        /// overwrites the main image URL and stamps the current local time as text.
        /// </summary>
        [ApiAttr("archives.style.imageurl.update", "按款式编码更新图片路径")]
        public CloudDataEntity EditImageUrlForStyleId()
        {
            var re = new CloudDataEntity();

            using (DbBase db = GetDbBase())
            {
                string styleid = this.Get("styleid").Value;
                string imageurl = this.Get("imageurl").Value;
                int ret = 0;
                CheckStringParams("款式编码", styleid, true, 301);

                DAStyle da = new DAStyle();

                if (!String.IsNullOrEmpty(styleid))
                {
                    // Only the last two characters are tested. "A123_0" yields "_0" and "A123_10"
                    // yields "10", so iIndex stays 0 and the full code is used. A one-character
                    // code is compared whole and also stays 0.
                    string strTmp = styleid.Length >= 2 ? styleid.Substring(styleid.Length - 2) : styleid;
                    int iIndex = 0;
                    switch (strTmp)
                    {
                        case "_1":
                            iIndex = 1;
                            break;
                        case "_2":
                            iIndex = 2;
                            break;
                        case "_3":
                            iIndex = 3;
                            break;
                        case "_4":
                            iIndex = 4;
                            break;
                        case "_5":
                            iIndex = 5;
                            break;
                        case "_6":
                            iIndex = 6;
                            break;
                        case "_7":
                            iIndex = 7;
                            break;
                        case "_8":
                            iIndex = 8;
                            break;
                        case "_9":
                            iIndex = 9;
                            break;
                    }

                    if (iIndex != 0)
                    {
                        // For "A123_3", iIndex is 3 and the lookup code becomes "A123", so the URL
                        // is stored as image slot 3 of style A123. The user name goes in as
                        // username.
                        ret = da.editImageIndex(db, new { imageindex = iIndex, styleid = styleid.Substring(0, styleid.Length - 2), image_url = imageurl, username = base.UserName });
                    }
                    else
                    {
                        // DateTime.Now.ToString() formats with the server's current culture, so
                        // the stored timestamp text follows that setting.
                        string dt = DateTime.Now.ToString();
                        ret = da.editImageUrl(db, imageurl, dt, styleid);
                    }

                    // The style is looked up by its code, without the slot suffix. The message is
                    // only sent when that lookup finds a row.
                    DbObject dbobj = da.GetStyleByStyleId(db, iIndex != 0 ? styleid.Substring(0, styleid.Length - 2) : styleid);
                    
                    //首先更新redis，以后如果为空的情况下就不读取数据库了
                    string r_key = "cloudstore.system.params:database."
                              + CloudHelper.BaseDB_Name
                              + ".style:style_image_" + styleid;

                    // The cache key uses the code exactly as received, suffix included: "A123_3"
                    // writes style_image_A123_3 even though the database change went to A123. The
                    // cache is written whether or not any row was updated.
                    using (RedisHelper redisHelper = new RedisHelper())
                    {
                        redisHelper.Set<string>(r_key, imageurl, 2592000);
                    }

                    if (dbobj.IsEmpty() == false)
                    {
                        RabbitMQ.ProducterHelper.SendRabbitMQ(
                            JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson<CloudParamEntity>(base.self.Params)),
                            RabbitMQ.EnumProducterType.Styles,
                            dbobj.GetString("id"),
                            null,
                            "id");
                    }
                    // ret is the count from whichever edit ran, and Tag 1001 is set only when it
                    // is positive. An empty code skips the whole block and returns with Tag unset.
                    if (ret > 0)
                    {
                        re.Tag = 1001;
                    }
                }
                return re;
            }
        }

        /// <summary>
        /// Each of filter_discount1 to filter_discount6 that is present triggers its own eidtSprice
        /// method, called with that value and the full Params in fixed order 1 to 6. Absent filters
        /// are skipped, and no transaction spans the updates.
        /// </summary>
        [ApiAttr("archives.style.price.batch", "款式价格批量设置")]
        public void EditPriceBatch()
        {
            using (DbBase db = GetDbBase())
            {
                DAStyle da = new DAStyle();

                //判断条件是否为空，如果不为空则需要查询
                if (base.self.Params.CheckParameter("filter_discount1"))
                {
                    string filter_discount1 = base.self.Get("filter_discount1").Value;

                    da.eidtSprice1(db, filter_discount1, base.self.Params);
                }

                //判断条件是否为空，如果不为空则需要查询
                if (base.self.Params.CheckParameter("filter_discount2"))
                {
                    string filter_discount2 = base.self.Get("filter_discount2").Value;

                    da.eidtSprice2(db, filter_discount2, base.self.Params);
                }

                //判断条件是否为空，如果不为空则需要查询
                if (base.self.Params.CheckParameter("filter_discount3"))
                {
                    string filter_discount3 = base.self.Get("filter_discount3").Value;

                    da.eidtSprice3(db, filter_discount3, base.self.Params);
                }

                //判断条件是否为空，如果不为空则需要查询
                if (base.self.Params.CheckParameter("filter_discount4"))
                {
                    string filter_discount4 = base.self.Get("filter_discount4").Value;

                    da.eidtSprice4(db, filter_discount4, base.self.Params);
                }

                //判断条件是否为空，如果不为空则需要查询
                if (base.self.Params.CheckParameter("filter_discount5"))
                {
                    string filter_discount5 = base.self.Get("filter_discount5").Value;

                    da.eidtSprice5(db, filter_discount5, base.self.Params);
                }

                //判断条件是否为空，如果不为空则需要查询
                if (base.self.Params.CheckParameter("filter_discount6"))
                {
                    string filter_discount6 = base.self.Get("filter_discount6").Value;

                    da.eidtSprice6(db, filter_discount6, base.self.Params);
                }

                // The affected styles are fetched after the updates and sent as one list message.
                // This happens even when no discount filter was given.
                DbArray list = da.GetBatchEditStyles(db, base.self.Params);

                RabbitMQ.ProducterHelper.SendRabbitMQ(
                    JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson<CloudParamEntity>(base.self.Params)),
                    RabbitMQ.EnumProducterType.Styles,
                    "", list, "id");
            }

        }

        /// <summary>
        /// The color and size arrays are serialized first and stored as strings, then the wrapper
        /// object is serialized. The client therefore receives JSON text nested inside JSON under
        /// "color" and "size".
        /// </summary>
        [ApiAttr("archives.style.color.size.get", "获取款式的颜色尺码")]
        public CloudDataEntity GetColorAndSize()
        {
            CloudDataEntity re = new CloudDataEntity();
            string id = this.Get("id").Value;

            this.CheckStringParams("款式编码", id, true, 301);

            using (DbBase db = GetDbBase())
            {
                DAStyle da = new DAStyle();
                DbArray color = da.getColor(db, id);
                DbArray size = da.getSize(db, id);

                var item = new DbObject();
                item.Add("color", JsonHelper.ModelTofastJSON<DbArray>(color));
                item.Add("size", JsonHelper.ModelTofastJSON<DbArray>(size));

                re.Data = JsonHelper.ModelTofastJSON<DbObject>(item);
            }
            return re;
        }

        /// <summary>
        /// Reads the "style_id" parameter, unlike Del and GetColorAndSize, which read "id".
        /// </summary>
        [ApiAttr("archives.style.item.get", "获取款式档案信息")]
        public CloudDataEntity GetItem()
        {
            CloudDataEntity re = new CloudDataEntity();

            string id = this.Get("style_id").Value;

            this.CheckStringParams("款式编号", id, true, 301);

            using (DbBase db = GetDbBase())
            {
                DAStyle da = new DAStyle();
                DbObject dbobj = da.getItem(db, id);
                re.Data = JsonHelper.ModelToJson<DbObject>(dbobj);
            }
            return re;
        }


        /// <summary>
        /// After applymbType updates styles for the given look code, GetStyles2 is called with only
        /// the connection. Its result is published as one list message.
        /// </summary>
        [ApiAttr("archives.style.mbtype.look.set", "同步属性到款式目标类别")]
        public void ApplymbType()
        {
            string lookcode = this.Get("look_code").Value;

            this.CheckStringParams("款式属性", lookcode, true, 301);

            using (DbBase db = GetDbBase())
            {
                DAStyle da = new DAStyle();

                da.applymbType(db,lookcode);

                DbArray styles = da.GetStyles2(db);

                RabbitMQ.ProducterHelper.SendRabbitMQ(
                        JsonHelper.JsonToModel<CloudParamEntity>(JsonHelper.ModelToJson<CloudParamEntity>(base.self.Params)),
                        RabbitMQ.EnumProducterType.Styles,
                        "", styles, "id");
            }
        }

        /// <summary>
        /// Data is whatever getStyleLabel returns for the filters in Params; RecordCount is not
        /// set.
        /// </summary>
        [ApiAttr("archives.style.label.list.get", "获取款式条码标签")]
        public CloudDataEntity GetStyleLabel()
        {
            CloudDataEntity re = new CloudDataEntity();


            using (DbBase db = GetDbBase())
            {
                DAStyle da = new DAStyle();
                re.Data = da.getStyleLabel(db, base.self.Params);
                
            }
            return re;
        }

        /// <summary>
        /// The result is returned from inside the using block, so the connection is disposed as the
        /// method returns.
        /// </summary>
        [ApiAttr("archives.style.price.editlog.data.get", "查询价格修改日志")]
        public CloudDataEntity GetStylePriceLog()
        {
            using (DbBase db = GetDbBase())
            {
                DAStyle da = new DAStyle();

                CloudDataEntity re = new CloudDataEntity();

                re.Data = da.getStylePriceLogReport(db, base.self.Params);

                return re;
            }
        }

        /// <summary>
        /// Walks the request's array body and calls syncStyleLabeltoClothLabel once per item id
        /// with the shared Params. An empty array does nothing; the items are not wrapped in a
        /// transaction and no message is sent.
        /// </summary>
        [ApiAttr("archives.style.label.tocloth.set", "同步资料到条码明细表")]
        public void SncyStyleToCloth()
        {
            DbArray list = base.self.GetDbArray;
            using (DbBase db = GetDbBase())
            {
                DAStyle da = new DAStyle();
                foreach (DbObject p in list)
                {
                    da.syncStyleLabeltoClothLabel(db, p.GetString("id"),base.self.Params);
                }
            }
        }

        #endregion
    }
}
