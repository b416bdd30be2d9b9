/*
 * Assigns each clothing record that has no code yet a numeric code made of the P1001010 prefix, a
 * four-digit serial and a check digit, and saves them in one transaction. Serials continue from
 * the largest stored value returned by DAClothingGB.getmax and may not exceed the P1001012 limit.
 * Del deletes nothing: it finds stored codes that would clash with numbering from a requested
 * serial and reports them. Edit writes the current largest serial into the parameter JSON under
 * P1001011, and Query and Querygb return stored rows and that JSON.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using GARLAVEX.Archives.DataAccess;
using System.Linq;

using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.DataAccess;
using Cloud.Public.Entity;

using Cloud.Params.BusinessLogic;
using Cloud.DataService.BusinessLogic;


namespace GARLAVEX.Archives.BusinessLogic {
	[ApiAttr("档案管理-设置新旧条码转换对照关系")]//档案管理-设置新旧条码转换对照关系
	public class BLClothingGB : BaseBusiness {
		/// <summary>
		/// 新旧条码
		/// </summary>
		[ApiAttr("archives.clothingth.item.add", "添加sku")]//添加sku
		public CloudDataEntity Add()
        {
			CloudDataEntity g = new CloudDataEntity();
			
            using (DbBase db = this.self.GetDbBase())
            {
				DAClothingGB da = new DAClothingGB();
                DbObject p = self.GetDbObject;
				int qym = SystemParamsHelper.GetParams().GetInt32("P1001010");
                int mqzd = p.GetInt32("mqzd");
				int max = SystemParamsHelper.GetParams().GetInt32("P1001012");//系统参数配置最大转换序号
                // Numbering starts from the stored maximum, not from the client's mqzd; when the
                // two differ Add still goes on and only sets Tag to 1 with a notice.
                int thmax = da.getmax(db, this.self.Params, qym).GetInt32("th_code");
                if (mqzd!= thmax) { g.Tag = 1; g.MessageInfo = "该序号:" + mqzd + "已经生成旧货号，按已有生成的最大序号:" + thmax + "顺延生成"; }

				DbArray arr = da.getList(db, this.self.Params);
				int t = 0;
				db.BeginTransaction();
				foreach (DbObject i in arr)
				{
					// Only rows with a clothing record and no code get one; rows that already have
					// a code do not use up a serial.
					if (i.GetString("clothing_id") != null && i.GetString("th_code")== null) 
                    {
                        //判断条码是否有没生成的国标
                        string maxqy = "";
						// The pre-increment gives the first new code thmax + 1, the second thmax +
						// 2, and so on.
						int n = thmax + ++t;
                        // Passing the limit returns at once with Success false, and this return
                        // skips Commit.
                        if (n > max) { g.Success = false; g.MessageInfo = "当前最大序号超出支持最大序号！"; return g; }
						maxqy = n.ToString().PadLeft(4, '0');
						string qi = CreatBit(qym, maxqy);
						// Example: prefix 123 and thmax 41 give serial 42, padded to "0042", and
						// check digit 6, so the code is "12300426".
						string thid = qym.ToString() + maxqy + qi;

						var tuple = new { new_id=self.NewId, clothing_id = i.GetString("clothing_id"), th_code=thid, editor= self.UserName, edit_time = self.GetDate };
                        da.Add(db, tuple);

					}
                }
				db.Commit();
            }

			return g;
		}

		/// <summary>
		/// 新旧条码
		/// </summary>
		[ApiAttr("archives.clothingth.item.del", "删除sku")]
		public CloudDataEntity Del()
		{
			CloudDataEntity g = new CloudDataEntity();
			using (DbBase db = this.self.GetDbBase())
			{
				DAClothingGB da = new DAClothingGB();
                DbObject p = self.GetDbObject;
                int qym = SystemParamsHelper.GetParams().GetInt32("P1001010");
                int mqzd = p.GetInt32("mqzd");
                int max = Cloud.Public.Entity.SystemParamsHelper.GetParams().GetInt32("P1001012");
                DbArray arr = da.getthList(db, this.self.Params);

				int t = 0;
                string deleteth = "";
                foreach (DbObject i in arr)
				{
					if (i.GetString("clothing_id") != null && i.GetString("th_code") == null)
					{
						//判断条码是否有没生成的国标
						string maxqy = "";
						//判断按序号删除的话 会删除多少已经生成的旧码
						t++;
						// Unlike Add, Del counts from the client's mqzd: with mqzd 10 the uncoded
						// rows map to serials 11, 12 and so on, each joined to the prefix with no
						// check digit.
						int n = mqzd + t;
						if (n > max) { g.Success = false; g.MessageInfo = "当前最大序号超出支持最大序号！"; return g; }
						maxqy = n.ToString().PadLeft(4, '0');
						string thcode = qym.ToString() + maxqy;
						//判断当前将要删除的国标是否有已经生成旧码在内
						arr.ForEach(m =>
						{
							if(m.GetString("th_code")!=null)
							{
								// Dropping the last character removes the check digit, so a stored
								// code matches when it was issued for this prefix and serial; each
								// match is added in quotes with a trailing comma.
								if (m.GetString("th_code").Substring(0, m.GetString("th_code").Length - 1) == thcode)
								{
									deleteth = deleteth + "'" + m.GetString("th_code") + "',";
								}
							}
						});
					}
				}
				if (deleteth != "") deleteth = deleteth.Remove(deleteth.Length - 1, 1);
				if (deleteth != "")
				{
					// The clashing codes are only returned in Data as a prompt.
					g.Data = "当前国标是否清除：" + deleteth + "重新生成。";
					return g;
				}
			}

			return g;
		}

		[ApiAttr("archives.clothingth.list.get", "查询新旧条码")]
		public CloudDataEntity Query() 
        {
			CloudDataEntity g = new CloudDataEntity();
			using (DbBase db = this.self.GetDbBase())
			{
				DAClothingGB da = new DAClothingGB();
				g.Data = da.getList(db, this.self.Params).ModelToJson();
			}
			return g;
		}

		[ApiAttr("archives.enterprisegb.list.get", "查询企业码参数")]
		public CloudDataEntity Querygb()
		{
			CloudDataEntity g = new CloudDataEntity();
			using (DbBase db = this.self.GetDbBase())
			{
				DAClothingGB da = new DAClothingGB();
				g.Data = da.getgb(db, this.self.Params).GetString("params_value");
			}
			return g;
		}

		[ApiAttr("archives.sysparams.list.edit", "修改最大序号")]
		public CloudDataEntity Edit()
		{
			CloudDataEntity g = new CloudDataEntity();
			using (DbBase db = this.self.GetDbBase())
			{
				DAClothingGB da = new DAClothingGB();
				DbObject p = self.GetDbObject;
                int MQIDMax = p.GetInt32("mqzd");
                int qym = Cloud.Public.Entity.SystemParamsHelper.GetParams().GetInt32("P1001010");

				string json = da.getgb(db, this.self.Params).GetString("params_value");
				DbObject q = json.JsonToDbObject();
				int max = da.getmax(db, this.self.Params,qym).GetInt32("th_code");

				// The largest stored serial, not the client's mqzd, goes into the JSON, and the
				// whole JSON is saved back through updatemax.
				q.Set("P1001011", max);
				
				da.updatemax(db, this.self.Params, q.ModelToJson());
				g.Data = max.ModelToJson();
			}
			return g;
		}

		/// <summary>
		/// Digits are weighted by position from the left: even positions count once and odd
		/// positions three times, and the returned digit brings the weighted sum up to a multiple
		/// of 10. For 1230042 this gives 1+3+0+2=6 plus 3×(2+0+4)=18, and 24 mod 10 is 4, so it
		/// returns 6.
		/// </summary>
		private string CreatBit(int qym, string max)
		{
			string th_code = qym.ToString() + max;
			int qsum = 0;
			int hsum = 0;
			char[] c = th_code.ToCharArray();
			for (int i = 0; i < c.Count(); i++)
			{
				if (i % 2 == 0) { qsum += int.Parse(c[i].ToString()); }
				else { hsum += int.Parse(c[i].ToString());
				}
				
			}
			int z = (qsum + hsum*3)%10;
			// The outer mod 10 turns a remainder of 0 into digit 0 instead of 10.
			int q = (10-z)%10;

			return q.ToString();
		}

	}
}
