/*
 * Maintains size records: add, update, delete, status change and a filtered list. Each operation
 * uses a new DASize on a handle from GetDbBase that a using block disposes. Add and Update pass
 * the raw request object to DASize.Check before writing, while the row actually written is a
 * separate anonymous object with update_user and update_time filled from the base class.
 * UpdateStates has DASize.checkstates vet the requested state before it is written.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using GARLAVEX.Archives.DataAccess;
using System;
using System.Data;
using System.Text;

namespace GARLAVEX.Archives.BusinessLogic
{
    /// <summary>
    /// 款式尺码业务处理
    /// </summary>
    [ApiAttr("款式尺码业务处理")]
    public class BLSize : BaseBusiness
    {
        [ApiAttr("archives.size.item.add", "添加尺码档案")]
        public void Add()
        {
            using (var dbb = self.GetDbBase())
            {
                DASize da = new DASize();
                DbObject dbo = self.GetDbObject;
                // adv_nums is read with GetInt32 while the other fields use GetValue, so it
                // reaches the insert as an int. used always starts at 0.
                var item = new
                {
                    id = dbo.GetString("id"),
                    used = 0,
                    sizeid = dbo.GetValue("sizeid"),
                    sizename = dbo.GetValue("sizename"),
                    showorder = dbo.GetValue("showorder"),
                    comment = dbo.GetValue("comment"),
                    update_user = self.UserName,
                    update_time = self.GetDate,
                    adv_nums = dbo.GetInt32("adv_nums"),
                    wav_file_path = dbo.GetValue("wav_file_path")
                };

                self.CheckStringParams("尺码编号", item.id, true, 301);
                // Check receives the whole request object dbo, not item, so it sees every field
                // the client sent, including ones item leaves out.
                da.Check(dbb, dbo);
                da.Add(dbb, item);
            }
        }

        [ApiAttr("archives.size.item.update", "更新尺码档案")]
        public void Update()
        {
            using (var dbb = self.GetDbBase())
            {
                DASize da = new DASize();
                DbObject dbo = self.GetDbObject;
                string id = dbo.GetString("id");
                // An empty or null id throws a ResultException before the update object is built
                // or the database is touched.
                if (String.IsNullOrEmpty(id))
                {
                    throw new ResultException("尺码编号不能为空！");
                }
                // The update object carries no id and no used, so the id is passed separately as
                // the row key.
                var item = new
                {
                    sizeid = dbo.GetValue("sizeid"),
                    sizename = dbo.GetValue("sizename"),
                    showorder = dbo.GetValue("showorder"),
                    comment = dbo.GetValue("comment"),
                    update_user = self.UserName,
                    update_time = self.GetDate,
                    adv_nums = dbo.GetInt32("adv_nums"),
                    wav_file_path = dbo.GetValue("wav_file_path")
                };

                self.CheckStringParams("尺码ID", id, true, 301);
                da.Check(dbb, dbo);
                da.Update(dbb, item, id);
            }
        }

        [ApiAttr("archives.size.item.del", "删除尺码档案")]
        public void Del()
        {
            using (var dbb = self.GetDbBase())
            {
                DASize da = new DASize();
                // Del reads the id from Params, unlike Add and Update, which take it from
                // GetDbObject.
                string id = self.Params["id"].Value;
                if (String.IsNullOrEmpty(id))
                {
                    throw new ResultException("尺码编号不能为空！");
                }
                da.Del(dbb, id);
            }
        }

        [ApiAttr("archives.size.states.update", "更新尺码状态")]
        public void UpdateStates()
        {
            using (var dbb = self.GetDbBase())
            {
                DASize da = new DASize();
                string sizeid = self.Params["id"].Value;
                int states = self.Params["states"].ToInt32();
                self.CheckStringParams("尺码编号", sizeid, true, 301);

                // checkstates receives both the size id and the target state and runs before
                // UpdateStates writes them.
                da.checkstates(dbb, sizeid, states);

                da.UpdateStates(dbb, states, sizeid);
            }
        }

        [ApiAttr("archives.size.page.query", "分页查询尺码")]
        public CloudDataEntity PageQuery()
        {
            var ret = new CloudDataEntity();
            using (var dbb = self.GetDbBase())
            {
                // states is converted with ToInt32 and passed as its own argument, next to the
                // full Params collection.
                int states = self.Params["states"].ToInt32();
                DASize da = new DASize();
                DbArray dba = da.PageQuery(dbb, states, self.Params);
                // The result is serialized with ModelTofastJSON instead of ModelToJson, and no
                // RecordCount is set on the result.
                ret.Data = JsonHelper.ModelTofastJSON(dba);
            }
            return ret;
        }
    }
}
