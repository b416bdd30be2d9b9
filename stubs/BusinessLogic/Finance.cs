// Replaces Cloud.Public.BusinessLogic.finance and Cloud.Public.DataAccess.system: bill numbers and posting price bills.
using System;
using Cloud.Public;
using Cloud.Public.BusinessLogic.finance;
using Cloud.Public.Entity;

namespace Cloud.Public.BusinessLogic.finance
{
    /// <summary>Bill types, with the prefix of their numbers.</summary>
    public enum EnumFormType
    {
        款式零售价,
        款式售价
    }

    /// <summary>Posts price bills into the follow-price table s_followpricesty (d_type 0 retail, 1 sell).</summary>
    public class BLSellstyPricetj
    {
        private readonly CloudParamEntity p;

        public BLSellstyPricetj(CloudParamEntity p) { this.p = p; }

        /// <summary>Each depot and style of the retail price bill gets the bill's prices, from 1990 to 2099.</summary>
        public void AddRetailPricefixSty(DbFactory db, string code)
        {
            db.Execute(@"MERGE s_followpricesty AS aa
USING
(
	SELECT 0 AS d_type,a.depot_id,b.style_id,MAX(b.j_price) AS j_price,MAX(b.x_price) AS x_price,MAX(b.discount) AS discount,MAX(b.s_price) AS s_price,a.code
	FROM dbo.u_retailpricefollowdpt a,dbo.u_retailpricefollowsub b
	WHERE a.code=b.code AND a.code=@code
	GROUP BY a.depot_id,b.style_id,a.code
	) bb ON aa.d_type=bb.d_type AND aa.depot_id=bb.depot_id AND aa.style_id=bb.style_id
WHEN MATCHED THEN
UPDATE SET j_price=bb.j_price,x_price=bb.x_price,discount=bb.discount,s_price=bb.s_price,code=bb.code
WHEN NOT MATCHED THEN
INSERT (d_type,depot_id,style_id,begdate,enddate,j_price,x_price,discount,s_price,code,cr_date,cr_name)
VALUES(bb.d_type,bb.depot_id,bb.style_id,@begdate,@enddate,bb.j_price,bb.x_price,bb.discount,bb.s_price,bb.code,GETDATE(),@username);",
                new { code, begdate = new DateTime(1990, 1, 1), enddate = new DateTime(2099, 1, 1), username = p.UserName });
        }
    }
}

namespace Cloud.Public.DataAccess.system
{
    /// <summary>Bill numbers: prefix + user + date + a six-digit serial per prefix, user and day (s_billno).</summary>
    public class DASystemFormBill
    {
        public string GetID(DbFactory db, EnumFormType type, string userId, string billId)
        {
            string prefix = (type == EnumFormType.款式零售价 ? "RJ" : "FJ") + userId + "-" + DateTime.Today.ToString("yyyyMMdd");
            return prefix + "-" + Next(db, prefix).ToString("000000");
        }

        /// <summary>The next number of a bill table: user + date + serial, counted per table, user and day.</summary>
        public string GetCode(DbFactory db, string table, string userId)
        {
            string prefix = userId + "-" + DateTime.Today.ToString("yyyyMMdd");
            return prefix + "-" + Next(db, table + ":" + prefix).ToString("000000");
        }

        private static int Next(DbFactory db, string prefix)
        {
            db.Execute(@"update s_billno set num = num + 1 where prefix = cast(@prefix as varchar(100));
insert into s_billno (prefix, num) select cast(@prefix as varchar(100)), 1
where not exists (select 1 from s_billno where prefix = cast(@prefix as varchar(100)));", new { prefix });
            return db.QueryItem("select num from s_billno where prefix = @prefix", new { prefix }).GetInt32("num");
        }
    }
}
