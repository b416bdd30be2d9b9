/*
 * Stores scheduled API tasks (queue items) and serves a fixed catalogue of task templates. Add and
 * Edit follow the same path. They read the request's DbObject and build a readable schedule text
 * from s_type and the run type. They map display names to numeric codes, reject a code already
 * used by another record through DAApicodeQueue.checkCode, and then insert or update within one
 * DbMaster. Edit also clears the run counters and status. Del needs only an id. GetList builds its
 * catalogue in memory and never touches the database.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using GARLAVEX.Archives.DataAccess;
using System;
using System.Collections.Generic;
using System.Text;

namespace GARLAVEX.Archives.BusinessLogic
{
    [ApiAttr("档案管理-系统档案-接口服务")]
    public class BLApicodeQueue : BaseBusiness
    {
        /// <summary>
        /// Inserts a new queue item. The id comes from the request rather than being generated
        /// here.
        /// </summary>
        [ApiAttr("airchives.apicode.queue.item.add", "新增")]
        public void Add()
        {
            // The DbMaster is disposed when the using block ends, so the duplicate check and the
            // insert share one connection.
            using (DbMaster q = self.GetDbMaster())
            {
                DbObject item = self.GetDbObject;
                string s_type_txt = "";

                DateTime job_date = DateTime.Now;

                // s_type 0, 1 and 2 pick the daily, weekly or monthly prefix. Only one of these
                // separate ifs can match. Any other value leaves the prefix empty, so the text
                // starts with the run-type part.
                if (item.GetInt32("s_type")==0)
                {
                    s_type_txt = "每天执行，";
                }
                if (item.GetInt32("s_type") == 1)
                {
                    s_type_txt = "每周执行，";
                }
                if (item.GetInt32("s_type") == 2)
                {
                    s_type_txt = "每月执行，";
                }

                // A one-off task is recognised only by an exact match on the display name in
                // run_type_name. The same comparison later sets run_type, so the two always agree.
                if (item.GetString("run_type_name") == "执行1次")
                {
                    // Substring(0, 5) keeps hours and minutes, for example "08:30:00" becomes
                    // "08:30". A run_time shorter than five characters throws
                    // ArgumentOutOfRangeException before anything is written.
                    s_type_txt = s_type_txt + "指定【定时:" + item.GetString("run_time").Substring(0, 5) + "】执行1次";
                    // For a one-off task the stored last_run_date is set to this moment minus one
                    // day, so it lies before today. Repeating tasks keep the current time.
                    job_date = DateTime.Now.AddDays(-1);
                }
                else
                {
                    // For repeating tasks the interval and the unit name are joined directly. For
                    // example, run_interval "5" with unit "分钟" gives "…【间隔:5分钟】重复执行".
                    s_type_txt = s_type_txt + "指定【间隔:" + item.GetString("run_interval") + item.GetString("run_interval_unit_name") + "】重复执行";
                }



                // run_type is 1 for one-off and 0 otherwise. run_interval_unit is 0 only when the
                // unit name is exactly "分钟"; any other name, including an empty one, gives 1.
                // run_count, run_states and last_run_states are copied from the request, unlike
                // Edit, which resets them.
                var mainEntity = new
                {
                    id = item.GetValue("id"),
                    states = item.GetValue("states"),
                    code = item.GetValue("code"),
                    comment = item.GetValue("comment"),
                    api_code = item.GetValue("api_code"),
                    api_params = item.GetValue("api_params"),

                    s_week_1 = item.GetValue("s_week_1"),
                    s_week_2 = item.GetValue("s_week_2"),
                    s_week_3 = item.GetValue("s_week_3"),
                    s_week_4 = item.GetValue("s_week_4"),
                    s_week_5 = item.GetValue("s_week_5"),
                    s_week_6 = item.GetValue("s_week_6"),
                    s_week_7 = item.GetValue("s_week_7"),

                    run_order = item.GetValue("run_order"),
                    run_type = item.GetString("run_type_name")=="执行1次"? 1: 0,
                    run_type_name = item.GetValue("run_type_name"),

                    run_type_txt = s_type_txt,

                    run_time = item.GetValue("run_time"),
                    run_interval = item.GetValue("run_interval"),
                    run_interval_unit = item.GetString("run_interval_unit_name") == "分钟" ? 0 : 1,
                    run_interval_unit_name = item.GetValue("run_interval_unit_name"),

                    //date
                    run_beg_date = item.GetValue("run_beg_date"),
                    run_end_date = item.GetValue("run_end_date"),

                    //time
                    run_beg_time = item.GetValue("run_beg_time"),
                    run_end_time = item.GetValue("run_end_time"),

                    run_count = item.GetValue("run_count"),
                    run_states = item.GetValue("run_states"),

                    //执行时间用于引导服务启动时的运行时间。
                    last_run_date = job_date,
                    last_run_states = item.GetValue("last_run_states"),

                    sys_user = self.UserName,
                    sys_date = self.GetDate,

                    s_type = item.GetValue("s_type"),
                    s_day = item.GetValue("s_day"),
                    d_type = item.GetValue("d_type")


                };

                DAApicodeQueue sd = new DAApicodeQueue();

                //判断编号是否重复
                if (sd.checkCode(q, new { code = mainEntity.code, id = mainEntity.id }))
                {
                    throw new ResultException("编号不能重复！");
                }

                sd.Add(q, mainEntity);
            }
        }

        /// <summary>
        /// Updates an existing item chosen by the request id. Every edit also resets the run
        /// history.
        /// </summary>
        [ApiAttr("airchives.apicode.queue.item.edit", "编辑")]
        public void Edit()
        {
            using (DbMaster q = self.GetDbMaster())
            {
                DbObject item = self.GetDbObject;

                // The id is kept out of mainEntity, so it is never an updated column. It serves
                // only as the duplicate-check exclusion and as the where key.
                string apicode_queue_id = item.GetString("id");

                string s_type_txt = "";

                DateTime job_date = DateTime.Now;

                if (item.GetInt32("s_type")==0)
                {
                    s_type_txt = "每天执行，";
                }
                if (item.GetInt32("s_type") == 1)
                {
                    s_type_txt = "每周执行，";
                }
                if (item.GetInt32("s_type") == 2)
                {
                    s_type_txt = "每月执行，";
                }

                // As in Add, a one-off task's last run date is pushed back one day.
                if (item.GetString("run_type_name") == "执行1次")
                {
                    s_type_txt = s_type_txt + "指定【定时:" + item.GetString("run_time").Substring(0, 5) + "】执行1次";
                    job_date = DateTime.Now.AddDays(-1);
                }
                else
                {
                    s_type_txt = s_type_txt + "指定【间隔:" + item.GetString("run_interval") + item.GetString("run_interval_unit_name") + "】重复执行";
                }

                // Unlike in Add, sys_user and sys_date are not written here. run_count and
                // run_states are forced to 0 and last_run_states gets a fixed reset text, whatever
                // the request holds.
                var mainEntity = new
                {
                    states = item.GetValue("states"),
                    code = item.GetString("code"),
                    comment = item.GetValue("comment"),
                    api_code = item.GetValue("api_code"),
                    api_params = item.GetValue("api_params"),

                    s_week_1 = item.GetValue("s_week_1"),
                    s_week_2 = item.GetValue("s_week_2"),
                    s_week_3 = item.GetValue("s_week_3"),
                    s_week_4 = item.GetValue("s_week_4"),
                    s_week_5 = item.GetValue("s_week_5"),
                    s_week_6 = item.GetValue("s_week_6"),
                    s_week_7 = item.GetValue("s_week_7"),

                    run_order = item.GetValue("run_order"),
                    run_type = item.GetString("run_type_name")=="执行1次" ? 1: 0,
                    run_type_name = item.GetValue("run_type_name"),

                    run_type_txt = s_type_txt,

                    run_time = item.GetValue("run_time"),
                    run_interval = item.GetValue("run_interval"),
                    run_interval_unit = item.GetString("run_interval_unit_name") == "分钟" ? 0 : 1,
                    run_interval_unit_name = item.GetValue("run_interval_unit_name"),
                    //date
                    run_beg_date = item.GetValue("run_beg_date"),
                    run_end_date = item.GetValue("run_end_date"),

                    //time
                    run_beg_time = item.GetValue("run_beg_time"),
                    run_end_time = item.GetValue("run_end_time"),


                    //执行时间用于引导服务启动时的运行时间。
                    last_run_date = job_date,
                    last_run_states = "任务已重置",

                    run_count=0,
                    run_states=0,

                    s_type = item.GetValue("s_type"),
                    s_day = item.GetValue("s_day"),
                    d_type = item.GetValue("d_type")


                };
                DAApicodeQueue sd = new DAApicodeQueue();

                //判断编号是否重复
                if (sd.checkCode(q, new { code = mainEntity.code, id = apicode_queue_id }))
                {
                    throw new ResultException("编号不能重复！");
                }

                // The update targets the row whose id equals apicode_queue_id. It runs only after
                // the duplicate check has passed.
                sd.Edit(q, mainEntity, new { id = apicode_queue_id });
            }
        }

        [ApiAttr("airchives.apicode.queue.item.del", "删除")]
        public void Del()
        {
            // The id is checked before any connection is opened, so an empty or missing id fails
            // without database access.
            DbObject item = self.GetDbObject;

            if (item.IsNullOrEmpty("id"))
            {
                throw new ResultException("编号不能为空！");
            }

            string id = item.GetString("id");

            using (DbMaster q = self.GetDbMaster())
            {
                DAApicodeQueue sd = new DAApicodeQueue();
                sd.Del(q, new { id = id });
            }
        }

        //获取接口服务模板。
        [ApiAttr("airchives.apicode.queue.list.get", "获取接口服务模板")]
        public CloudDataEntity GetList()
        {
            // The templates are built fresh on each call. Entries with d_type = 1 carry a txt in
            // the form assembly/type/method, while the others carry a dotted API code. The code
            // values are not contiguous: 2, 3, 4, 8 and 12 to 15.
            CloudDataEntity result = new CloudDataEntity();
            List<object> q = new List<object>();
            q.Add(new
            {   code = 2,
                txt = "business.vipuser.retail.single.up",
                task_name = "会员单笔消费达标自动升级",
                notes = "建议每天晚上执行一次。"
            });
            q.Add(new
            {
                code = 3,
                txt = "business.vipuser.retail.upordowngrade",
                task_name = "会员累计消费自动升降级",
                notes = "建议每天晚上执行一次。"
            });
            q.Add(new
            {
                code = 4,
                txt= "business.smartshop.automaticdelivery.data.autoDelivery",
                task_name = "自动对发货调拨进行自动收货",
                notes = "建议每天晚上执行一次。"
            });

            q.Add(new
            {
                code = 8,
                txt = "system.task.schedule.form.set",
                task_name = "后台执行预约的事务",
                notes = "建议每隔1分钟执行一次。"
            });

            #region 增加会员优惠券自动触发任务
            q.Add(new
            {
                code = 12,
                txt = "Service.Work.BusinessLogic.dll/Service.Work.BusinessLogic.BLVipAutoCoupon/VipStaffCoupon",
                task_name = "给员工自动发送优惠券事务",
                notes = "每月执行一次",
                d_type=1
            });

            q.Add(new
            {
                code = 13,
                txt = "Service.Work.BusinessLogic.dll/Service.Work.BusinessLogic.BLVipAutoCoupon/VipAutoCoupon",
                task_name = "给会员自动发送生日券事务",
                notes = "建议每天凌晨3点执行一次",
                d_type=1
            });

            q.Add(new
            {
                code = 14,
                txt = "Service.Work.BusinessLogic.dll/Service.Work.BusinessLogic.BLVipAutoCoupon/VipAtTimeCoupon",
                task_name = "按指定日期自动给会员发券",
                notes = "建议每周执行一次",
                d_type=1
            });

            q.Add(new
            {
                code = 15,
                txt = "Service.Work.BusinessLogic.dll/Service.Work.BusinessLogic.BLVipAutoCoupon/VipAtBirthTimeCoupon",
                task_name = "按指定月份内自动给会员发券",
                notes = "建议每天凌晨3点执行一次",
                d_type=1
            });
            #endregion

            // Data holds the list serialized as JSON. RecordCount is left unset.
            result.Data = JsonHelper.ModelToJson(q);

            return result;
        }

    }
}
