/*
 * Maintains size groups and the sizes linked to them. Each group row stores a sizes string, built
 * by sfStringHelper.GetArrayJoinStr from the rows that DASizeGroup.GetSizeArray returns.
 * UpdateStates and UpdateGroupStates both rebuild that string and write it back to the group.
 * UpdateStates and Del run their writes inside one transaction on the using-scoped handle, while
 * Add, Edit and UpdateGroupStates open none. GetSizeList puts the data-access result into Data as
 * is, whereas PageQuery serializes with ModelTofastJSON.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using GARLAVEX.Archives.DataAccess;
using System.Data;
using System.Text;

namespace GARLAVEX.Archives.BusinessLogic
{
    /// <summary>
    /// 尺码组业务处理
    /// </summary>
    [ApiAttr("尺码组业务处理")]
    public class BLSizeGroup : BaseBusiness
    {

        [ApiAttr("archives.sizegroup.size.get", "获取尺码组尺码列表")]
        public CloudDataEntity GetSizeList()
        {
            var ret = new CloudDataEntity();
            using (var dbb = self.GetDbBase())
            {
                DASizeGroup da = new DASizeGroup();
                string id = self.Params["id"].Value;
                // The DASizeGroup result is assigned directly without JSON conversion, and the id
                // is not validated.
                ret.Data = da.GetSizeList(dbb, id);
            }
            return ret;
        }

        [ApiAttr("archives.sizegroup.sizestates.update", "更新尺码组尺码状态")]
        public void UpdateStates()
        {
            using (var dbb = self.GetDbBase())
            {
                // The transaction starts before validation, so a rejected alias or pm_nums throws
                // with the transaction open and Commit never reached.
                dbb.BeginTransaction();
                DASizeGroup da = new DASizeGroup();
                int states = self.Params["states"].ToInt32();
                string sg_id = self.Params["id"].Value;
                DbObject dbo = self.GetDbObject;

                // Each call builds a link row with a fresh NewId. code is the group id from
                // Params, and size_id is the size's own id from the request body.
                var sgsItem = new
                {
                    id = self.NewId,
                    code = sg_id,
                    size_id = dbo.GetString("id"),
                    comment = dbo.GetValue("comment"),
                    pm_nums = dbo.GetInt32("pm_nums"),
                    update_user = self.UserName,
                    update_time = self.GetDate,
                    size_help = dbo.GetString("size_help")
                };

                // Alias uniqueness is checked only for states 1 and -3, and only when size_help is
                // not blank. getSizeHelpList is given the group id, the alias and this size's id,
                // and any returned row rejects the change.
                if (states == 1 || states == -3)
                {
                    if (!string.IsNullOrWhiteSpace(sgsItem.size_help))
                    {
                        DbArray helpList = da.getSizeHelpList(dbb, sg_id, sgsItem.size_help, sgsItem.size_id);
                        if (helpList.Count > 0)
                            throw new ResultException("同一尺码组中尺码别名不能重复！");
                    }
                }

                // pm_nums below zero is rejected, while zero is accepted. The check runs after the
                // alias check and before any write.
                if (sgsItem.pm_nums < 0)
                {
                    throw new ResultException("齐码参考值不能小于零！");
                }

                // The filter object built from the group id and the size id identifies the link
                // that UpdateStates writes with the given states.
                da.UpdateStates(dbb, sgsItem, states, new { code = sg_id, size_id = sgsItem.size_id });
                // The size list is built after this size's status is written, in the same transaction.
                DbArray dba = da.GetSizeArray(dbb, sg_id);
                // GetArrayJoinStr is given the sizeid field and a comma separator, and its result
                // is written as the group's sizes value inside the same transaction.
                string sizestr = sfStringHelper.GetArrayJoinStr(dba, "sizeid", ",");
                da.Edit(dbb, new { sizes = sizestr }, sg_id);
                dbb.Commit();
            }
        }

        [ApiAttr("archives.sizegroup.item.add", "添加尺码组")]
        public void Add()
        {
            using (var dbb = self.GetDbBase())
            {
                DASizeGroup da = new DASizeGroup();
                DbObject dbo = self.GetDbObject;
                self.CheckStringParams("尺码组编号", dbo.GetString("code"), true, 301);
                self.CheckStringParams("尺码组名称", dbo.GetString("name"), true, 301);
                // CheckData receives the id, name and code after both required-field checks pass
                // and before the insert. New groups start with used = 0.
                da.CheckData(dbb, dbo.GetString("id"), dbo.GetString("name"), dbo.GetString("code"));
                var item = new
                {
                    id = dbo.GetString("id"),
                    used = 0,
                    code = dbo.GetString("code"),
                    name = dbo.GetString("name"),
                    comment = dbo.GetValue("comment"),
                    update_user = self.UserName,
                    update_time = GetDate,
                    showorder = dbo.GetValue("showorder")
                };
                da.Add(dbb, item);
            }
        }

        [ApiAttr("archives.sizegroup.item.edit", "编辑尺码组")]
        public void Edit()
        {
            using (var dbb = self.GetDbBase())
            {
                DASizeGroup da = new DASizeGroup();
                DbObject dbo = self.GetDbObject;
                string id = dbo.GetString("id");
                // Validates exactly as Add does and passes the same three values to CheckData. The
                // id then serves only as the row key, not as a written field.
                self.CheckStringParams("尺码组编号", dbo.GetString("code"), true, 301);
                self.CheckStringParams("尺码组名称", dbo.GetString("name"), true, 301);
                da.CheckData(dbb, dbo.GetString("id"), dbo.GetString("name"), dbo.GetString("code"));
                var item = new
                {
                    code = dbo.GetString("code"),
                    name = dbo.GetString("name"),
                    comment = dbo.GetValue("comment"),
                    update_user = self.UserName,
                    update_time = GetDate,
                    showorder = dbo.GetValue("showorder")
                };

                da.Edit(dbb, item, id);
            }
        }

        [ApiAttr("archives.sizegroup.item.del", "删除尺码组")]
        public void Del()
        {
            using (var dbb = self.GetDbBase())
            {
                DASizeGroup da = new DASizeGroup();
                string id = self.Params["id"].Value;
                // The group's sizes are deleted before the group itself, inside one transaction,
                // so an exception from either call skips Commit.
                dbb.BeginTransaction();
                da.DelSize(dbb, id);
                da.Del(dbb, id);
                dbb.Commit();
            }
        }

        [ApiAttr("archives.sizegroup.states.edit", "编辑尺码组状态")]
        public void UpdateGroupStates()
        {
            using (var dbb = self.GetDbBase())
            {
                string sg_id = self.Params["id"].Value;
                int state = self.Params["states"].ToInt32();
                DASizeGroup da = new DASizeGroup();

                // The sizes string is rebuilt from the group's current rows and written together
                // with the new state in a single Edit call.
                DbArray dba = da.GetSizeArray(dbb, sg_id);
                string sizestr = sfStringHelper.GetArrayJoinStr(dba, "sizeid", ",");

                da.Edit(dbb, new
                {
                    states = state,
                    sizes = sizestr
                }, sg_id);
            }
        }

        [ApiAttr("archives.sizegroup.page.query", "分页查询尺码组")]
        public CloudDataEntity PageQuery()
        {
            CloudDataEntity ret = new CloudDataEntity();
            using (var dbb = self.GetDbBase())
            {
                DASizeGroup da = new DASizeGroup();
                // All request parameters go to DASizeGroup.PageQuery, and no RecordCount is set on
                // the result.
                DbArray dba = da.PageQuery(dbb, self.Params);
                ret.Data = JsonHelper.ModelTofastJSON(dba);
            }
            return ret;
        }
    }
}
