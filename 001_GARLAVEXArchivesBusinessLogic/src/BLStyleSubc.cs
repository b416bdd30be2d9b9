/*
 * Manages the colors of a style: adding a color to a style, deleting one, toggling its state,
 * listing style and system colors, and splitting colors with price setup. Add writes a row only
 * when da.CheckData returns true. Del refuses when checkColor reports that the color is in use.
 * SaveColor is the one multi-step write: inside a single transaction it generates ids for the
 * retail and sell price bills, saves the color split, and then optionally adds retail and sell
 * fixed prices before committing.
 */
using Cloud.Public;
using Cloud.Public.BusinessLogic.finance;
using Cloud.Public.DataAccess.system;
using Cloud.Public.Entity;
using GARLAVEX.Archives.DataAccess;
using System;
using System.Data;

namespace GARLAVEX.Archives.BusinessLogic
{
    /// <summary>
    /// 款式颜色档案业务处理
    /// </summary>
    [ApiAttr("款式颜色档案业务处理")]
    public class BLStyleSubc : BaseBusiness
    {
        /// <summary>
        /// 增加款式颜色
        /// </summary>
        [ApiAttr("archives.stylesubc.item.add", "增加款式颜色")]
        public void Add()
        {
            using (var db = self.GetDbBase())
            {
                DAStyleSubc da = new DAStyleSubc();
                string style_id = self.Get("style_id").Value;
                string color_id = self.Get("color_id").Value;
                self.CheckStringParams("id", style_id, true, 301);
                self.CheckStringParams("颜色", color_id, true, 301);
                // When CheckData returns false the method returns without writing and without
                // raising an error.
                if (da.CheckData(db, style_id, color_id))
                {
                    // The new row gets a fresh NewId and the current user name, and cr_date and
                    // update_date both take GetDate.
                    var data = new { Id = self.NewId, style_id = style_id, color_id = color_id, cr_name = self.UserName, cr_date = self.GetDate, update_date = self.GetDate };

                    da.Add(db, data);
                }
            }
        }

        /// <summary>
        /// 删除款式颜色
        /// </summary>
        [ApiAttr("archives.stylesubc.item.del", "删除款式颜色")]
        public void Del()
        {
            string id = self.Get("id").Value;
            self.CheckStringParams("颜色编号", id, true, 301);
            using (var db = self.GetDbBase())
            {
                DAStyleSubc da = new DAStyleSubc();
                //检索是否有数据存在
                if (da.checkColor(db, id))
                {
                    // The delete is refused with a ResultException when checkColor returns true;
                    // delColor runs only otherwise.
                    throw new ResultException("款式颜色已应用，不允许此操作！");
                }
                da.delColor(db, id);
            }
        }

        [ApiAttr("archives.stylesubc.list.get", "查询款式颜色")]
        public CloudDataEntity Query()
        {
            CloudDataEntity cde = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                DAStyleSubc da = new DAStyleSubc();
                cde.Data = JsonHelper.ModelToJson<DataTable>(da.Query(db, self.Params));
            }
            return cde;
        }

        [ApiAttr("archives.stylesubc.states.edit", "编辑款式颜色状态")]
        public void EditStates()
        {
            string id = self.Get("id").Value;
            self.CheckStringParams("颜色", id, true, 301);
            using (var db = self.GetDbBase())
            {
                DAStyleSubc da = new DAStyleSubc();
                int states = self.Get("states").ToInt32();
                if (states == (int)EnumStates.启用)
                {
                    da.checkStyleStates(db, new { style_id = self.Get("style_id").Value, color_id = self.Get("color_id").Value, size_id = "", is_style = 2 });
                }
                // editColor takes the values to set first and the key object second, and
                // update_date is refreshed on every state change.
                da.editColor(db, new { States = states, update_date = self.GetDate }, new { Id = id });
            }
        }

        [ApiAttr("archives.sysstylesubc.list.get", "查询款式颜色")]
        public CloudDataEntity QuerySysColor()
        {
            CloudDataEntity cde = new CloudDataEntity();
            using (var db = self.GetDbBase())
            {
                DAStyleSubc da = new DAStyleSubc();
                cde.Data = JsonHelper.ModelToJson<DataTable>(da.QuerySysColor(db, self.Params));
            }
            return cde;
        }

        /// <summary>
        /// 查询拆色的数据
        /// </summary>
        [ApiAttr("archives.stylesubc.breakcolor.get", "查询拆色的数据")]
        public CloudDataEntity QueryColor()
        {
            CloudDataEntity cde = new CloudDataEntity();
            // The split parameters come from the request body as a DbObject, with x_price read as
            // a decimal.
            DbObject o = self.GetDbObject;
            using (var db = self.GetDbBase())
            {
                DAStyleSubc da = new DAStyleSubc();
                cde.Data = JsonHelper.ModelToJson<DbArray>(da.QueryColor(db, o.GetString("style_id"), o.GetString("subc_id"), o.GetString("colorid"), o.GetDecimal("x_price")));
            }
            return cde;
        }

        /// <summary>
        /// 保存拆色的数据
        /// </summary>
        [ApiAttr("archives.stylesubc.breakcolor.save", "保存拆色的数据")]
        public CloudDataEntity SaveColor()
        {
            CloudDataEntity cde = new CloudDataEntity();
            DASystemFormBill dasm = new DASystemFormBill();
            DbObject o = self.GetDbObject;
            using (var db = self.GetDbBase())
            {
                DAStyleSubc da = new DAStyleSubc();
                // Every write from here until db.Commit runs in one transaction, and if any step
                // throws, Commit is never reached.
                db.BeginTransaction();
                //零售价主键
                string retailId = self.NewId;
                //售价主键
                string sellId = self.NewId;
                //是否设置零售价
                string addRetail = o.GetString("addRetail");
                //是否设置售价
                string addSell = o.GetString("addSell");
                // retailId and sellId are generated first so that the same ids reach SaveColor,
                // dasm.GetID for the 款式零售价 and 款式售价 form numbers, and later AddRetailPricefixSty
                // and addSellPricefixSty.
                da.SaveColor(db,
                 addRetail
                 , addSell
                 , o.GetString("style_id")
                 , o.GetString("subc_id")
                 , o.GetString("colorid")
                 , o.GetDecimal("x_price")
                 , self.UserId
                 , self.UserName
                 , self.Merchant_Id
                 , retailId
                 , sellId
                 , dasm.GetID(db, EnumFormType.款式零售价, self.UserId, retailId)
                 , dasm.GetID(db, EnumFormType.款式售价, self.UserId, sellId)
                 );
                //零售价
                BLSellstyPricetj blspt = new BLSellstyPricetj(self.Params);
                // Only the exact string "1" in addRetail or addSell turns that price step on; any
                // other value skips it.
                if (addRetail.Equals("1"))
                {
                    // BLSellstyPricetj is built from the same Params and receives the same db on
                    // which the transaction was begun.
                    blspt.AddRetailPricefixSty(db, retailId);
                }
                //售价
                if (addSell.Equals("1"))
                {
                    da.addSellPricefixSty(db, sellId, self.UserName);
                }
                db.Commit();
                // Success is set only after Commit has returned.
                cde.Success = true;
            }
            return cde;
        }
    }
}
