/*
 * Maintains barcode mappings in b_clothingsub and old item numbers on b_clothing through
 * DAClothingSub. Add copies the clothing, style, color and size of an existing barcode onto a new
 * barcode. Del refuses system barcodes. SystemClothingSet rebuilds the system item numbers inside
 * a transaction. EditOldclothing saves an old number and rebuilds its mapping row with states 2.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using GARLAVEX.Archives.DataAccess;

namespace GARLAVEX.Archives.BusinessLogic
{
    [ApiAttr("新旧条码设置业务处理")]
    public class BLClothingSub : BaseBusiness
    {
        [ApiAttr("archives.clothingsub.page.get", "分页查询新旧货号")]
        public CloudDataEntity PageQuery()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase q = self.GetDbBase())
            {
                DbPageTable page = new DbPageTable();
                // The page index is read straight from the "pageindex" parameter, while
                // PageGetClothing uses self.FP.PageIndex.
                page.PageIndex = self.Get("pageindex").ToInt32();

                DAClothingSub da = new DAClothingSub();

                page = da.pageQuery(q, page, self.Params);
                result.RecordCount = page.RecordCount;
                result.Data = page.ToJson();
            }
            return result;
        }
        //添加对照条码
        [ApiAttr("archives.clothingsub.item.add", "添加对照条码")]
        public CloudDataEntity Add()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase q = self.GetDbBase())
            {
                // The "clothing" parameter holds the new barcode (tmid), and "code" holds the
                // existing barcode to copy from.
                string tmid = self.Get("clothing").Value;
                string code = self.Get("code").Value;

                // Both values are required, and validation failures use code 301.
                self.CheckStringParams("原条码", code, true, 301);
                self.CheckStringParams("条码", tmid, true, 301);

                DAClothingSub da = new DAClothingSub();
                // An existing tmid stops the call, so the same barcode is never mapped twice.
                if (da.checkClothing(q, tmid))
                {
                    throw new ResultException("设置的对照条码已经存在！");
                }

                // The break means only the first row returned for the source code is copied. If
                // the query returns no rows, nothing is inserted, yet the method still returns
                // normally.
                foreach (DbObject item in da.queryItem(q, code))
                {
                    object obj = new
                    {
                        tmid = tmid,
                        code = item.GetValue("code"),
                        clothingid = item.GetString("clothingid"),
                        styleid = item.GetValue("styleid"),
                        colorid = item.GetValue("colorid"),
                        sizeid = item.GetValue("sizeid"),
                        states = 1
                    };
                    da.addClothing(q, obj);
                    break;
                }

                // The new barcode is queried again, so the response shows what is actually stored.
                // This is an empty result when nothing was inserted.
                result.Data = JsonHelper.ModelToJson(da.queryItem(q, tmid));

            }

            return result;
        }

        //删除对照条码
        [ApiAttr("archives.clothingsub.item.del", "删除对照条码")]
        public void Del()
        {
            using (DbBase q = self.GetDbBase())
            {
                DAClothingSub da = new DAClothingSub();
                string tmid = self.Get("tmid").Value;

                // System barcodes are protected. Only mappings that existsSysClothing rejects can
                // be deleted.
                if (da.existsSysClothing(q, tmid))
                {
                    throw new ResultException("系统条码不允许删除！");
                }
                da.del(q, tmid);
            }
        }

        //重新生成系统款号
        [ApiAttr("archives.clothingsub.system.list.set", "重新生成系统款号")]
        public void SystemClothingSet()
        {
            using (DbBase q = self.GetDbBase())
            {

                DAClothingSub da = new DAClothingSub();

                // Commit is reached only when systemClothingSet returns without throwing.
                q.BeginTransaction();

                da.systemClothingSet(q);

                q.Commit();
            }
        }

        [ApiAttr("archives.clothing.data.page.get", "分页查询新旧货号")]
        public CloudDataEntity PageGetClothing()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase q = self.GetDbBase())
            {
                // The page object is bound to the current user. PageGetClothing fills the
                // temporary table named by page.MainTempTable.
                DbPageTable page = new DbPageTable(self.UserId);

                DAClothingSub da = new DAClothingSub();

                page.PageIndex = self.FP.PageIndex;
                page = da.PageGetClothing(q, page, self.Params);

                // Data holds this SQL text, not rows. The query joins the paged temporary table to
                // b_clothing and its style, color and size, in sys_row_number order.
                string strSql = string.Format(@"SELECT a.id,a.clothingid,b.styleid,b.s_name AS style_name,
	t1.colorid,t1.colorname AS color_name,
	c.sizeid,c.sizename AS size_name,
	a.oldclothing
FROM {0} a1
left join b_clothing a on a1.id = a.id
LEFT JOIN dbo.b_style b ON a.style_id = b.id
LEFT JOIN dbo.b_color t1 ON a.color_id = t1.id
LEFT JOIN dbo.b_size c ON a.size_id = c.id
order by a1.sys_row_number", page.MainTempTable);

                result.Data = strSql;
                result.RecordCount = page.RecordCount;
            }

            return result;
        }

        [ApiAttr("archives.clothing.oldcloth.item.edit", "修改旧货号")]
        public void EditOldclothing()
        {
            DbObject param = self.GetDbObject;
            using (DbBase q = self.GetDbBase())
            {
                DAClothingSub da = new DAClothingSub();
                // The new old number is checked against the other records for this id. A duplicate
                // throws without changing anything.
                if (!da.existsOldCloth(q, new { id = param.GetString("id"), oldclothing = param.GetString("oldclothing") } ))
                {
                    q.Update("b_clothing", new { oldclothing = param.GetString("oldclothing") }, new { id = param.GetString("id") });


                    // The script first removes this clothing's earlier row with states 2, where
                    // code is the clothing id. The MERGE then adds a new row keyed by the old
                    // number, only if no row with that tmid exists. An empty oldclothing therefore
                    // just removes the mapping.
                    string sql = @" delete from b_clothingsub where code = @id and states = 2;
MERGE INTO b_clothingsub AS aa
USING
(
	SELECT b.* FROM dbo.b_clothing b
	WHERE ISNULL(b.oldclothing,'')<>'' and b.id = @id
	) AS bb ON aa.tmid= bb.oldclothing
WHEN NOT MATCHED THEN INSERT(id,tmid,states,code,clothingid,styleid,colorid,sizeid)
VALUES(dbo.func_id(),bb.oldclothing,2,bb.id,bb.clothingid,bb.styleid,bb.colorid,bb.sizeid);";
                    q.Execute(sql, new { id = param.GetString("id")});

                }
                else
                {
                    throw new ResultException("旧货号重复,不允许修改！");
                }
            }
        }

    }
}
