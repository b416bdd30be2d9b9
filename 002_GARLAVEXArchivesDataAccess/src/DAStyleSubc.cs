/*
 * Manages the colours attached to a style in b_stylesubc, plus the items in b_clothing and the
 * barcode rows in b_clothingsub that belong to them. Simple methods check, add, list, edit and
 * delete colour rows. checkColor and DelCloth let a caller see whether items exist for a colour
 * and remove them together with their barcodes. QueryColor previews and SaveColor performs the
 * colour split: for a colour code and price it builds one item per style size, with the item code
 * made by joining the style, colour and size codes, and can also write confirmed retail and sell
 * pricing bills. addSellPricefixSty copies a sell bill into s_followpricesty.
 */
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using System.Data;

namespace GARLAVEX.Archives.DataAccess
{
    /// <summary>
    /// 款号颜色
    /// </summary>
    public class DAStyleSubc
    {
        /// <summary>
        /// 检查的款号是否已有该颜色
        /// </summary>
        /// <param name="db"></param>
        /// <param name="style_id"></param>
        /// <param name="color_id"></param>
        /// <returns></returns>
        public bool CheckData(DbBase db, string style_id, string color_id)
        { 
            //检查
            string strSql = "select 1 from b_stylesubc where style_id=@style_id and color_id=@color_id";
            // Returns true when the style does not yet carry the colour, meaning adding it is
            // allowed, and false when the pair already exists.
            if (db.ExistsSql(strSql, new { style_id = style_id, color_id = color_id }))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 增加一个颜色
        /// </summary>
        /// <param name="db"></param>
        /// <param name="data"></param>
        public void Add(DbBase db, object data)
        {
            db.Insert("b_stylesubc", data);
        }

        /// <summary>
        /// 删除颜色
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        public void Del(DbBase db, object where)
        {
            // where is handed to Delete as the match for b_stylesubc rows; items and barcodes of
            // the colour are not touched here.
            db.Delete("b_stylesubc", where);
        }

        /// <summary>
        /// 查询色
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DataTable Query(DbBase db, CloudParamEntity p)
        {
            StringBuilder strSql = new StringBuilder();

            strSql.AppendLine(@"SELECT a.id,a.states,b.colorid,b.colorname,a.color_id
FROM b_stylesubc a,b_color b
WHERE a.color_id=b.id  AND a.style_id=@style_id
ORDER BY b.colorid;	");

            // style_id comes from the request parameters, and rows are ordered by colour code.
            return db.QueryTable(strSql.ToString(), new { style_id = p.Get("style_id").Value });
        }
        /// <summary>
        /// 查询系统色
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DataTable QuerySysColor(DbBase db, CloudParamEntity p)
        {
            StringBuilder strSql = new StringBuilder();

            // Unlike Query, rows with dj_states set are left out, which excludes the colour rows
            // that SaveColor writes with dj_states 1.
            strSql.AppendLine(@"SELECT a.id,a.states,b.colorid,b.colorname
FROM b_stylesubc a,b_color b
WHERE a.color_id=b.id  AND a.style_id=@style_id and a.dj_states is null
ORDER BY b.colorid;	");

            return db.QueryTable(strSql.ToString(), new { style_id = p.Get("style_id").Value });
        }
        /// <summary>
        /// Returns one row per size of the style for the b_color rows with this colour code and
        /// price. clothingid joins the codes as strings: style A100, colour 12 and size M give
        /// A10012M. status is 新增 when no b_clothing row has that code and 已生成 when one does. When
        /// the style has no sizes, the size columns and clothingid come back null. The b_stylesubc
        /// join adds no columns to the result.
        /// </summary>
        public DbArray QueryColor(DbBase db, string style_id, string subc_id, string colorid, decimal x_price)
        {
            string strSql = @"
--  DECLARE @style_id VARCHAR(50)='4670690972767046475'
--  DECLARE @subc_id VARCHAR(50)=''
--  DECLARE @colorid VARCHAR(50)='3696'
--  DECLARE @x_price DECIMAL=3696
  
  SELECT 
 CASE WHEN f.clothingid IS NULL THEN '新增'
 ELSE '已生成' END AS 'status',
 CAST(a.x_price AS INT) AS price,
  a.colorid,
  a.colorname,
  d.sizeid,
  d.sizename,
  e.styleid,
  (e.styleid+a.colorid+d.sizeid) AS clothingid
  FROM b_color a LEFT JOIN dbo.b_stylesubc b ON (b.id=@subc_id and b.cz_color_id=a.id)
  LEFT JOIN dbo.b_stylesubs c ON(c.style_id=@style_id)
  LEFT JOIN b_size d ON c.size_id=d.id
  LEFT JOIN b_style e ON e.id=@style_id
  LEFT join b_clothing f ON (e.styleid+a.colorid+d.sizeid=f.clothingid)
  WHERE a.colorid=@colorid AND a.x_price=@x_price
  ORDER BY d.showorder asc
";
            // x_price is compared with b_color.x_price as a decimal, so only colour rows carrying
            // exactly this price are returned.
            return db.Query(strSql, new {style_id=style_id,subc_id=subc_id,colorid=colorid,x_price=x_price});
        }

        public int SaveColor(DbBase db,  string addRetail, string addSell, string style_id, string subc_id, string colorid, decimal x_price, string userid, string username, string merchant_id,string id1,string id2,string code1,string code2)
        {
            // Everything below runs as one batch. #sub holds only sizes whose item code is not in
            // b_clothing yet, so a rerun creates no items twice, and no colour or bill lines when #sub is empty.
            string strSql = @"
  --DECLARE @style_id VARCHAR(50)='4670690972767046475'
  --DECLARE @subc_id VARCHAR(50)='4783308679584667196'
  --DECLARE @colorid VARCHAR(50)='3696'
  --DECLARE @x_price DECIMAL=3696;
  --DECLARE @userid VARCHAR(50)='1015';
  --DECLARE @username VARCHAR(50)='王五';
  --DECLARE @merchant_id VARCHAR(50)='5389880023565354445';
  --DECLARE @id1 VARCHAR(50)='456787654575435'
  --DECLARE @id2 VARCHAR(50)='234567654387565'
  --DECLARE @code1 VARCHAR(50)='RJ1015-20180901-000003'
  --DECLARE @code2 VARCHAR(50)='FJ1015-20180901-000002'
 
 IF OBJECT_ID(N'tempdb.dbo.#sub') IS NOT NULL DROP TABLE #sub;
 CREATE TABLE #sub
 ([status] VARCHAR(50),
 [price] VARCHAR(50),
 [colorid] VARCHAR(50),
 [colorname] VARCHAR(50),
 size_id VARCHAR(50),
 sizeid VARCHAR(50),
 sizename VARCHAR(50),
 styleid VARCHAR(50),clothingid VARCHAR(50),color_id VARCHAR(50),subc_id VARCHAR(50));
 INSERT INTO #sub (
  [status],
  price,
  colorid,
  colorname,
  size_id,
  sizeid,
  sizename,
  styleid,
  clothingid,
  color_id,
  subc_id)
 SELECT 
 CASE WHEN f.clothingid IS NULL THEN '新增'
 ELSE '已生成' END AS 'status',
 CAST(a.x_price AS INT) AS price,
  a.colorid,
  a.colorname,
  d.id,
  d.sizeid,
  d.sizename,
  e.styleid,
  (e.styleid+a.colorid+d.sizeid) AS clothingid,
  a.id AS color_id,
  b.id AS subc_id
  FROM b_color a LEFT JOIN dbo.b_stylesubc b ON (b.id=@subc_id)
  LEFT JOIN dbo.b_stylesubs c ON(c.style_id=@style_id)
  LEFT JOIN b_size d ON c.size_id=d.id
  LEFT JOIN b_style e ON e.id=@style_id
  LEFT join b_clothing f ON (e.styleid+a.colorid+d.sizeid=f.clothingid)
  WHERE a.colorid=@colorid AND a.x_price=@x_price AND f.clothingid IS NULL 
  
  --SELECT * FROM #sub

  --插入b_stylesubc表数据
  INSERT INTO b_stylesubc([id]
      ,[states]
      ,[style_id]
      ,[color_id]
      ,[stylecolor]
      ,[image_url]
      ,[cr_name]
      ,[cr_date]
      ,[update_date]
      ,[update_name]
      ,[comment]
      ,[dj_states]
      ,[cz_color_id])
  SELECT dbo.func_newid(),1,@style_id,MAX(S.color_id),MAX(s.styleid+s.colorid),NULL,@username,GETDATE(),GETDATE(),@username,'拆色',1,MAX(S.subc_id) FROM #sub S HAVING COUNT(1) > 0;
  
  --插入b_clothing表数据
  MERGE INTO dbo.b_clothing AS t
  USING (SELECT t1.*,t2.j_price,t2.x_price,t2.pj_price,t2.px_price,t2.j_cost,t2.h_cost FROM #sub t1 LEFT JOIN b_style t2 ON t1.styleid=t2.styleid) AS s
  ON t.clothingid=s.clothingid
  WHEN NOT MATCHED THEN
  INSERT([id]
      ,[style_id]
      ,[color_id]
      ,[size_id]
      ,[j_cost]
      ,[j_price]
      ,[x_price]
      ,[pj_price]
      ,[px_price]
      ,[cr_name]
      ,[cr_date]
      ,[update_name]
      ,[update_date]
      ,[clothingid]
      ,[oldclothing]
      ,[oldclothing_id]
      ,[styleid]
      ,[colorid]
      ,[sizeid]
      ,[rptsize_id])
  VALUES(dbo.func_newid(),@style_id,s.color_id,s.size_id,s.j_cost,s.j_price,s.x_price,s.pj_price,s.px_price,@username,GETDATE(),@username,GETDATE(),s.clothingid,NULL,NULL,s.styleid,s.colorid,s.sizeid,null);
  
   --插入b_clothingsub表数据
  MERGE INTO dbo.b_clothingsub AS t
  USING (SELECT t1.*,t2.id FROM #sub t1 LEFT JOIN dbo.b_clothing t2 ON t1.clothingid=t2.clothingid) AS s
  ON (t.tmid=s.clothingid and t.clothingid=s.clothingid)
  WHEN NOT MATCHED THEN
  INSERT([id]
      ,[tmid]
      ,[states]
      ,[code]
      ,[clothingid]
      ,[styleid]
      ,[colorid]
      ,[sizeid]
      ,[update_date]) 
  VALUES(dbo.func_newid(),s.clothingid,0,s.id,s.clothingid,s.styleid,s.colorid,s.sizeid,GETDATE());
  
  IF @addRetail='1'
  BEGIN
  --插入零售定价数据-业务表(u_retailpricefollow,u_retailpricefollowdpt,u_retailpricefollowsub)
  INSERT INTO dbo.u_retailpricefollow
          ( id ,
            code ,
            bill ,
            states ,
            d_type ,
            selltype ,
            set_date ,
            set_text ,
            cr_name ,
            cr_date ,
            chk_sure ,
            chk_user ,
            chk_name ,
            chk_date ,
            chk_comment ,
            sure ,
            sure_user ,
            sure_name ,
            sure_date ,
            sure_comment ,
            comment ,
            update_name ,
            update_date
          )
  VALUES  ( @id1 , -- id - bigint
            @code1 , -- code - varchar(100)
            null , -- bill - varchar(100)
            2 , -- states - int
            0 , -- d_type - int
            null , -- selltype - varchar(100)
            GETDATE() , -- set_date - datetime
            '拆色定价自动生成' , -- set_text - varchar(300)
            @username , -- cr_name - varchar(100)
            GETDATE() , -- cr_date - datetime
            1 , -- chk_sure - int
            @userid , -- chk_user - varchar(100)
            @username , -- chk_name - varchar(100)
            GETDATE() , -- chk_date - datetime
            '' , -- chk_comment - varchar(300)
            1 , -- sure - int
            @userid , -- sure_user - varchar(100)
            @username , -- sure_name - varchar(100)
            GETDATE() , -- sure_date - datetime
            '' , -- sure_comment - varchar(300)
            '' , -- comment - varchar(300)
            @username , -- update_name - varchar(100)
            GETDATE()  -- update_date - datetime
          );
  INSERT INTO dbo.u_retailpricefollowdpt(id,code,depot_id)
  SELECT dbo.func_newid(),@id1,a.id FROM dbo.b_depot a WHERE a.merchant_id IN(SELECT m.id FROM dbo.b_merchant m WHERE m.parentid=@merchant_id)
  INSERT INTO dbo.u_retailpricefollowsub([id]
      ,[code]
      ,[style_id]
      ,[color_id]
      ,[j_price]
      ,[x_price]
      ,[discount]
      ,[s_price]
      ,[update_name]
      ,[update_date])
  SELECT dbo.func_newid(),@id1,@style_id,MAX(s.color_id),MAX(s.j_price),MAX(s.price),1,MAX(s.price),@username,GETDATE() FROM (SELECT t1.*,t2.j_price,t2.x_price,t2.pj_price,t2.px_price,t2.j_cost,t2.h_cost FROM #sub t1 LEFT JOIN b_style t2 ON t1.styleid=t2.styleid) s HAVING COUNT(1) > 0;
  END
  
  IF @addSell='1'
  BEGIN
  --插入发货定价数据-业务表(u_sellpricefollow,u_sellpricefollowdpt,u_sellpricefollowsub)
  INSERT INTO dbo.u_sellpricefollow
          ( id ,
            code ,
            bill ,
            states ,
            d_type ,
            selltype ,
            set_date ,
            set_text ,
            cr_name ,
            cr_date ,
            chk_sure ,
            chk_user ,
            chk_name ,
            chk_date ,
            chk_comment ,
            sure ,
            sure_user ,
            sure_name ,
            sure_date ,
            sure_comment ,
            comment ,
            update_name ,
            update_date
          )
  VALUES  ( @id2 , -- id - bigint
            @code2 , -- code - varchar(100)
            null , -- bill - varchar(100)
            2 , -- states - int
            0 , -- d_type - int
            null , -- selltype - varchar(100)
            GETDATE() , -- set_date - datetime
            '拆色定价自动生成' , -- set_text - varchar(300)
            @username , -- cr_name - varchar(100)
            GETDATE() , -- cr_date - datetime
            1 , -- chk_sure - int
            @userid , -- chk_user - varchar(100)
            @username , -- chk_name - varchar(100)
            GETDATE() , -- chk_date - datetime
            '' , -- chk_comment - varchar(300)
            1 , -- sure - int
            @userid , -- sure_user - varchar(100)
            @username , -- sure_name - varchar(100)
            GETDATE() , -- sure_date - datetime
            '' , -- sure_comment - varchar(300)
            '' , -- comment - varchar(300)
            @username , -- update_name - varchar(100)
            GETDATE()  -- update_date - datetime
          );
  INSERT INTO dbo.u_sellpricefollowdpt(id,code,depot_id)
  SELECT dbo.func_newid(),@id2,a.id FROM dbo.b_depot a WHERE a.merchant_id IN(SELECT m.id FROM dbo.b_merchant m WHERE m.parentid=@merchant_id)
  INSERT INTO dbo.u_sellpricefollowsub( [id]
      ,[code]
      ,[style_id]
      ,[j_price]
      ,[x_price]
      ,[discount]
      ,[s_price]
      ,[update_name]
      ,[update_date])
  SELECT dbo.func_newid(),@id2,@style_id,MAX(s.j_price),MAX(s.price),1,MAX(s.price),@username,GETDATE() FROM (SELECT t1.*,t2.j_price,t2.x_price,t2.pj_price,t2.px_price,t2.j_cost,t2.h_cost FROM #sub t1 LEFT JOIN b_style t2 ON t1.styleid=t2.styleid) s HAVING COUNT(1) > 0;
  END
";
            // addRetail and addSell are compared with the string '1'. When one is '1', its bill
            // header is written with states 2, checked and confirmed by the user. So is one depot
            // row per depot whose merchant has @merchant_id as parentid, even if #sub is empty.
            // Only the price line depends on #sub; it has discount 1 and s_price equal to the
            // price. The retail line carries the colour, the sell line only the style.
            return db.Execute(strSql, new {subc_id=subc_id,style_id=style_id,colorid=colorid,x_price=x_price,userid=userid,username=username,merchant_id=merchant_id,id1=id1,id2=id2,code1=code1,code2=code2,addRetail=addRetail,addSell=addSell});
        }

        public void addSellPricefixSty(DbBase db, string code, string username)
        {
            // Builds one row for each pair of a depot line and a price line on the sell bill with
            // this code, all with d_type 1; SaveColor writes this code as @id2. A row already
            // there for the same d_type, depot and style gets its prices and code replaced but
            // keeps its dates. New rows get the fixed begin and end dates from the query and
            // record @username.
            string strSql = @"MERGE s_followpricesty AS aa
USING
(
	SELECT 1 AS d_type,a.depot_id,b.style_id,b.j_price,b.x_price,b.discount,b.s_price,a.code,
		'1990-01-01' AS begdate,'2099-01-01' AS enddate 
	FROM dbo.u_sellpricefollowdpt a,dbo.u_sellpricefollowsub b
	WHERE a.code=b.code AND a.code=@code
	) bb ON aa.d_type=bb.d_type AND aa.depot_id=bb.depot_id AND aa.style_id=bb.style_id
WHEN MATCHED THEN 
UPDATE SET aa.j_price=bb.j_price,aa.x_price=bb.x_price,aa.discount=bb.discount,aa.s_price=bb.s_price,aa.code=bb.code
WHEN NOT MATCHED THEN
INSERT (d_type,depot_id,style_id,begdate,enddate,j_price,x_price,discount,s_price,code,cr_date,cr_name)
VALUES(bb.d_type,bb.depot_id,bb.style_id,bb.begdate,bb.enddate,bb.j_price,bb.x_price,bb.discount,bb.s_price,
		bb.code,GETDATE(),@username);";

            db.Execute(strSql, new { code = code, username = username});
        }

        /// <summary>
        /// del cor
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        public void delColor(DbBase db, string id)
        {
            // Deletes only the colour row by id. Items and barcodes of that colour are removed by
            // DelCloth, and checkColor tells whether any exist.
            db.Delete("b_stylesubc", new { id = id });
        }

        public bool checkColor(DbBase db, string id)
        {
            // True when at least one b_clothing item has the same style and colour as this
            // b_stylesubc row.
            string strSql = @"SELECT 1 FROM b_stylesubc a,dbo.b_clothing b
WHERE a.id=@id AND a.style_id=b.style_id AND a.color_id=b.color_id;";

            return db.ExistsSql(strSql, new { id = id });
        }
        //删除颜色对应尺码
        public void DelCloth(DbBase db, object p)
        {
            // p must carry style_id and color_id. Barcode rows go first because they are found
            // through the b_clothing ids in code; deleting the items first would leave the
            // subquery empty and the barcodes behind. The same p then serves as the where clause
            // for b_clothing.
            string strSql = @"DELETE FROM b_clothingsub
WHERE code IN(SELECT t1.id FROM dbo.b_clothing t1 WHERE t1.style_id=@style_id AND t1.color_id=@color_id);";

            db.Execute(strSql, p);
            db.Delete("b_clothing", p);
        }

        /// <summary>
        /// 修改状态
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        public void checkStyleStates(DbBase db, object where)
        {
            // where must supply all four parameters, style_id, color_id, size_id and is_style,
            // because the statement names each one.
            db.Execute("exec proc_check_stylestates @style_id,@color_id,@size_id,@is_style;", where);
        }

        public void editColor(DbBase db, object data, object where)
        {
            db.Update("b_stylesubc", data, where);
        }
    }
}
