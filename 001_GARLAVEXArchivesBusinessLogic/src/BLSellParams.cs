/*
 * Serves the settlement-party parameter screens. It covers field-layout lookups, the parameter
 * list, saving one party's parameters, per-brand discount rows with their history, and a
 * before/after edit log. Every data method opens a handle from GetDbBase in a using block and
 * hands it to a fresh DASellParams, which does the reads and writes. Request values come from
 * GetDbObject, Get or Params, and each result is serialized to JSON into a CloudDataEntity.
 * SaveDiscount and SaveEditLog write several rows and wrap them in BeginTransaction and Commit on
 * that same handle. SaveEditLog takes the old and new values from the caller instead of reading
 * them from the database.
 */
using Cloud.Params.BusinessLogic;
using Cloud.Public;
using Cloud.Public.DataAccess;
using Cloud.Public.DataAccess.fields;
using Cloud.Public.Entity;
using GARLAVEX.Archives.DataAccess;
using System;
using System.Text;

namespace GARLAVEX.Archives.BusinessLogic
{
    [ApiAttr("参数管理-结算方发换货参数设置-业务")]
    public class BLSellParams : BaseBusiness
    {
        /// 获取查询字段列表
        [ApiAttr("business.sellparams.fields.get", "获取查询界面字段列表")]
        public CloudDataEntity GetColumns()
        {
            // Reads no request data and opens no database handle: the field list comes straight
            // from DAFieldsSellParams.GetSetFormFields and is serialized to JSON.
            var ret = new CloudDataEntity();
            var da = new DAFieldsSellParams();
            ret.Data = JsonHelper.ModelToJson(da.GetSetFormFields());
            return ret;
        }

        [ApiAttr("business.sellparams.dis.fields.get", "获取折扣设置界面字段")]
        public CloudDataEntity GetdisColumns()
        {
            // Follows the same pattern as GetColumns, but takes the discount-setting form's fields
            // from GetSetFormDiscountFields.
            var ret = new CloudDataEntity();
            var da = new DAFieldsSellParams();
            ret.Data = JsonHelper.ModelToJson(da.GetSetFormDiscountFields());
            return ret;
        }

        [ApiAttr("business.sellparams.list.get", "获取结算方数据")]
        public CloudDataEntity Query()
        {
            CloudDataEntity ret = new CloudDataEntity();
            using (var dbb = self.GetDbBase())
            {
                DASellParams s = new DASellParams();
                // The whole request parameter collection is passed through unchanged, so any
                // filtering is decided inside DASellParams.query.
                ret.Data = JsonHelper.ModelToJson(s.query(dbb, self.Params));
            }
            return ret;
        }

        [ApiAttr("business.sellparams.item.save", "保存参数")]
        public void Save()
        {
            using (var dbb = self.GetDbBase())
            {
                DASellParams s = new DASellParams();
                DbObject dbo = self.GetDbObject;

                // The settlement party id is validated through CheckStringParams, flagged as
                // required with code 301, before any data access happens.
                string id = dbo.GetString("id");
                self.CheckStringParams("结算方id", id, true, 301);

                // Every other field goes through GetValue untouched, so each request key reaches
                // DASellParams.save as whatever GetValue returns for it. The user and time come
                // from the base class, not from the request body.
                var args = new
                {
                    comment = dbo.GetValue("comment"),
                    update_user = self.UserName,
                    update_time = self.GetDate,
                    p_xysums = dbo.GetValue("p_xysums"),
                    p_djsums = dbo.GetValue("p_djsums"),
                    p_pzsums = dbo.GetValue("p_pzsums"),
                    p_pfsums = dbo.GetValue("p_pfsums"),
                    p_pfdate = dbo.GetValue("p_pfdate"),
                    p_fhsums = dbo.GetValue("p_fhsums"),
                    p_sphksums = dbo.GetValue("p_sphksums"),
                    p_fhdate = dbo.GetValue("p_fhdate"),
                    p_htbegdate = dbo.GetValue("p_htbegdate"),
                    p_htenddate = dbo.GetValue("p_htenddate"),
                    p_zb_set = dbo.GetValue("p_zb_set"),
                    p_wt_th = dbo.GetValue("p_wt_th"),
                    p_lk_kc = dbo.GetValue("p_lk_kc"),
                    p_dh_backrate = dbo.GetValue("p_dh_backrate"),
                    p_bh_backrate = dbo.GetValue("p_bh_backrate"),
                    p_ph_backrate = dbo.GetValue("p_ph_backrate"),
                    p_dx_backrate = dbo.GetValue("p_dx_backrate"),
                    p_md_backrate = dbo.GetValue("p_md_backrate"),
                    p_th_day = dbo.GetValue("p_th_day"),
                    djkj_scale = dbo.GetValue("djkj_scale"),
                };
                // The id is passed separately from args, which do not contain it, so it identifies
                // the row instead of being written as a column.
                s.save(dbb, args, id);
            }
        }

        [ApiAttr("business.sellparams.discount.get", "查询结算方品牌折扣列表")]
        public CloudDataEntity QueryBrandDis()
        {
            CloudDataEntity ret = new CloudDataEntity();
            using (var dbb = self.GetDbBase())
            {
                DASellParams s = new DASellParams();
                // The code is read with Get and not validated, so whatever the request holds,
                // including an empty value, goes straight to queryBrandDis.
                string code = self.Get("code").Value;
                ret.Data = JsonHelper.ModelToJson(s.queryBrandDis(dbb, code));
            }
            return ret;
        }

        [ApiAttr("business.sellparams.discount.item.save", "保存折扣设置")]
        public void SaveDiscount()
        {
            using (var dbb = self.GetDbBase())
            {
                DbObject dbo = self.GetDbObject;
                // The discount row id is required. It is read again from dbo for each later call
                // instead of being kept in a local.
                self.CheckStringParams("品牌编号", dbo.GetString("id"), true, 301);

                DASellParams s = new DASellParams();
                // The existing row is read before the transaction starts. Whether it is empty
                // decides between update and insert, and its values become the before-image
                // written to the history log.
                DbObject item = s.getbrandDis(dbb, dbo.GetString("id"));
                // From here every write shares one transaction, and Commit is reached only after
                // all log rows are written, so an exception from any DASellParams call skips it.
                dbb.BeginTransaction();

                if (!item.IsEmpty())
                {
                    // The update object omits id, code and brand_id, so an existing row keeps its
                    // key columns. Only its discounts, return rates, day count and
                    // update_date/update_name are sent.
                    var args = new
                    {
                        p_dh_dis = dbo.GetValue("p_dh_dis"),
                        p_bh_dis = dbo.GetValue("p_bh_dis"),
                        p_ph_dis = dbo.GetValue("p_ph_dis"),
                        p_dx_dis = dbo.GetValue("p_dx_dis"),
                        p_md_dis = dbo.GetValue("p_md_dis"),
                        p_th_day = dbo.GetValue("p_th_day"),
                        p_dh_backrate = dbo.GetValue("p_dh_backrate"),
                        p_bh_backrate = dbo.GetValue("p_bh_backrate"),
                        p_ph_backrate = dbo.GetValue("p_ph_backrate"),
                        p_dx_backrate = dbo.GetValue("p_dx_backrate"),
                        p_md_backrate = dbo.GetValue("p_md_backrate"),
                        update_date = self.GetDate,
                        update_name = self.UserName,
                    };
                    s.updateDiscount(dbb, args, dbo.GetString("id"));

                    // This history row, with opttype 0, holds the values stored before the update,
                    // all taken from item, so its code and brand_id are those of the saved row.
                    s.writedisLog(dbb, new
                     {
                         history_id = self.NewId,
                         opttype = 0,
                         code = item.GetString("code"),
                         brand_id = item.GetValue("brand_id"),
                         p_dh_dis = item.GetValue("p_dh_dis"),
                         p_bh_dis = item.GetValue("p_bh_dis"),
                         p_ph_dis = item.GetValue("p_ph_dis"),
                         p_dx_dis = item.GetValue("p_dx_dis"),
                         p_md_dis = item.GetValue("p_md_dis"),
                         update_time = self.GetDate,
                         update_user = self.UserName
                     });

                    // This history row, with opttype 1, holds the newly submitted values from the
                    // request. It gets its own NewId, separate from the opttype 0 row.
                    s.writedisLog(dbb, new
                    {
                        history_id = self.NewId,
                        opttype = 1,
                        code = dbo.GetString("code"),
                        brand_id = dbo.GetValue("brand_id"),
                        p_dh_dis = dbo.GetValue("p_dh_dis"),
                        p_bh_dis = dbo.GetValue("p_bh_dis"),
                        p_ph_dis = dbo.GetValue("p_ph_dis"),
                        p_dx_dis = dbo.GetValue("p_dx_dis"),
                        p_md_dis = dbo.GetValue("p_md_dis"),
                        update_time = self.GetDate,
                        update_user = self.UserName
                    });
                }
                else
                {

                    // The insert carries the same fields as the update plus the key columns id,
                    // code and brand_id, all taken from the request.
                    var args = new
                    {
                        id = dbo.GetString("id"),
                        code = dbo.GetString("code"),
                        brand_id = dbo.GetString("brand_id"),
                        p_dh_dis = dbo.GetValue("p_dh_dis"),
                        p_bh_dis = dbo.GetValue("p_bh_dis"),
                        p_ph_dis = dbo.GetValue("p_ph_dis"),
                        p_dx_dis = dbo.GetValue("p_dx_dis"),
                        p_md_dis = dbo.GetValue("p_md_dis"),
                        p_th_day = dbo.GetValue("p_th_day"),
                        p_dh_backrate = dbo.GetValue("p_dh_backrate"),
                        p_bh_backrate = dbo.GetValue("p_bh_backrate"),
                        p_ph_backrate = dbo.GetValue("p_ph_backrate"),
                        p_dx_backrate = dbo.GetValue("p_dx_backrate"),
                        p_md_backrate = dbo.GetValue("p_md_backrate"),
                        update_date = self.GetDate,
                        update_name = self.UserName,
                    };
                    s.insertDiscount(dbb, args);

                    // With no prior row there is no before-image, so only the opttype 1 row is
                    // logged here.
                    s.writedisLog(dbb, new
                    {
                        history_id = self.NewId,
                        opttype = 1,
                        code = dbo.GetString("code"),
                        brand_id = dbo.GetValue("brand_id"),
                        p_dh_dis = dbo.GetValue("p_dh_dis"),
                        p_bh_dis = dbo.GetValue("p_bh_dis"),
                        p_ph_dis = dbo.GetValue("p_ph_dis"),
                        p_dx_dis = dbo.GetValue("p_dx_dis"),
                        p_md_dis = dbo.GetValue("p_md_dis"),
                        update_time = self.GetDate,
                        update_user = self.UserName
                    });
                }

                // Commits the update or insert together with its one or two history rows.
                dbb.Commit();
            }
        }

        [ApiAttr("business.sellparams.discount.log.save", "保存参数修改的日志")]
        public void SaveEditLog()
        {
            using (var dbb = self.GetDbBase())
            {
                // oldvalue and newvalue arrive as JSON strings and are parsed into DbObjects. Each
                // history row's code is taken from that object's id field.
                DbObject oldvalue = JsonHelper.JsonToDbObject(this.Get("oldvalue").Value);
                DbObject newvalue = JsonHelper.JsonToDbObject(this.Get("newvalue").Value);
                // d_type 0 marks the before row and d_type 1 the after row; each gets its own
                // NewId so the pair are separate history entries.
                var olditem = new
                {
                    history_id = self.NewId,
                    code = oldvalue.GetValue("id"),
                    d_type = 0,
                    p_xysums = oldvalue.GetValue("p_xysums"),
                    p_djsums = oldvalue.GetValue("p_djsums"),
                    p_pzsums = oldvalue.GetValue("p_pzsums"),
                    p_pfsums = oldvalue.GetValue("p_pfsums"),
                    p_pfdate = oldvalue.GetValue("p_pfdate"),
                    p_fhsums = oldvalue.GetValue("p_fhsums"),
                    p_sphksums = oldvalue.GetValue("p_sphksums"),
                    p_fhdate = oldvalue.GetValue("p_fhdate"),
                    p_htbegdate = oldvalue.GetValue("p_htbegdate"),
                    p_htenddate = oldvalue.GetValue("p_htenddate"),
                    p_zb_set = oldvalue.GetValue("p_zb_set"),
                    p_wt_th = oldvalue.GetValue("p_wt_th"),
                    p_lk_kc = oldvalue.GetValue("p_lk_kc"),
                    p_dh_backrate = oldvalue.GetValue("p_dh_backrate"),
                    p_bh_backrate = oldvalue.GetValue("p_bh_backrate"),
                    p_ph_backrate = oldvalue.GetValue("p_ph_backrate"),
                    p_dx_backrate = oldvalue.GetValue("p_dx_backrate"),
                    p_md_backrate = oldvalue.GetValue("p_md_backrate"),
                    p_th_day = oldvalue.GetValue("p_th_day"),
                    update_user = self.UserName,
                    update_time = self.GetDate
                };
                // Built the same way as olditem except for d_type 1 and the request's comment,
                // which only the after row records.
                var newitem = new
                {
                    history_id = self.NewId,
                    code = newvalue.GetValue("id"),
                    d_type = 1,
                    p_xysums = newvalue.GetValue("p_xysums"),
                    p_djsums = newvalue.GetValue("p_djsums"),
                    p_pzsums = newvalue.GetValue("p_pzsums"),
                    p_pfsums = newvalue.GetValue("p_pfsums"),
                    p_pfdate = newvalue.GetValue("p_pfdate"),
                    p_fhsums = newvalue.GetValue("p_fhsums"),
                    p_sphksums = newvalue.GetValue("p_sphksums"),
                    p_fhdate = newvalue.GetValue("p_fhdate"),
                    p_htbegdate = newvalue.GetValue("p_htbegdate"),
                    p_htenddate = newvalue.GetValue("p_htenddate"),
                    p_zb_set = newvalue.GetValue("p_zb_set"),
                    p_wt_th = newvalue.GetValue("p_wt_th"),
                    p_lk_kc = newvalue.GetValue("p_lk_kc"),
                    p_dh_backrate = newvalue.GetValue("p_dh_backrate"),
                    p_bh_backrate = newvalue.GetValue("p_bh_backrate"),
                    p_ph_backrate = newvalue.GetValue("p_ph_backrate"),
                    p_dx_backrate = newvalue.GetValue("p_dx_backrate"),
                    p_md_backrate = newvalue.GetValue("p_md_backrate"),
                    p_th_day = newvalue.GetValue("p_th_day"),
                    update_user = self.UserName,
                    update_time = self.GetDate,
                    comment = this.Get("comment").Value
                };

                // Both inserts run in one transaction on the same handle, so the before and after
                // rows are committed together.
                dbb.BeginTransaction();
                DASellParams s = new DASellParams();
                s.insertEditLog(dbb, olditem);
                s.insertEditLog(dbb, newitem);
                dbb.Commit();
            }
        }

        [ApiAttr("business.sellparams.editlog.get", "查询结算方参数修改日志")]
        public CloudDataEntity GetEditLog()
        {
            CloudDataEntity ret = new CloudDataEntity();
            using (var dbb = self.GetDbBase())
            {
                DASellParams s = new DASellParams();
                // Edit-log rows are selected by the merchant_id request value, which is passed on
                // without validation.
                DbArray logs = s.getEditLog(dbb, self.Get("merchant_id").Value);
                ret.Data = JsonHelper.ModelToJson(logs);
            }
            return ret;
        }
    }
}
