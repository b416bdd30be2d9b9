/*
 * Manages barcode label fields for styles. It seeds a fixed set of 50 label slots, edits each
 * slot's title and state, saves per-style label values in bulk, and reads one style's labels back.
 * InitFields seeds rows only when checkData returns false. InitFields and BatchSave wrap their
 * inserts in a transaction with a single Commit, while Edit and query run without one.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using GARLAVEX.Archives.DataAccess;

namespace GARLAVEX.Archives.BusinessLogic
{
    /// <summary>
    /// 档案管理-款式条码标签-业务管理
    /// </summary>
    [ApiAttr("档案管理-款式条码标签-业务管理")]
    public class BLStyletmlabel:BaseBusiness
    {
        /// <summary>
        /// 初始化字段列表
        /// </summary>
        [ApiAttr("archives.styletmlabel.fields.init", "初始化字段列表")]
        public void InitFields()
        {
            using (var db = self.GetDbBase())
            {
                DAStyletmlabel da = new DAStyletmlabel();
                // Seeding runs only when checkData returns false; otherwise the method does
                // nothing.
                if (!da.checkData(db))
                {
                    db.BeginTransaction();
                    // This creates exactly 50 rows, label_1 to label_50 with boxid 1 to 50,
                    // matching the Label_1 to Label_50 columns saved in BatchSave.
                    for (int i = 1; i <= 50; i++)
                    {
                        // Each slot starts with Fixed 0 and an empty FieldLabel, so titles are
                        // supplied afterwards through Edit.
                        da.addFields(db, new { Id = self.NewId, Fixed = 0, boxid = i, Field = "label_" + i, FieldLabel = "" });
                    }
                    // Commit is called only after all 50 inserts succeed, so a failure partway
                    // never reaches it.
                    db.Commit();
                }
            }
        }
        /// <summary>
        /// 编辑字段标题
        /// </summary>
        [ApiAttr("archives.styletmlabel.item.edit", "编辑字段标题")]
        public void Edit()
        {
            using (var db = self.GetDbBase())
            {
                DbObject o = self.GetDbObject;
                DAStyletmlabel da = new DAStyletmlabel();
                //检索字段标题是否存在
                if (da.checkLabel(db, new { Id=o.GetString("id"),FieldLabel=o.GetString("fieldlabel")}))
                {
                    // checkLabel receives the row id together with the new title; when it returns
                    // true the edit is rejected before anything is written.
                    throw new ResultException("字段标题重复！");
                }
                // The title and the state both come from the request body, with states read via
                // GetInt32 and the row chosen by id.
                da.edit(db,new {FieldLabel=o.GetString("fieldlabel"),States=o.GetInt32("states")},o.GetString("id"));
            }
        }
        /// <summary>
        /// 批量保存款式标签
        /// </summary>
        [ApiAttr("archives.styletmlabel.list.save", "批量保存款式标签")]
        public void BatchSave()
        {
            using (var db=self.GetDbBase())
            {
                // The request body is an array of style objects, each carrying an id and the
                // values label_1 to label_50.
                DbArray ary=self.GetDbArray;
                DAStyletmlabel da = new DAStyletmlabel();
                // One transaction covers every style in the array, and an empty array commits with
                // no writes.
                db.BeginTransaction();
                foreach (DbObject o in ary)
                {
                    // Each label value is passed through GetValue unchanged, and the object's id
                    // serves as both style_id and the key argument. CreateName, CDate, MEditName
                    // and MDate all get the current user and time on every save.
                    da.batchSave(db,new{
                        style_id=o.GetString("id"),
                        Label_1=o.GetValue("label_1"),
                        Label_2=o.GetValue("label_2"),
                        Label_3=o.GetValue("label_3"),
                        Label_4=o.GetValue("label_4"),
                        Label_5=o.GetValue("label_5"),
                        Label_6=o.GetValue("label_6"),
                        Label_7=o.GetValue("label_7"),
                        Label_8=o.GetValue("label_8"),
                        Label_9=o.GetValue("label_9"),
                        Label_10=o.GetValue("label_10"),
                        Label_11=o.GetValue("label_11"),
                        Label_12=o.GetValue("label_12"),
                        Label_13=o.GetValue("label_13"),
                        Label_14=o.GetValue("label_14"),
                        Label_15=o.GetValue("label_15"),
                        Label_16=o.GetValue("label_16"),
                        Label_17=o.GetValue("label_17"),
                        Label_18=o.GetValue("label_18"),
                        Label_19=o.GetValue("label_19"),
                        Label_20=o.GetValue("label_20"),
                        Label_21=o.GetValue("label_21"),
                        Label_22=o.GetValue("label_22"),
                        Label_23=o.GetValue("label_23"),
                        Label_24=o.GetValue("label_24"),
                        Label_25=o.GetValue("label_25"),
                        Label_26=o.GetValue("label_26"),
                        Label_27=o.GetValue("label_27"),
                        Label_28=o.GetValue("label_28"),
                        Label_29=o.GetValue("label_29"),
                        Label_30=o.GetValue("label_30"),
                        Label_31=o.GetValue("label_31"),
                        Label_32=o.GetValue("label_32"),
                        Label_33=o.GetValue("label_33"),
                        Label_34=o.GetValue("label_34"),
                        Label_35=o.GetValue("label_35"),
                        Label_36=o.GetValue("label_36"),
                        Label_37=o.GetValue("label_37"),
                        Label_38=o.GetValue("label_38"),
                        Label_39=o.GetValue("label_39"),
                        Label_40=o.GetValue("label_40"),
                        Label_41=o.GetValue("label_41"),
                        Label_42=o.GetValue("label_42"),
                        Label_43=o.GetValue("label_43"),
                        Label_44=o.GetValue("label_44"),
                        Label_45=o.GetValue("label_45"),
                        Label_46=o.GetValue("label_46"),
                        Label_47=o.GetValue("label_47"),
                        Label_48=o.GetValue("label_48"),
                        Label_49=o.GetValue("label_49"),
                        Label_50=o.GetValue("label_50"),
                        CreateName=self.UserName,
                        CDate=self.GetDate,
                        MEditName=self.UserName,
                        MDate=self.GetDate
                    },o.GetString("id"));
                }
                db.Commit();
            }
        }
        /// <summary>
        /// 查询指定款式标签信息
        /// </summary>
        /// <returns></returns>
        [ApiAttr("archives.styletmlabel.item.get", "查询指定款式标签信息")]
        public CloudDataEntity query()
        {

            using(var db=self.GetDbBase())
            {
                DAStyletmlabel da = new DAStyletmlabel();
                CloudDataEntity cde=new CloudDataEntity();
                DbObject o = self.GetDbObject;
                // style_id is read from the request body, not from a query parameter.
                DbObject data=da.query(db,o.GetString("style_id"));
                // Success is true either way, and a style with no saved labels returns an empty
                // JSON object instead of null, so clients always receive an object.
                if(data==null)
                {
                    cde.Success=true;
                    cde.Data=JsonHelper.ModelToJson<DbObject>(new DbObject());
                }
                else
                {
                    cde.Success=true;
                    cde.Data = JsonHelper.ModelToJson<DbObject>(data);
                }
                return cde;
            }
        }
    }
}
