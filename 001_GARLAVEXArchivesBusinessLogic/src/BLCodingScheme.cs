/*
 * Serves the API endpoints that read and maintain a two-level coding scheme. Main rows live in
 * b_stynumber, one per num_type level, and child code rows hang under a parent_id. Each public
 * method is an entry point registered by its ApiAttr key. It opens a DbBase from self in a using
 * block, creates a DACodingScheme, reads request values through self.Get or self.GetDbObject, and
 * returns a CloudDataEntity. For reads, Data holds the JSON of the query result; write methods
 * other than CodingSchemeAdd leave Data unset. Methods share only the request context self. Main
 * rows must exist before CodingSchemeCodeAdd runs, because it looks them up by name or look code.
 */
using System.Text;
using GARLAVEX.Archives.DataAccess;
using Cloud.Public;
using System.Linq;
namespace GARLAVEX.Archives.BusinessLogic
{
    /// <summary>
    /// Database access goes through DACodingScheme everywhere except CodingSchemeCgAdd, which
    /// builds and runs its own SQL batch.
    /// </summary>
    [ApiAttr("档案管理-编码方案")]
    public class BLCodingScheme : Cloud.Public.Entity.BaseBusiness
    {
        #region archives.codingscheme.type.get
        [ApiAttr("archives.codingscheme.type.get", "查询资料档案")]
        public CloudDataEntity GetTargetSetType()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DACodingScheme dao = new DACodingScheme();
                string label = self.Get("label").Value;
                string statf = self.Get("numtype").Value;
                // fa maps the label to the code passed to GetCsub. A label matched by none of the
                // branches below leaves fa empty.
                string fa = "";
                if (label == "品牌")
                {
                    fa = "1000";
                }
                if (label == "年份")
                {
                    fa = "1001";
                }
                if (label == "季节")
                {
                    fa = "1002";
                }
                if (label == "种类")
                {
                    fa = "1007";
                }
                if (label == "大类")
                {
                    fa = "1003";
                }
                if (label == "小类")
                {
                    fa = "1004";
                }
                // The 色系 and 颜色 labels set Data directly and leave fa empty, so the GetCsub branch
                // is never taken for them.
                if (label == "色系")
                {
                    result.Data = JsonHelper.ModelToJson(dao.GetColCsub(db, "1032"));
                }
                if (label == "颜色")
                {
                    result.Data = JsonHelper.ModelToJson(dao.GetColorSub(db));
                }
                // No earlier branch sets fa for 尺码组, so fa is still empty here. The condition
                // therefore reduces to the label check, and GetSizeCsub always receives an empty
                // string.
                if (label == "尺码组" && fa == "")
                {
                    result.Data = JsonHelper.ModelToJson(dao.GetSizeCsub(db, fa));
                }
                // None of these checks returns early, so a later match overwrites Data. For
                // example, label 品牌 with numtype 101 first fills Data from GetCsub("1000"), then
                // the 101 branch replaces it with GetJgsub. With numtype 100, this branch is
                // skipped and GetBmsub gets the raw label. If nothing matches, Data stays unset.
                if (fa != "" && statf != "100")
                {
                    result.Data = JsonHelper.ModelToJson(dao.GetCsub(db, fa));
                }
                if (statf == "100")
                {
                    result.Data = JsonHelper.ModelToJson(dao.GetBmsub(db, label));
                }
                if (statf == "101")
                {
                    result.Data = JsonHelper.ModelToJson(dao.GetJgsub(db, "1017"));
                }
            }
            return result;
        }
        #endregion

        #region archives.codingscheme.stynumcode.get
        [ApiAttr("archives.codingscheme.stynumcode.get", "查询编码档案")]
        public CloudDataEntity GetCodeSub()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DACodingScheme dao = new DACodingScheme();
                DbObject obj = self.GetDbObject;
                string looksub = obj.GetString("look_code");
                string parsub = obj.GetString("parent_id");
                // Look codes 7 and 8 are answered by name through GetCodeCgSub and ignore
                // parent_id. Every other value is filtered by both look code and parent_id.
                // GetCodeSubload uses the same 7/8 mapping, so keep the two methods aligned.
                if (looksub == "7")
                {
                    result.Data = JsonHelper.ModelToJson(dao.GetCodeCgSub(db, "色系"));
                }
                else if (looksub == "8")
                {
                    result.Data = JsonHelper.ModelToJson(dao.GetCodeCgSub(db, "尺码组"));
                }
                else
                {
                    result.Data = JsonHelper.ModelToJson(dao.GetCodeSub(db, looksub,parsub));
                }
            }
            return result;
        }
        #endregion

        #region archives.stynumcode.style.get
        [ApiAttr("archives.stynumcode.style.get", "查询编码档案子表")]
        public CloudDataEntity GetCodeStyle()
        {
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase db = self.GetDbBase())
            {
                DACodingScheme dao = new DACodingScheme();
                string parsub =  self.GetDbObject.GetString("parent_id");
                // Either array may be null when the request omits the field, hence the null checks
                // below.
                DbArray items = JsonHelper.JsonToDbArray(self.Get("items").Value);
                DbArray items1 = JsonHelper.JsonToDbArray(self.Get("items1").Value);
                string type = self.Get("type").Value;
                string csid = "";

                // Both arrays build csid the same way. When both are present, items1 wins because
                // it is assigned last. Two items with cz_id a and b give 'a','b'. An empty array
                // gives an empty string.
                if (items != null)
                {
                    csid = string.Join(",", items.Select(x => ToSqlLiteral(x.GetString("cz_id"))));
                }
                if (items1!= null)
                {
                    csid = string.Join(",", items1.Select(x => ToSqlLiteral(x.GetString("cz_id" ))));
                }
                // Only the 属性 path uses csid. Any other type ignores both arrays and queries by
                // parent_id alone.
                if (type == "属性")
                {
                    result.Data = JsonHelper.ModelToJson(dao.GetCodeSxStyle(db, csid));//查询编码档案属性子表
                }
                else {
                    result.Data = JsonHelper.ModelToJson(dao.GetCodeStyle(db, parsub));//查询款式属性子表
                }
            }
            return result;
        }

        /// <summary>
        /// Wraps a value in single quotes and doubles any inner quote, so O'Hara becomes 'O''Hara'
        /// and stays one literal inside the joined list. Null becomes ''.
        /// </summary>
        private static string ToSqlLiteral(string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }
        #endregion

        #region archives.stynumcode.looksub.get
        [ApiAttr("archives.stynumcode.looksub.get", "获取价格带的款式属性")]
        public CloudDataEntity GetCodeStyleLookSub()
        {
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase db = self.GetDbBase())
            {
                DACodingScheme dao = new DACodingScheme();
                // Takes no request parameters; it returns whatever GetCodeStyleLookSub yields.
                result.Data = JsonHelper.ModelToJson(dao.GetCodeStyleLookSub(db));//查询款式属性子表 
            }
            return result;
        }
        #endregion

        #region archives.stynumcode.style.del
        [ApiAttr("archives.stynumcode.style.del", "属性变更删除价格带")]
        public CloudDataEntity GetCodeStyleDel()
        {
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase db = self.GetDbBase())
            {
                DACodingScheme dao = new DACodingScheme();
                // The update with num_join runs before the query, so the returned list already
                // reflects the change.
                string num_join = self.GetDbObject.GetString("num_join");
                dao.UpdateCodeStyle(db,num_join);
                result.Data = JsonHelper.ModelToJson(dao.GetCodeStyleDel(db));//查询款式属性子表 
            }
            return result;
        }
        #endregion

        #region archives.stynumcode.style.load.get
        [ApiAttr("archives.stynumcode.style.load.get", "初始加载属性价格带")]
        public CloudDataEntity GetCodeStyleload()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DACodingScheme dao = new DACodingScheme();
                result.Data = JsonHelper.ModelToJson(dao.GetCodeStyleload(db));
            }
            return result;
        }
        #endregion

        #region archives.stynumcode.style.sub.load.get
        [ApiAttr("archives.stynumcode.style.sub.load.get", "初始加载属性价格带子数据")]
        public CloudDataEntity GetCodeStyleSubload()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DACodingScheme dao = new DACodingScheme();
                DbObject obj = self.GetDbObject;
                // num_type 1 loads the full set through GetCodeStyleSubload. Any other value
                // narrows the result to rows under parent_id.
                int numtype = obj.GetInt32("num_type");
                string parsub = obj.GetString("parent_id");
                if (numtype == 1)
                {
                    result.Data = JsonHelper.ModelToJson(dao.GetCodeStyleSubload(db));
                }
                else {
                    result.Data = JsonHelper.ModelToJson(dao.GetCodeStyleSub(db, parsub));
                }
            }
            return result;
        }
        #endregion

        #region archives.stynumcode.load.get
        [ApiAttr("archives.stynumcode.load.get", "初始加载编码档案主表")]
        public CloudDataEntity GetCodeload()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DACodingScheme dao = new DACodingScheme();
                result.Data = JsonHelper.ModelToJson(dao.GetCodeload(db));
            }
            return result;
        }
        #endregion

        #region archives.stynumcode.sub.load.get
        [ApiAttr("archives.stynumcode.sub.load.get", "初始加载编码档案子表")]
        public CloudDataEntity GetCodeSubload()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DACodingScheme dao = new DACodingScheme();
                DbObject obj = self.GetDbObject;
                // 7 and 8 follow the same name-based lookup as GetCodeSub. Any other level is
                // passed on as an int.
                int numtype = obj.GetInt32("num_type");
                if (numtype == 7) {
                    result.Data = JsonHelper.ModelToJson(dao.GetCodeCgSub(db,"色系"));
                }
                else if (numtype == 8) {
                    result.Data = JsonHelper.ModelToJson(dao.GetCodeCgSub(db, "尺码组"));
                }
                else
                {
                    result.Data = JsonHelper.ModelToJson(dao.GetCodeSubload(db, numtype));
                }
            }
            return result;
        }
        #endregion

        #region archives.codingscheme.stynumcode.click.get
        [ApiAttr("archives.codingscheme.stynumcode.click.get", "点击行查询")]
        public CloudDataEntity GetDJCodeSub()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DACodingScheme dao = new DACodingScheme();
                DbObject obj = self.GetDbObject;
                string parsub = obj.GetString("parent_id");
                // Returns the child rows under the clicked row's parent_id.
                result.Data = JsonHelper.ModelToJson(dao.GetDJCodeSub(db, parsub));
            }
            return result;
        }
        #endregion

        #region archives.codingscheme.stynumber.add
        [ApiAttr("archives.codingscheme.stynumber.add", "增加编码方案主表")]
        public CloudDataEntity CodingSchemeAdd()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DACodingScheme dao = new DACodingScheme();
                // billNo is read once and used both as the new row's id and as the returned Data,
                // so the caller can reference the main row it just created.
                string billNo = this.self.NewId;
                string ceng = this.self.Get("ceng").Value;
                string numtype = this.self.Get("numtype").Value;
                string numjoin = this.self.Get("numjoin").Value;
                string number = this.self.Get("number").Value;
                string code = this.self.Get("code").Value;
                // Child rows and then the main row for this numtype are deleted before the insert,
                // so the call acts as a replace for that level. Deleting children first means none
                // outlives its main row.
                dao.CodingSchemeSubDel(db, numtype);
                dao.CodingSchemeDel(db, numtype);
                dao.Add(db, new { id = billNo, code = code, num_type = numtype, num_value = ceng, num_join = numjoin, cr_name = self.UserName, cr_date = self.GetDate,number=number });
                result.Data = billNo;
            }
            return result;
        }
        #endregion

        #region archives.codingscheme.stynumber.routine.add
        [ApiAttr("archives.codingscheme.stynumber.routine.add", "增加编码方案常规属性")]
        public CloudDataEntity CodingSchemeCgAdd()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DbObject obj = self.GetDbObject;
                // numtype 1 inserts the four fixed rows 价格带, 色系, 颜色 and 尺码组 at levels numtype+1 to
                // numtype+4. Any other value renumbers rows that already exist.
                int numtype = obj.GetInt32("numtype");
                if (numtype == 1)
                {
                    // billNo2 is kept in a variable so the same value becomes the 色系 row's id and
                    // the 颜色 row's num_join. This links 颜色 under 色系; the other three rows use
                    // num_join -1.
                    string billNo2 = this.self.NewId;
                    StringBuilder strSql = new StringBuilder();
                    // With numtype 1, the four inserts get num_type 2, 3, 4 and 5. The code column
                    // is fixed at 1010 to 1013 in order.
                    strSql.AppendLine(string.Format(@"
insert into b_stynumber(id,code,num_type,num_value,num_join,cr_name,cr_date)
values('{0}',1010,'{1}','价格带',-1,'{2}','{3}');
", self.NewId, (numtype + 1), self.UserName, self.GetDate));
                    strSql.AppendLine(string.Format(@"
insert into b_stynumber(id,code,num_type,num_value,num_join,cr_name,cr_date)
values('{0}',1011,'{1}','色系',-1,'{2}','{3}');
", billNo2, numtype+2, self.UserName, self.GetDate));
                    strSql.AppendLine(string.Format(@"
insert into b_stynumber(id,code,num_type,num_value,num_join,cr_name,cr_date)
values('{0}',1012,'{1}','颜色','{2}','{3}','{4}');
", self.NewId, numtype + 3, billNo2, self.UserName, self.GetDate));
                    strSql.AppendLine(string.Format(@"
insert into b_stynumber(id,code,num_type,num_value,num_join,cr_name,cr_date)
values('{0}',1013,'{1}','尺码组',-1,'{2}','{3}');
", self.NewId, numtype + 4, self.UserName, self.GetDate));

                    // The four inserts run as one batch inside a transaction and are committed
                    // together.
                    db.BeginTransaction();
                    db.Execute(strSql.ToString());
                    db.Commit();
                }
                else {
                    // Shifts the four rows, found by num_value, to numtype+1 through numtype+4.
                    // For numtype 3 that gives 价格带 4, 色系 5, 颜色 6 and 尺码组 7. The statements after
                    // these move the matching b_stynum_code rows, found through a look_code
                    // subquery on b_stynumber, to the same levels.
                    StringBuilder strSql = new StringBuilder();
                    strSql.AppendLine(string.Format(@"
                UPDATE dbo.b_stynumber SET num_type='{0}' WHERE num_value='价格带';", (numtype + 1)));
                    strSql.AppendLine(string.Format(@"
                UPDATE dbo.b_stynumber SET num_type='{0}' WHERE num_value='色系';", (numtype + 2)));
                    strSql.AppendLine(string.Format(@"
                UPDATE dbo.b_stynumber SET num_type='{0}' WHERE num_value='颜色';", (numtype + 3)));
                    strSql.AppendLine(string.Format(@"
                UPDATE dbo.b_stynumber SET num_type='{0}' WHERE num_value='尺码组';", (numtype + 4)));
                    // This statement takes its level from the @price_type parameter supplied at
                    // Execute, which equals numtype+1. The others format the number into the SQL;
                    // numtype is an int, so only digits are inserted.
                    strSql.AppendLine(@"
                UPDATE dbo.b_stynum_code SET num_type=@price_type WHERE look_code=(SELECT id FROM b_stynumber WHERE num_value='价格带');");
                    strSql.AppendLine(string.Format(@"
                UPDATE dbo.b_stynum_code SET num_type='{0}' WHERE look_code=(SELECT id FROM b_stynumber WHERE num_value='色系');", (numtype + 2)));
                    strSql.AppendLine(string.Format(@"
                UPDATE dbo.b_stynum_code SET num_type='{0}' WHERE look_code=(SELECT id FROM b_stynumber WHERE num_value='颜色');", (numtype + 3)));
                    strSql.AppendLine(string.Format(@"
                UPDATE dbo.b_stynum_code SET num_type='{0}' WHERE look_code=(SELECT id FROM b_stynumber WHERE num_value='尺码组')", (numtype + 4)));
                   // All eight updates run in one transaction, so main rows and code rows are
                   // committed together.
                   db.BeginTransaction();
                    db.Execute(strSql.ToString(), new { price_type = numtype + 1 });
                    db.Commit();
                }

            }
            // Data is never set; the caller only learns whether the call completed.
            return result;
        }
        #endregion

        #region archives.codingscheme.stynumber.update.del
        [ApiAttr("archives.codingscheme.stynumber.update.del", "修改删除编码方案主表")]
        public CloudDataEntity CodingSchemeDel()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DACodingScheme dao = new DACodingScheme();
                string numtype = this.self.Get("numtype").Value;
                string num_join = this.self.Get("num_join").Value;
                // The main row for numtype is updated with num_join first, and then its child rows
                // are removed.
                dao.CodingSchemeUpdate(db, numtype, num_join);
                dao.CodingSchemeSubDel(db, numtype);
            }
            return result;
        }
        #endregion

        #region archives.codingscheme.stynumber.code.add
        [ApiAttr("archives.codingscheme.stynumber.code.add", "增加编码方案子表")]
        public CloudDataEntity CodingSchemeCodeAdd()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DACodingScheme dao = new DACodingScheme();
                // The look code comes from the ceng field. GetStynumber resolves it to the main
                // row whose id and num_type stamp every row added in the 8 and default branches
                // and the first-level rows of branch 7.
                string look_code = self.GetDbObject.GetString("ceng");
                string parent_id = self.GetDbObject.GetString("parent_id");
                int numtype = self.GetDbObject.GetInt32("numtype");
                // items must be present. A null array would throw a NullReferenceException at the
                // foreach in whichever branch runs.
                DbArray items = JsonHelper.JsonToDbArray(self.Get("items").Value);
                DbObject obj = dao.GetStynumber(db, look_code);
                // numtype 7 adds each selected item as a child row and then adds that item's
                // colors as children of the new row. The 颜色 main row is looked up once before the
                // loop.
                if (numtype == 7)
                {
                    DbObject objnum = dao.GetStynumber(db, "颜色");
                    foreach (DbObject item in items)
                    {
                        // If Checksize finds any row for this cz_id, the item is skipped, so an
                        // item already coded is not added again.
                        DbObject objck = dao.Checksize(db, item.GetString("cz_id"));
                        if (objck.Count > 0)
                            continue;
                        // The new row's id is held so the color rows below can use it as their
                        // parent_id.
                        string id = this.self.NewId;
                        dao.AddSub(db, new { parent_id = parent_id, look_code = obj.GetValue("id"), num_id = id, num_type = obj.GetValue("num_type"), num_value = item.GetValue("num_value"), cr_name = self.UserName, cr_date = self.GetDate, cz_id = item.GetValue("cz_id") });

                        // GetColor is queried with the item's num_value. Each returned color
                        // becomes a child row typed from the 颜色 main row rather than from obj.
                        DbArray colors = dao.GetColor(db, item.GetValue("num_value").ToString());
                        foreach (DbObject item1 in colors)
                        {
                            dao.AddSub(db, new { parent_id = id, look_code = objnum.GetValue("id"), num_id = this.self.NewId, num_type = objnum.GetValue("num_type"), num_value = item1.GetValue("num_value"), cr_name = self.UserName, cr_date = self.GetDate, cz_id = item1.GetValue("cz_id") });

                        }

                    }
                }
                else if (numtype == 101)
                {
                    // numtype 101 adds every item under every num_id returned for parent_id, typed
                    // from the 价格带 main row. Two items and three num_ids give six rows. This
                    // branch makes no duplicate check.
                    DbObject objnum = dao.GetStynumber(db, "价格带");
                    foreach (DbObject item in items)
                    {
                        // Getnumid runs again for each item with the same parent_id.
                        DbArray numids = dao.Getnumid(db, parent_id);
                        foreach (DbObject item1 in numids)
                        {
                            dao.AddSub(db, new { parent_id = item1.GetString("num_id"), look_code = objnum.GetValue("id"), num_id = this.self.NewId, num_type = objnum.GetValue("num_type"), num_value = item.GetValue("num_value"), cr_name = self.UserName, cr_date = self.GetDate, cz_id = item.GetValue("cz_id") });
                        }
                    }
                }
                else if (numtype == 8)
                {
                    foreach (DbObject item in items)
                    {
                        // Uses the same cz_id duplicate check as branch 7 but adds no color
                        // children.
                        DbObject objck = dao.Checksize(db, item.GetString("cz_id"));
                        if (objck.Count > 0)
                            continue;
                        dao.AddSub(db, new { parent_id = parent_id, look_code = obj.GetValue("id"), num_id = this.self.NewId, num_type = obj.GetValue("num_type"), num_value = item.GetValue("num_value"), cr_name = self.UserName, cr_date = self.GetDate, cz_id = item.GetValue("cz_id") });
                    }
                }

                else {
                    foreach (DbObject item in items)
                    {
                        // CheckSub matches on both cz_id and parent_id, so the same code may exist
                        // under different parents but not twice under one.
                        DbObject objcksub = dao.CheckSub(db, item.GetString("cz_id"), parent_id);
                        if (objcksub.Count > 0)
                            continue;
                        dao.AddSub(db, new { parent_id = parent_id, look_code = obj.GetValue("id"), num_id = this.self.NewId, num_type = obj.GetValue("num_type"), num_value = item.GetValue("num_value"), cr_name = self.UserName, cr_date = self.GetDate, cz_id = item.GetValue("cz_id") });
                    }
                }
            }
            return result;
        }
        #endregion

        #region archives.codingscheme.stynumber.clear
        [ApiAttr("archives.codingscheme.stynumber.clear", "清空编码档案资料")]
        public CloudDataEntity CodingSchemeClear()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DACodingScheme dao = new DACodingScheme();
                string type = self.GetDbObject.GetString("type");
                // 明细 clears only the child rows. Any other type, including empty, calls the full
                // clear.
                if (type == "明细")
                {
                    dao.CodingSchemeSubClear(db);
                }
                else {
                    dao.CodingSchemeClear(db);
                }
            }
            return result;
        }
        #endregion

        #region archives.codingscheme.stynumber.update
        [ApiAttr("archives.codingscheme.stynumber.update", "修改编码方案主表流水号")]
        public CloudDataEntity CodingSchemeUpdate()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DACodingScheme dao = new DACodingScheme();
                string number = self.GetDbObject.GetString("number");
                // number is passed through as a string, with no parsing here.
                dao.CodingUpdate(db, number);
            }
            return result;
        }
        #endregion

        #region archives.codingscheme.stynumber.code.del
        [ApiAttr("archives.codingscheme.stynumber.code.del", "添加删除编码子表")]
        public CloudDataEntity CodingSchemeCodeDel()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DACodingScheme dao = new DACodingScheme();
                // numtype stays a string here and is compared to "7", "8", "100" and "101". Any
                // other value falls to the parent-based delete.
                string type = this.self.Get("numtype").Value;
                string check = this.self.Get("check").Value;
                string par = this.self.Get("parent_id").Value;
                if (type == "7")
                {
                    dao.CodingSchemeSubDelColor(db, type, par);
                }
                else if (type == "8")
                {
                    dao.CodingSchemeSubDelSize(db, type, par);
                }
                else if (type == "100")
                {
                    // For 100, deletion targets each child num_id under par rather than par
                    // itself, repeating the per-row delete once per child.
                    DbArray numids = dao.Getnumid(db, par);
                    foreach (DbObject item1 in numids)
                    {
                        dao.CodingSchemeSubDeljg(db, type, item1.GetString("num_id"));
                    }
                }
                else if (type == "101")
                {
                    dao.CodingSchemeSubDelj(db, type, par);
                }

                else
                {
                    dao.CodingSchemeSubDelpar(db, type, par);
                }
            }
            return result;
        }
        #endregion

        #region  archives.codingscheme.colorsystem.get
        /// <summary>
        /// 色系
        /// </summary>
        [ApiAttr("archives.codingscheme.colorsystem.get", "获取编码方案色系")]
        public CloudDataEntity GetCodingSchemeColorSystem()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DACodingScheme dao = new DACodingScheme();
                // The whole parameter set self.Params is handed to the DAO, which picks its own
                // filters.
                result.Data = JsonHelper.ModelToJson(dao.GetCodingSchemeColorSystem(db, self.Params));
            }
            return result;
        }
        #endregion

        #region  archives.codingscheme.color.get
        /// <summary>
        /// 色系
        /// </summary>
        [ApiAttr("archives.codingscheme.color.get", "获取编码方案色系关联的颜色")]
        public CloudDataEntity GetCodingSchemeColor()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                string id = self.Get("id").Value;
                // id is checked with the required flag and code 301 before the query, although the
                // DAO receives all of self.Params rather than id alone.
                self.CheckStringParams("单据编号", id, true, 301);
                DACodingScheme dao = new DACodingScheme();
                result.Data = JsonHelper.ModelToJson(dao.GetCodingSchemeColor(db, self.Params));
            }
            return result;
        }
        #endregion

        #region  archives.codingscheme.colorsystem.del
        /// <summary>
        /// 色系
        /// </summary>
        [ApiAttr("archives.codingscheme.colorsystem.del", "删除编码方案色系关联的颜色")]
        public CloudDataEntity DeleteCodingSchemeColorSystem()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                string id = self.Get("id").Value;
                // After the same id check, only id is passed on to the delete.
                self.CheckStringParams("单据编号", id, true, 301);
                DACodingScheme dao = new DACodingScheme();
                dao.DeleteCodingSchemeColorSystem(db, id);
            }
            return result;
        }
        #endregion

        #region  archives.codingscheme.color.del
        [ApiAttr("archives.codingscheme.color.del", "删除编码方案颜色")]
        public CloudDataEntity DeleteCodingSchemeColor()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                string id = self.Get("id").Value;
                // Uses the same required-id check as the color-system delete before removing the
                // color row.
                self.CheckStringParams("单据编号", id, true, 301);
                DACodingScheme dao = new DACodingScheme();
                dao.DeleteCodingSchemeColor(db, id);
            }
            return result;
        }
        #endregion

        #region archives.codingscheme.supplier.item.get
        [ApiAttr("archives.codingscheme.supplier.item.get", "检索供应商信息")]
        public CloudDataEntity GetPurchPlanSupplierInfo()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DACodingScheme dao = new DACodingScheme();
                // Like the color-system query, this passes self.Params unchanged, so the filters
                // are decided by the DAO.
                result.Data = JsonHelper.ModelToJson(dao.GetPurchPlanSupplierInfo(db, self.Params));
            }
            return result;
        }
        #endregion
    }
}
