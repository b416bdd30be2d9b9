/*
 * Serves the label detail screens: paged listing through temp tables, edits of one field for one
 * or many clothing records, colour and size lookups for a style, and building a label table for
 * each user from quantities entered per colour and size. Each method opens its own DbBase and
 * hands request values to DALabelDetailFiles. The listing returns the temp table name in
 * MessageInfo, so the client can send it back as temptable and later pages skip rebuilding it.
 * AddData fills tm_label_ plus the user id in one transaction and returns that name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.DataAccess;
using Cloud.Public.Entity;


using Cloud.Params.BusinessLogic;
using Cloud.DataService.BusinessLogic;


using GARLAVEX.Archives.DataAccess;

namespace GARLAVEX.Archives.BusinessLogic
{
	[ApiAttr("档案管理-条码明细档案")]
	public class BLLabelDetailFiles : BaseBusiness
	{
		[ApiAttr("business.labeldetail.files.get", "获取条码明细列表")]
		public CloudDataEntity GetLabelDetail()
		{
			var data = new CloudDataEntity();//接口数据实体

			using (DbBase db = this.self.GetDbBase())
			{
				var dao = new DALabelDetailFiles();
				var paramsjson = this.self.Params;//参数
				var searchtext = this.self.Get("filter_search_text").Value;//搜索
				var temptable = this.self.Get("temptable").Value; //中间表名
				// Convert.ToBoolean gives false for null and throws for text other than true or
				// false; the flag is used only by CreateTempDownloadTB.
				var sizeid = Convert.ToBoolean(this.self.Get("sizeid").Value); //尺码方向
				DbPageTable pageTable = new DbPageTable { PageIndex = this.self.Get("pageindex").ToInt32(), PageSize = 100 };//分页
				// A tablename switches to CreateTempDownloadTB1 and pageQuery1 and skips addLabel;
				// without one, addLabel runs on every call, later pages included.
				if(!String.IsNullOrEmpty(this.self.Get("tablename").Value))
				{
					string tempname = this.self.Get("tablename").Value;
					if (String.IsNullOrEmpty(temptable))
					{
						temptable = dao.CreateTempDownloadTB1(db, paramsjson, tempname);
					}
					pageTable = dao.pageQuery1(db, pageTable, paramsjson, searchtext, tempname, temptable);
				}
				else
				{ 
					dao.addLabel(db, paramsjson, this.self.UserName, this.self.GetDate);
					if (String.IsNullOrEmpty(temptable))
					{
						temptable = dao.CreateTempDownloadTB(db, paramsjson, sizeid);
					}
					pageTable = dao.pageQuery(db, pageTable, paramsjson, searchtext, temptable);//调用分页查询方法
				}


				data.Data = pageTable.ToJson();
				// The temp table name, whether new or reused, is returned here for the next page
				// request.
				data.MessageInfo = temptable;
				data.RecordCount = pageTable.RecordCount;//把获取的查询后的数据进行返回

			}
			return data;
        }

        [ApiAttr("business.labeldetail.files.add", "条码明细保存")]
		public CloudDataEntity LabelDetailAdd()
		{
			var data = new CloudDataEntity();//接口数据实体

			using (DbBase db = this.self.GetDbBase())
			{
				string temptable = this.self.Get("id").Value; //中间表名
				DbArray arr = new DbArray();
				var dao = new DALabelDetailFiles();
				db.BeginTransaction();//开启事物

				foreach (DbObject arr1 in arr)
				{
					string uuid = this.self.NewId;
					var tuple = new { uuid_id = uuid, checkflag = 0, checkstr = "" };
				}
				db.Commit();//提交
				data.Data = "生成条码明细档案";
			};
			return data;
		}

		[ApiAttr("business.labeldetail.files.edit", "条码明细修改")]
		public void editLabel()
		{
			using (DbBase db = this.self.GetDbBase())
			{
				var dao = new DALabelDetailFiles();
				DbObject q = self.GetDbObject;
				string zd = q.GetString("zd");
				string zdvalue = q.GetString("zdvalue");
				dao.editLabel(db, zd, zdvalue, q.GetString("clothing_id"));

			}
		}

		[ApiAttr("business.labeldetail.files.batch.edit", "条码明细替换批量修改")]
		public void editbatchLabel()
		{ 
			using (DbBase db = this.self.GetDbBase())
			{
				var dao = new DALabelDetailFiles();
				DbObject q = self.GetDbObject;
				string idarr = q.GetString("clothing_id");
				string zd = q.GetString("zd");
				string zdvalue = q.GetString("zdvalue");
				// The id list arrives with one trailing character, which is dropped: "a,b,"
				// becomes "a,b". A null or empty list is passed on unchanged.
				var ids = String.IsNullOrEmpty(idarr) ? idarr : idarr.Remove(idarr.Length - 1, 1);
				dao.editbatchLabel(db, ids, zd, zdvalue);
			}
		}

		[ApiAttr("public.labeldetail.stylesub.get", "获取款式颜色和尺码")]
		public CloudDataEntity GetStyleSub()
		{
			var data = new CloudDataEntity();//接口数据实体

			using (DbBase db = this.self.GetDbBase())
			{
				var dao = new DALabelDetailFiles();
				var stylesubjson = new DbObject(); //全部数据信息
				string styleid = this.self.Get("id").Value;
				// Colours and sizes are serialized separately, so Data is JSON whose two members
				// are JSON strings themselves.
				stylesubjson.Add("color", dao.GetColor(db, styleid).ModelToJson());
				stylesubjson.Add("size", dao.GetSize(db, styleid).ModelToJson());
				data.Data = stylesubjson.ModelToJson();

			}

			return data;
		}

		[ApiAttr("business.labeldetail.prnstylelabsub.add", "按条码明细档案生成条码信息")]
		public CloudDataEntity AddData()
		{
			var data = new CloudDataEntity();

			using (DbBase db = this.self.GetDbBase())
			{
				// There is one table per user id, so after the clear below a user's next run
				// replaces the last one.
				string tempName = "tm_label_" + this.self.UserId;//生成中间表名字
				data.Data = tempName;
				var dao = new DALabelDetailFiles();

				DataTable dtPage = Cloud.Public.Entity.sfDataTableHelper.CreateTypeKeylistTable();

				DbObject json = self.GetDbObject;
				string styleid = json.GetString("styleid").ToString();
				DbArray dbarr = json.GetString("dt").JsonToDbArray();
				// Rows with three or fewer keys hold only the colour fields and no size quantity,
				// so they are dropped.
				var datalist = dbarr.Where(a => a.Count > 3).ToList();
				db.BeginTransaction();
				datalist.ForEach(s => {
					DbObject obj = new DbObject();
					// Each key other than the three colour keys is taken as a size id, and its
					// value is the quantity. color_id must come before the size keys, because the
					// lookup reads it from obj as each size key is reached.
					foreach (KeyValuePair<string, object> kvp in s)
					{
						if (kvp.Key == "color_id")
						{
							obj.Set("color_id", kvp.Value);
						}
						else if (kvp.Key == "colorid")
						{
							obj.Set("colorid", kvp.Value);
						}
						else if (kvp.Key == "colorname")
						{
							obj.Set("colorname", kvp.Value);
						}
						else if (kvp.Key != "")
						{
							obj.Set("sizeid", kvp.Key);
							obj.Set("nums", kvp.Value);
							DbObject q = dao.queryPrnstylelabSub(db, styleid, obj.GetString("color_id"), obj.GetString("sizeid"));
								int val = obj.GetInt32("nums");
							// A zero quantity or a missing clothing record adds nothing. Otherwise
							// one row is added per unit, so quantity 3 for size S adds that
							// clothing_id three times.
							if (val > 0 && !string.IsNullOrEmpty(q?.GetString("clothing_id")))
							{
								//判断为0不作处理
								for (int i = 1; i <= val; i++)
								{
									Cloud.Public.Entity.sfDataTableHelper.AddTypeKeylistRow(dtPage, q.GetString("clothing_id"));
								}
							}
						}
					}
				});

				// The user's label table holds this run's labels only.
				dao.clearUserTable(db, tempName);
				if (dtPage.Rows.Count > 0)
				{
					dao.addBatchTable(db, tempName, dtPage);
				}

				string wherestr = "dbo.b_clothing_tmlabel b WHERE a.clothing_id = b.clothing_id;";
				dao.updateLabel(db, tempName, wherestr);
				
				// This runs even when no rows were collected; the clear, insert, update and this
				// call share one transaction.
				dao.addBatchTablerecords1(db, tempName, dtPage,this.self.UserName, this.self.GetDate);


				db.Commit();
			}

			return data;
		}

		[ApiAttr("business.labeldetail.label.get", "获取条码标签名称")]
		public CloudDataEntity GetcolorsizeList()
		{
			var data = new CloudDataEntity();
			using (DbBase db = this.self.GetDbBase())
			{
				var dao = new DALabelDetailFiles();
				var json = new DbObject(); //全部数据信息
				var th = "true";
				// th is the string "true" and becomes "false" when user parameter P100029 is set;
				// it is sent as a string, not as a boolean.
				if (this.self.UserParams.GetBoolean("P100029")) 
				{
					th = "false";
				}
				json.Add("label", dao.Getlabel(db).ModelToJson());
				json.Add("th", th);
				data.Data = json.ModelToJson();
			}
			return data;
		}

		[ApiAttr("business.labeldetail.userpower.get", "获取用户编辑权限")]
		public CloudDataEntity GetUserPower()
		{
			var data = new CloudDataEntity();
			using (DbBase db = this.self.GetDbBase())
			{
				var dao = new DALabelDetailFiles();
				data.Data = dao.GetUserPower(db, this.self.Params).ModelToJson();
			}
			return data;
		}

	}
}
