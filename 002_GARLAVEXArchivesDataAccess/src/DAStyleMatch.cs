/*
 * Keeps the style-colour match list and the per-code card lists built from it, using b_stylesubc
 * as the source of the colours each style carries. add and addStyle each MERGE the style-colour
 * pairs of the styles selected in the request, into b_stylematch or, under a given code, into
 * b_stylematchsub. Both insert only pairs that are not already present. pageQuery and getdpStyle
 * read those lists back, joined to style, colour and image data. deldpStyle removes rows from a
 * code's list and editdpStates changes one row's state.
 */
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace GARLAVEX.Archives.DataAccess
{
    /// <summary>
    /// 款号颜色搭配
    /// </summary>
    public class DAStyleMatch
    {
        /// <summary>
        /// 添加数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        public void add(DbBase db, CloudParamEntity p)
        {
            // Pairs already in b_stylematch are left as they are, so running add again for the
            // same styles inserts nothing twice. New rows start with states 0 and the caller's
            // user name. The EXISTS clause embeds the subquery text that p.GetStyle returns for
            // column a.id, which limits the source to the selected styles.
            StringBuilder strSql = new StringBuilder();

            //写入颜色搭配数据
            strSql.AppendFormat(@"MERGE b_stylematch AS aa
USING
(
	SELECT a.id AS style_id,b.color_id
	FROM dbo.b_style a,dbo.b_stylesubc b
	WHERE a.id=b.style_id
		AND EXISTS({0})
	) AS bb ON aa.style_id=bb.style_id AND aa.color_id=bb.color_id
WHEN NOT MATCHED
THEN INSERT (id,states,style_id,color_id,cr_name,cr_date)
VALUES(dbo.func_newid(),0,bb.style_id,bb.color_id,@cr_name,GETDATE());", p.GetStyle(1, "a.id"));

            db.Execute(strSql.ToString(), new object[] { new { cr_name = p.UserName } });
        }

        /// <summary>
        /// 查询颜色搭配数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="page"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbPageTable pageQuery(DbBase db, DbPageTable page, CloudParamEntity p)
        {
            StringBuilder strSql = new StringBuilder();
            // The inner join to b_stylesubc supplies the colour's image, and it also drops any
            // match whose style-colour pair is no longer in b_stylesubc.
            strSql.AppendLine(@"SELECT b.id,a.styleid,a.s_name,a.helpid,a.x_price,b.style_id,
	b.color_id,c.colorid,c.colorname,d.image_url
FROM b_style a,b_stylematch b,dbo.b_color c,dbo.b_stylesubc d
WHERE a.id=b.style_id AND b.color_id=c.id
	AND a.id=d.style_id AND b.color_id=d.color_id");

            //选择款号
            if (p.CheckParameter("filter_style"))
            {
                // Without filter_style, every match row is listed.
                strSql.AppendFormat(" and exists({0})", p.GetStyle(1, "a.id"));
            }

            // Style code plus colour code is the page key, matching the pair that add inserts at
            // most once.
            page.PrimaryKey = "styleid,colorid";
            page.Sql = strSql.ToString();

            return db.PageQuery(page);
        }

        /// <summary>
        /// 按款号颜色搭配并入卡型
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <param name="p"></param>
        public void addStyle(DbBase db, string id, CloudParamEntity p)
        {
            // Same merge as add, but the match also requires aa.code=@id. One style-colour pair
            // can therefore sit under several codes, yet appears only once per code; new rows
            // start with states 0.
            StringBuilder strSql = new StringBuilder();

            //写入卡型款式
            strSql.AppendFormat(@"MERGE INTO b_stylematchsub AS aa
USING
(
	SELECT a.id AS style_id,b.color_id
	FROM b_style a,dbo.b_stylesubc b
	WHERE a.id=b.style_id
		AND EXISTS({0})
	) AS bb ON aa.code=@id AND aa.style_id=bb.style_id AND aa.color_id=bb.color_id
WHEN NOT MATCHED 
THEN INSERT(id,states,code,style_id,color_id)
VALUES(dbo.func_newid(),0,@id,bb.style_id,bb.color_id);", p.GetStyle(1, "a.id"));

            db.Execute(strSql.ToString(), new { id = id });
        }

        /// <summary>
        /// 查询卡型款式
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public DbArray getdpStyle(DbBase db, string id)
        {
            // Rows with higher states come first. The colour image falls back to the style image
            // when the b_stylesubc row has none.
            string strSql = @"SELECT a.*,b.styleid,b.s_name,b.helpid,b.x_price,
    c.colorid,c.colorname,isnull(d.image_url,b.image_url) as image_url
FROM b_stylematchsub a,dbo.b_style b,dbo.b_color c,dbo.b_stylesubc d
WHERE a.style_id=b.id AND a.color_id=c.id AND b.id=d.style_id AND c.id = d.color_id
    and a.code=@id
ORDER BY a.states desc,b.styleid,c.colorid";

            return db.Query(strSql, new { id = id });
        }

        /// <summary>
        /// del
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        public void deldpStyle(DbBase db, string id, string style_id)
        {
            // Removes every colour of the style under this code except rows whose states is 1,
            // which stay.
            string strSql = @"delete from b_stylematchsub where code=@id and style_id=@style_id and states<>1";

            db.Execute(strSql, new { id = id, style_id = style_id });
        }

        /// <summary>
        /// 修改状态
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <param name="states"></param>
        public void editdpStates(DbBase db, string id, int states)
        {
            // The row is chosen by its own id, not by the code the other methods take.
            db.Update("b_stylematchsub", new { states = states }, new { id = id });
        }
    }
}
