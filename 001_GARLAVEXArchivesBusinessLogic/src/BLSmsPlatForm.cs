/*
 * Exposes the SMS platform settings as API operations. These settings are parent records holding
 * credentials, a signature name and a template code, plus detail records of named parameters
 * linked to a parent by its code. Each method builds an empty CloudDataEntity, opens a database
 * handle in a using block so it is disposed when the call returns, reads request values from self,
 * and passes them to DASmsPlatForm. Query methods put JSON into Data, while add, edit and delete
 * methods return the entity with Data unset. Inserts stamp creation date and user, and updates
 * stamp update date and user.
 */
using System.Text;
using Cloud.Public;
using GARLAVEX.Archives.DataAccess;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic.tools;

namespace GARLAVEX.Archives.BusinessLogic
{
    [ApiAttr("短信平台")]
    public class BLSmsPlatForm : BaseBusiness
    {

        [ApiAttr("business.sms.param.type.get", "查询短信发送参数设置")]
        public CloudDataEntity GetSmsParamTypeInfo()
        {
            CloudDataEntity en = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {

                // The type list comes from VipSendMSMHelp rather than from DASmsPlatForm, and its
                // result is serialized to JSON as the entity's Data.
                VipSendMSMHelp vip = new VipSendMSMHelp();
                en.Data = JsonHelper.ModelToJson(vip.GetSmsParamType());
            }
            return en;
        }

        [ApiAttr("business.sms.param.item.get", "查询短信发送参数设置")]
        public CloudDataEntity GetSmsParamInfo()
        {
            CloudDataEntity en = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                DASmsPlatForm da = new DASmsPlatForm();
                // Returns every parent setting with no filter, read through the handle opened
                // above.
                en.Data = JsonHelper.ModelToJson(da.GetSmsParamInfo(db));
            }
            return en;
        }

        [ApiAttr("business.sms.param.sub.get", "查询短信发送参数明细设置")]
        public CloudDataEntity GetSmsParamSubInfo()
        {
            CloudDataEntity en = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                // The id picks which parent's detail rows are returned, and it is checked with
                // CheckStringParams before the data-access object is built.
                string id = self.Get("id").Value;
                self.CheckStringParams("编号", id, true, 301);

                DASmsPlatForm da = new DASmsPlatForm();
                en.Data = JsonHelper.ModelToJson(da.GetSmsParamSubInfo(db, id));
            }
            return en;
        }

        [ApiAttr("business.sms.param.item.add", "新增短信发送参数设置")]
        public CloudDataEntity AddSmsParamInfo()
        {
            CloudDataEntity en = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {

                // dbObj carries the posted body fields: d_type is read as an integer and the
                // remaining settings as strings, while the new row's id comes from self.NewId.
                var dbObj = self.GetDbObject;
                DASmsPlatForm da = new DASmsPlatForm();
                da.AddSmsParamInfo(db, new
                {
                    id = self.NewId,
                    d_type = dbObj.GetInt32("d_type"),
                    accesskeyid = dbObj.GetString("accesskeyid"),
                    accesskeysecret = dbObj.GetString("accesskeysecret"),
                    signname = dbObj.GetString("signname"),
                    templatecode = dbObj.GetString("templatecode"),
                    cr_date = self.GetDate,
                    cr_name = self.UserName
                });
            }
            return en;
        }

        [ApiAttr("business.sms.param.item.edit", "保存短信发送参数设置")]
        public CloudDataEntity EditSmsParamInfo()
        {
            CloudDataEntity en = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                var dbObj = self.GetDbObject;
                string id = self.Get("id").Value;
                self.CheckStringParams("编号", id, true, 301);

                DASmsPlatForm da = new DASmsPlatForm();
                // The first anonymous object lists the columns to overwrite, and the second holds
                // the id that matches the row. Only these fields change, so cr_date and cr_name
                // written at insert stay as they were.
                da.EditSmsParamInfo(db, new
                {
                    d_type = dbObj.GetInt32("d_type"),
                    accesskeyid = dbObj.GetString("accesskeyid"),
                    accesskeysecret = dbObj.GetString("accesskeysecret"),
                    signname = dbObj.GetString("signname"),
                    templatecode = dbObj.GetString("templatecode"),
                    up_date = self.GetDate,
                    up_name = self.UserName
                }, new { id = id });
            }
            return en;
        }

        [ApiAttr("business.sms.paramsub.item.add", "新增短信发送参数明细设置")]
        public CloudDataEntity AddSmsParamSubInfo()
        {
            CloudDataEntity en = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                var dbObj = self.GetDbObject;

                // code ties the new detail row to its parent record. It is read through self.Get
                // rather than from the body object, and it must pass the same check as the ids.
                string code = self.Get("code").Value;
                self.CheckStringParams("主表编号", code, true, 301);

                DASmsPlatForm da = new DASmsPlatForm();
                da.AddSmsParamSubInfo(db, new
                {
                    id = self.NewId,
                    code = code,
                    param_name = dbObj.GetString("param_name"),
                    comment = dbObj.GetString("comment"),
                    cr_date = self.GetDate,
                    cr_name = self.UserName
                });
            }
            return en;
        }

        [ApiAttr("business.sms.paramsub.item.edit", "保存短信发送参数明细设置")]
        public CloudDataEntity EditSmsParamSubInfo()
        {
            CloudDataEntity en = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                var dbObj = self.GetDbObject;

                string id = self.Get("id").Value;
                self.CheckStringParams("明细编号", id, true, 301);

                DASmsPlatForm da = new DASmsPlatForm();

                // Only param_name and comment are in the update set. code is not, so an edited
                // detail row stays attached to the same parent.
                da.EditSmsParamSubInfo(db, new
                {
                    param_name = dbObj.GetString("param_name"),
                    comment = dbObj.GetString("comment"),
                    up_date = self.GetDate,
                    up_name = self.UserName
                }, new { id = id });
            }
            return en;
        }

        [ApiAttr("business.sms.param.item.del", "删除短信发送参数设置")]
        public CloudDataEntity DeleteSmsParamInfo()
        {
            CloudDataEntity en = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                // The parent setting is removed by its id once the check passes, and the returned
                // entity carries no data.
                string id = self.Get("id").Value;
                self.CheckStringParams("编号", id, true, 301);

                DASmsPlatForm da = new DASmsPlatForm();
                da.DeleteSmsParamInfo(db, id);
            }
            return en;
        }

        [ApiAttr("business.sms.paramsub.item.del", "删除短信发送参数明细设置")]
        public CloudDataEntity DeleteSmsParamSubInfo()
        {
            CloudDataEntity en = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                // Detail rows are deleted one at a time by their own id, not by the parent code
                // they belong to.
                string id = self.Get("id").Value;
                self.CheckStringParams("编号", id, true, 301);

                DASmsPlatForm da = new DASmsPlatForm();
                da.DeleteSmsParamSubInfo(db, id);
            }
            return en;
        }
    }
}
