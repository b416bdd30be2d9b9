/*
 * Sets target stock per depot and item, and reports it against actual stock. addDepot and addStyle
 * each write a result table under the name that sb.TableName returns. addDepot's table holds the
 * depots in #dpt; addStyle's holds the items of the styles in #sty, with m_nums taken from the
 * size's adv_nums. setStock takes those two table names, depot table first, and merges every
 * depot-item pair into stock_depot_data. getTypeStockPage sums targets and stock per depot and
 * style category.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace GARLAVEX.Archives.DataAccess
{
    public class DAStyleStockSet
    {
        /// <summary>
        /// 查询仓库权限临时表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string addDepot(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerDepot(p);
            // id is the depot id, the column setStock reads from its first table.
            sb.AppendLine(@"select a.id,a.depotid,a.s_name as depot_name,a.helpid into @@temptable from b_depot a,#dpt b
where a.id = b.id ");
            sb.Execute();
            return sb.TableName;
        }
        /// <summary>
        /// 查询款式权限临时表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string addStyle(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerStyle(p);

            // xuhao numbers the rows by style code, colour code, size order and size code. c.id is
            // the item id that setStock reads as clothing_id, and m_nums copies adv_nums with a
            // multiplier of 1.
            sb.AppendLine(@"select ROW_NUMBER()OVER(ORDER BY a.styleid,d.colorid,e.showorder,e.sizeid) AS xuhao,
	c.id,a.styleid,a.s_name as style_name,a.helpid,a.x_price,
	d.colorid,d.colorname AS color_name,e.sizeid,e.adv_nums,
	1 * e.adv_nums AS m_nums
INTO @@temptable 
FROM b_style a,dbo.b_clothing c,dbo.b_color d,dbo.b_size e
WHERE a.id = c.style_id AND c.color_id = d.id AND c.size_id = e.id
	AND EXISTS(SELECT 1 FROM #sty t1 WHERE t1.id = a.id);");

            sb.Execute();
            return sb.TableName;
        }
        /// <summary>
        /// 设置库存吊牌类型
        /// </summary>
        /// <param name="db"></param>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        public void setStock(DbFactory db, string value1, string value2)
        {
            // The join on 1=1 pairs every depot with every item; for example, 3 depots and 40
            // items give 120 rows. Pairs already in stock_depot_data get their m_nums overwritten,
            // and the rest are inserted. value1 and value2 are placed straight into the text as
            // table names, so they must name tables with the columns read here.
            string strSql = string.Format(@"MERGE INTO stock_depot_data AS aa
USING
(
	SELECT a.id AS depot_id,b.id AS clothing_id,b.m_nums
	FROM {0} a
	LEFT JOIN {1} b ON 1=1
) bb ON aa.depot_id = bb.depot_id AND aa.clothing_id = bb.clothing_id
WHEN NOT MATCHED THEN INSERT(depot_id,clothing_id,m_nums)VALUES(bb.depot_id,bb.clothing_id,bb.m_nums)
WHEN MATCHED THEN UPDATE SET aa.m_nums = bb.m_nums;", value1, value2);

            db.Execute(strSql, null);
        }
        /// <summary>
        /// 查询设置好的库存为分页
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <remarks>
        /// One row per depot of the user's selection (#dpt) and style category: the target stock
        /// (m_num, from the stock database's stock_depot_data), the stock (k_num, b_stock) and
        /// their difference (c_num).
        /// </remarks>
        public DbArray getTypeStockPage(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerDepot(p);
            // Each source row puts its figure in one column and 0 in the other, so the two sums
            // stay apart: a group with target 10 and stock 4 gives c_num 6. Only depots in #dpt
            // are kept.
            sb.AppendLine(@"SELECT a.depotid,a.s_name AS depot_name,a.helpid,t.st_type,t.st_year,t.st_month,t.st_xl,
	SUM(x.m_num) AS m_num,SUM(x.k_num) AS k_num,SUM(x.m_num)-SUM(x.k_num) AS c_num
FROM (
	SELECT depot_id,clothing_id,m_nums AS m_num,0 AS k_num FROM stock.dbo.stock_depot_data
	UNION ALL
	SELECT depot_id,clothing_id,0 AS m_num,k_num FROM dbo.b_stock
	) x
INNER JOIN #dpt d ON x.depot_id = d.id
INNER JOIN dbo.b_depot a ON x.depot_id = a.id
INNER JOIN dbo.b_clothing c ON x.clothing_id = c.id
INNER JOIN dbo.b_style t ON c.style_id = t.id
GROUP BY a.depotid,a.s_name,a.helpid,t.st_type,t.st_year,t.st_month,t.st_xl
ORDER BY a.depotid,t.st_type,t.st_year,t.st_month,t.st_xl;");
            return sb.Query();
        }
    }
}
