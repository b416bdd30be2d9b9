/*
 * Stores and maintains clothing styles in SQL Server tables: the style row, its enabled colours
 * and sizes, and the per colour and size item rows and barcode rows generated from them.
 * Validation helpers throw ResultException so a caller can stop before writing, and ApplyStyle
 * then expands one style into b_clothing, b_clothingsub and b_stylesubc codes in a single batch.
 * The delete methods remove child rows before the rows they join through. Bulk price and attribute
 * edits use a SqlBuilderEntity after AddPowerStyle, and their SQL reads style ids from the #sty
 * temp table when filter_style is set. Several report queries return the builder's TableName after
 * a SELECT INTO @@temptable.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Cloud.Public;
using Cloud.Public.Entity;

namespace GARLAVEX.Archives.DataAccess
{
    public class DAStyle
    {
        public void CheckData(DbBase db,object p)
        {
            if(db.ExistsSql("select top 1 1 from b_style where id<>@id and styleid=@styleid",p))
            {
                throw new ResultException("款式编码不能重复！");
            }
        }

        /// <summary>
        /// 应用款式颜色尺码，生成具体的uid
        /// </summary>
        public void ApplyStyle(DbBase db,object p)
        {
            // Builds three batches of statements and runs them as one Execute, in an order each
            // later statement relies on: b_clothing rows must exist before oldclothing and
            // rptsize_id are set, and oldclothing must be filled before the second barcode MERGE
            // reads it.
            var sb = new StringBuilder();
            // The source is every colour row crossed with every size row of style @id whose states
            // are non-zero, so 2 colours and 3 sizes give 6 rows. clothingid is
            // styleid+colorid+sizeid, for example "S01"+"RD"+"M" gives "S01RD". Existing rows only
            // get prices and codes refreshed, with pj_price and px_price reset from j_price and
            // x_price, and rows whose colour or size is now disabled are left in place.
            // oldclothing is written only while it is blank, using the trimmed size_help alias in
            // place of sizeid when one exists.
            sb.AppendLine(@"MERGE dbo.b_clothing AS aa
using
(
	SELECT LOWER(dbo.func_newid()) AS id,c.id AS style_id,
		a.color_id,b.size_id,
		c.j_cost,c.j_price,c.x_price,
		c.styleid+d.colorid+e.sizeid AS clothingid,
        c.styleid,d.colorid,e.sizeid
	FROM dbo.b_stylesubc a,dbo.b_stylesubs b,
		dbo.b_style c,dbo.b_color d,dbo.b_size e
	WHERE a.style_id=b.style_id 
		AND a.style_id=c.id 
        AND c.id=@id
		AND a.color_id=d.id AND b.size_id=e.id
		AND a.states<>0 AND b.states<>0
) AS bb ON aa.style_id=bb.style_id AND aa.color_id=bb.color_id AND aa.size_id=bb.size_id	
WHEN 
NOT MATCHED THEN INSERT(id,style_id,color_id,size_id,j_cost,j_price,x_price,pj_price,px_price,clothingid,styleid,colorid,sizeid,cr_date)
	VALUES(bb.id,bb.style_id,bb.color_id,bb.size_id,bb.j_cost,bb.j_price,bb.x_price,bb.j_price,bb.x_price,bb.clothingid,
        bb.styleid,bb.colorid,bb.sizeid,getdate())
WHEN MATCHED THEN UPDATE 
SET aa.j_cost=bb.j_cost,
	aa.j_price=bb.j_price,
	aa.x_price=bb.x_price,
	aa.pj_price=bb.j_price,
	aa.px_price=bb.x_price,
	aa.clothingid=bb.clothingid,        
    aa.styleid=bb.styleid,
    aa.colorid=bb.colorid,
    aa.sizeid=bb.sizeid,
    aa.update_date = getdate();

--生成商家条码
--商家条码=款式编码+颜色+尺码组尺码别名
UPDATE a
SET a.oldclothing = case when isnull(c.size_help,'')='' then a.clothingid else a.styleid+a.colorid+ + RTRIM(LTRIM(c.size_help)) end
FROM dbo.b_clothing a,dbo.b_style b,dbo.b_sizegroups c
WHERE a.style_id = b.id AND b.rptsizegrp_id=c.code AND a.size_id = c.size_id
    and isnull(a.oldclothing,'')=''
    AND b.id=@id;

--生成报表尺码组尺码
UPDATE a SET a.rptsize_id=c.rptsize_id
FROM dbo.b_clothing a,dbo.b_style b,dbo.b_sizegroups c
WHERE a.style_id = b.id AND b.rptsizegrp_id=c.code AND a.size_id = c.size_id
AND b.id=@id;");

            // Adds barcode rows keyed by tmid, first for each clothingid and then for each
            // non-blank oldclothing. There is no WHEN MATCHED branch, so a code that already
            // exists in b_clothingsub is never changed, and new rows start with states 0.
            sb.AppendLine(@"MERGE dbo.b_clothingsub AS aa
USING
(
	SELECT a.id AS code,
		b.styleid+c.colorid+d.sizeid AS clothingid,
		b.styleid,c.colorid,d.sizeid
	FROM b_clothing a,dbo.b_style b,dbo.b_color c,dbo.b_size d
	WHERE a.style_id=b.id
		AND b.id = @id 
		AND a.color_id=c.id 
		AND a.size_id=d.id
	) AS bb  ON aa.tmid=bb.clothingid
WHEN NOT MATCHED
THEN INSERT(id,code,clothingid,styleid,colorid,sizeid,states,tmid)
VALUES(dbo.func_newid(),bb.code,bb.clothingid,bb.styleid,bb.colorid,bb.sizeid,0,bb.clothingid);

--生成oldclothing到条码表
MERGE dbo.b_clothingsub AS aa
USING
(
	SELECT a.id AS code,
		a.oldclothing AS clothingid,
		b.styleid,c.colorid,d.sizeid
	FROM b_clothing a,dbo.b_style b,dbo.b_color c,dbo.b_size d
	WHERE a.style_id=b.id
		AND b.id = @id 
		AND a.color_id=c.id 
		AND a.size_id=d.id
        AND isnull(oldclothing,'')<>''
	) AS bb  ON aa.tmid=bb.clothingid
WHEN NOT MATCHED
THEN INSERT(id,code,clothingid,styleid,colorid,sizeid,states,tmid)
VALUES(dbo.func_newid(),bb.code,bb.clothingid,bb.styleid,bb.colorid,bb.sizeid,0,bb.clothingid);
");
            // Stores styleid+colorid as stylecolor on each colour row of the style;
            // GetStyleByStyleColor and editColorImageUrl look colour rows up by this value.
            sb.AppendLine(@"MERGE dbo.b_stylesubc AS aa
USING
(
	SELECT b.id,a.styleid+d.colorid AS stylecolor
	FROM dbo.b_style a,dbo.b_stylesubc b,dbo.b_color d
	WHERE a.id=b.style_id AND b.color_id=d.id
		AND a.id=@id
	) AS bb  ON aa.id=bb.id
WHEN MATCHED
THEN UPDATE SET aa.stylecolor=bb.stylecolor,aa.update_date = getdate();");

            db.Execute(sb.ToString(), p);
        }

        public bool Existsclothingsub(DbFactory db,object data)
        {
            return db.ExistsSql("select top 1 1 from b_clothingsub where styleid=(SELECT styleid FROM dbo.b_style WHERE id=@id) ",data);
        }

        public void Add(DbBase db, object data)
        {
            db.Insert("b_style", data);
        }

        public DbObject GetStyle(DbBase db, string id)
        {
            return db.QueryItem("select * from b_style where id = @id", new { id = id });
        }

        public void Del(DbBase db, string id)
        {
            // Barcode rows are removed first because they are found through a join to b_clothing.
            // Deleting b_clothing first would leave that join empty and the barcode rows in place.
            db.Execute(@"DELETE a FROM b_clothingsub a
INNER JOIN b_clothing b ON a.code = b.id
WHERE b.style_id = @style_id",new {style_id =id });
            db.Delete("b_clothing", new { style_id = id });
            db.Delete("b_stylesubs", new { style_id = id });
            db.Delete("b_stylesubc", new { style_id = id });
            db.Delete("b_style", new { id = id });
            db.Delete("b_styleattr", new { style_id = id });
            db.Delete("b_style_tmlabel", new { style_id = id });
        }

        public void Edit(DbBase db, object data, string id)
        {
            db.Update("b_style", data, new { id = id });
        }

        /// <summary>
        /// Requires at least one colour row and at least one size row with states = 1. The colour
        /// check runs first, so a style missing both reports only the colour message.
        /// </summary>
        public void CheckColorAndSize(DbBase db,string id)
        {
            if(!db.ExistsSql("select top 1 1 from b_stylesubc where style_id=@id and states = 1",new {id = id}))
            {
                throw new ResultException("没有设置颜色或款式颜色未启用！");
            }
            if (!db.ExistsSql("select top 1 1 from b_stylesubs where style_id=@id and states = 1", new { id = id }))
            {
                throw new ResultException("没有设置尺码或款式尺码未启用！");
            }
        }

        /// <summary>
        /// Wider than Del: it also clears sell prices and images. It again deletes barcode rows
        /// before b_clothing, because the IN subquery needs the b_clothing rows. The where object
        /// must supply style_id.
        /// </summary>
        public void delStyle(DbBase db,object where)
        {
            string sql = @"DELETE FROM dbo.b_stylesubc WHERE style_id=@style_id;
DELETE FROM b_stylesubs WHERE style_id=@style_id;
DELETE FROM dbo.b_clothingsub WHERE code IN(SELECT id FROM dbo.b_clothing WHERE style_id=@style_id);
DELETE FROM dbo.b_clothing WHERE style_id=@style_id;
DELETE FROM b_styleattr WHERE style_id = @style_id;
DELETE FROM b_style_sellprice WHERE style_id = @style_id;
DELETE FROM dbo.b_styleimage WHERE style_id=@style_id;
DELETE FROM dbo.b_style_tmlabel WHERE style_id = @style_id;
DELETE FROM b_style WHERE id = @style_id;";
            db.Execute(sql,where);
        }

        /// <summary>
        /// Removes one colour from a style together with the item and barcode rows generated for
        /// it. The barcode delete comes before the b_clothing delete for the same reason as in
        /// delStyle.
        /// </summary>
        public void delstyleColor(DbBase db,string style_id, string color_id)
        {
            string sql=@"DELETE FROM dbo.b_stylesubc WHERE style_id=@style_id AND color_id = @color_id;
DELETE FROM dbo.b_clothingsub WHERE code IN(SELECT id FROM dbo.b_clothing WHERE style_id=@style_id AND color_id = @color_id);
DELETE FROM dbo.b_clothing WHERE style_id=@style_id AND color_id = @color_id;
";
            db.Execute(sql, new { style_id = style_id,color_id=color_id});
        }

        /// <summary>
        /// True only when the style has a non-empty report size group id; NULL and '' both count as
        /// unset.
        /// </summary>
        public bool CheckSizeGroup(DbBase db, string id)
        {
            string sql = "SELECT top 1 1 FROM dbo.b_style a where a.id = @id and isnull(rptsizegrp_id,'') <> ''";
            return db.ExistsSql(sql,new{id=id});
        }

        public void delstyleSize(DbBase db,string style_id,string size_id)
        {
            // Same shape as delstyleColor, keyed on size instead of colour.
            string sql = @"DELETE FROM dbo.b_stylesubs WHERE style_id=@style_id AND size_id = @size_id;
DELETE FROM dbo.b_clothingsub WHERE code IN(SELECT id FROM dbo.b_clothing WHERE style_id=@style_id AND size_id=@size_id);
DELETE FROM dbo.b_clothing WHERE style_id=@style_id AND size_id = @size_id;";
            db.Execute(sql, new { style_id = style_id,size_id = size_id});
        }

        /// <summary>
        /// True when an enabled size of the style is not in the style's report size group. The CTE
        /// de-duplicates code and size pairs. With no group set, the NOT IN list is empty, so any
        /// enabled size makes the result true.
        /// </summary>
        public bool CheckSizeGroupSize(DbBase db, string id)
        {
            string sql = @"WITH sub AS
(
SELECT a.code, a.size_id
FROM dbo.b_sizegroups a
GROUP BY a.code, a.size_id
)
SELECT top 1 1
FROM dbo.b_style a
INNER JOIN b_stylesubs b ON a.id = b.style_id
WHERE b.size_id NOT IN(SELECT t1.size_id FROM sub t1 WHERE a.rptsizegrp_id = t1.code)
AND a.id = @id and b.states=1";
            return db.ExistsSql(sql, new { id = id });
        }

        public void EditStates(DbBase db,int states,DateTime update_date,string id, string update_name)
        {
            db.Update("b_style", new { states = states, update_date = update_date, update_name = update_name }, new { id = id });
        }

        /// <summary>
        /// With allowAlias, one optional dotted part is accepted, so "tb.brand_id" and "brand_id"
        /// pass while "a.b.c", "1x" or "id=1" fail. Without allowAlias, only a single identifier
        /// such as "brand_id" passes. A null name returns false before the regex runs.
        /// </summary>
        private static bool IsSafeFieldName(string name, bool allowAlias)
        {
            string pattern = allowAlias
                ? @"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)?$"
                : @"^[A-Za-z_][A-Za-z0-9_]*$";
            return name != null && Regex.IsMatch(name, pattern);
        }

        public DbArray QueryFilter(DbFactory db,CloudParamEntity p)
        {
            var sb = new StringBuilder();
            // The base filter keeps styles that have at least one colour row and one size row and
            // whose states is NULL or 0. Because each fragment is added with AppendLine, the
            // newline separates clauses that lack a leading space.
            sb.AppendLine(@"select tb.id
from b_style tb
LEFT JOIN dbo.b_sizegroup g1 ON tb.rptsizegrp_id=g1.id
LEFT JOIN dbo.b_supplier s1 ON tb.supplier_id=s1.id
WHERE EXISTS(SELECT 1 FROM dbo.b_stylesubc t1 WHERE t1.style_id=tb.id)
	AND EXISTS(SELECT 1 FROM dbo.b_stylesubs t2 WHERE t2.style_id=tb.id)
	AND ISNULL(tb.states,0)=0
");
            if (p.CheckParameter("filter_states"))
            {
                sb.AppendLine(" and tb.states = @filter_states");
            }
            if (p.CheckParameter("filter_brand")) {
                sb.AppendLine(" and tb.brand_id = @filter_brand");
            }

            if (p.CheckParameter("filter_year"))
            {
                sb.AppendLine("and tb.st_year=@filter_year");
            }
            if (p.CheckParameter("filter_name"))
            {
                // filter_name is concatenated into the SQL as a column reference, so it must pass
                // IsSafeFieldName; its comparison value is still bound as @filter_value.
                string filter_name = p.Get("filter_name").Value;
                if (!IsSafeFieldName(filter_name, true))
                {
                    throw new ResultException("筛选字段无效！");
                }
                sb.AppendLine("and " + filter_name + "=@filter_value");
            }
            
            if (p.CheckParameter("search_text"))
            {
                sb.AppendLine(" and (styleid like '%'+@search_text+'%' or tb.s_name like '%'+@search_text+'%' or tb.helpid like '%'+@search_text+'%')");
            }
            // Every parameter is passed even when its clause was not appended; unused ones are
            // simply not referenced by the SQL.
            return db.Query(sb.ToString(),new 
            {
                filter_brand = p.Get("filter_brand").Value,
                filter_year = p.Get("filter_year").Value,
                filter_value = p.Get("filter_value").Value,
                search_text = p.Get("search_text").Value,
                filter_states = p.Get("filter_states").Value
            });
        }

        public DbPageTable Query(DbBase db,DbPageTable pt,CloudParamEntity p)
        {
            var sb = new StringBuilder();
            // count_color and count_size are constant zero columns in the result; g1 and s1 are
            // left joins, so styles without a size group or supplier still appear with NULL names.
            sb.AppendLine(@"select tb.*,
    CAST(0 AS int) AS count_color,
    CAST(0 AS int) AS count_size,
    g1.code+' '+ g1.name AS rptsizegrp_name,s1.s_name as supplier_name
from b_style tb
LEFT JOIN dbo.b_sizegroup g1 ON tb.rptsizegrp_id=g1.id
LEFT JOIN dbo.b_supplier s1 ON tb.supplier_id=s1.id
where 1=1");
            if (p.CheckParameter("filter_states"))
            {
                sb.AppendLine(" and tb.states = @filter_states");
            }
            if (p.CheckParameter("filter_user"))
            {
                // The clause names @filter_username, and the value bound to it below is the
                // caller's own UserName, not the filter_user parameter.
                sb.AppendLine(" and tb.cr_name = @filter_username");
            }
            if (p.CheckParameter("filter_brand")) {
                sb.AppendLine(" and tb.brand_id = @filter_brand");
            }

            if (p.CheckParameter("filter_year"))
            {
                sb.AppendLine("and tb.st_year=@filter_year");
            }
            if (p.CheckParameter("filter_name"))
            {
                string filter_name = p.Get("filter_name").Value;
                // Here the field is always prefixed with tb., so only a bare identifier is
                // accepted and aliases are rejected.
                if (!IsSafeFieldName(filter_name, false))
                {
                    throw new ResultException("筛选字段无效！");
                }
                sb.AppendLine("and tb." + filter_name + "=@filter_value");
            }
            
            if (p.CheckParameter("search_text"))
            {
                sb.AppendLine(" and (styleid like '%'+@search_text+'%' \r\nor tb.s_name like '%'+@search_text+'%' \r\nor tb.helpid like '%'+@search_text+'%'\r\nor tb.st_sup_stycode like '%'+@search_text+'%')");
            }
            // Always appended, so the page only ever contains styles whose brand is linked to the
            // calling user in plat_user_brand.
            sb.AppendLine(" and exists(select 1 from plat_user_brand t1 where tb.brand_id = t1.brand_id and t1.user_id = @user_id)");
            // The paging layer is given styleid as its key.
            pt.PrimaryKey = "styleid";
            pt.Sql = sb.ToString(); 
            return db.PageQuery(pt,new 
            {
                filter_brand = p.Get("filter_brand").Value,
                filter_year = p.Get("filter_year").Value,
                filter_value = p.Get("filter_value").Value,
                search_text = p.Get("search_text").Value,
                filter_states = p.Get("filter_states").Value,
                filter_username = p.UserName,
                user_id = p.User_Id
            });
        }

        public DbPageTable queryStylePrice(DbBase db, DbPageTable pt, CloudParamEntity p)
        {
            var sb = new StringBuilder();
            // The comma join with view_brand drops styles whose brand_id has no matching brand
            // row.
            sb.AppendLine(@"SELECT a.id,styleid,s_name,helpid,j_price,x_price,j_cost,h_cost,pj_price,px_price,
	a.brand_id,b.name AS brand_name,a.st_year,a.st_month,a.st_dl,a.st_xl,a.k_price,
    a.update_date,a.update_name
FROM dbo.b_style a ,dbo.view_brand b 
WHERE a.brand_id = b.id");
            if (p.CheckParameter("filter_search"))
            {
                sb.AppendLine("and (styleid like '%'+@filter_search+'%' \r\nor s_name like '%'+@filter_search+'%' \r\nor helpid like '%'+@filter_search+'%')");
            }
            if (p.CheckParameter("filter_brand"))
            {
                sb.AppendLine(" and a.brand_id = @filter_brand");
            }
            if (p.CheckParameter("filter_style"))
            {
                // The text returned by p.GetStyle is embedded as an EXISTS subquery correlated on
                // a.id.
                sb.AppendFormat(" and exists({0})", p.GetStyle(1, "a.id"));
            }
            pt.Sql = sb.ToString();
            pt.PrimaryKey = "styleid";
            return db.PageQuery(pt, new { filter_brand = p.Get("filter_brand").Value, filter_search = p.Get("filter_search").Value });
        }

        public void copyAttrToStylelist(DbBase db, string style_id,CloudParamEntity p)
        {
            // AddPowerStyle is called before the UPDATE text is added, because the UPDATE reads
            // #sty.
            SqlBuilderEntity sb =new SqlBuilderEntity(db);

            sb.AddPowerStyle(p);

            // Copies the listed attribute columns from the single source style @style_id onto
            // every style whose id is in #sty. The source row joins to every target, and a source
            // that is also in #sty is rewritten with its own values.
            sb.AppendLine(@"UPDATE a
SET a.st_year=b.st_year,
	a.st_month=b.st_month,
	a.st_dl=b.st_dl,
	a.st_xl=b.st_xl,
	a.st_cloth=b.st_cloth,
	a.st_xz=b.st_xz,
	a.st_type=b.st_type,
	a.st_sex=b.st_sex,
	a.st_pitch=b.st_pitch,
	a.st_patern=b.st_patern,
	a.st_bd=b.st_bd,
	a.st_selltype=b.st_selltype,
	a.st_form=b.st_form,
	a.st_stylist=b.st_stylist,
	a.st_price=b.st_price,
	a.st_material=b.st_material,
	a.style_label=b.style_label,
	a.st_template=b.st_template,
	a.st_element=b.st_element,
	a.st_colour=b.st_colour,
	a.st_clothlen=b.st_clothlen,
	a.st_outside=b.st_outside,
	a.st_thickness=b.st_thickness,
	a.st_dh_month=b.st_dh_month,
	a.st_dh_type=b.st_dh_type,
	a.st_dh_date=b.st_dh_date,
	a.st_attribute=b.st_attribute,
	a.st_color_system=b.st_color_system,
	a.st_color_block=b.st_color_block,
	a.st_buyer=b.st_buyer,
	a.st_ages=b.st_ages,
	a.st_mbtype=b.st_mbtype,
	a.st_sell_label=b.st_sell_label,
	a.st_produces=b.st_produces
FROM b_style a,b_style b
WHERE EXISTS(SELECT 1 FROM #sty t1 WHERE t1.id = a.id)
	AND b.id = @style_id;");
            sb.Execute(new { style_id = style_id });
        }

        public DbArray GetCopyStyleId(DbBase db,CloudParamEntity p)
        {
            // Returns just the ids the builder put in #sty for this caller's parameters.
            SqlBuilderEntity sb = new SqlBuilderEntity(db);

            sb.AddPowerStyle(p);

            sb.AppendLine(@"
SELECT id FROM #sty
");
            return sb.Query(new {});
        }

        public int editImageUrl(DbBase db,string image_url,string update_date,string styleid)
        {
            // Matches on the style code styleid, not the numeric id, and returns the value
            // db.Update gives back.
            return db.Update("b_style", new { image_url = image_url, update_date = update_date }, new { styleid = styleid });
        }
        public DbObject GetStyleByStyleId(DbBase db,string styleid)
        {
            return db.QueryItem("select id from b_style where styleid=@styleid", new { styleid = styleid });
        }
        public DbObject GetStyleByStyleColor(DbBase db,string stylecolor)
        {
            // Resolves a style and colour code from a stylecolor value, returning a row only when
            // that colour row has a non-blank image_url.
            return db.QueryItem(@"SELECT b.id as style_id,b.styleid,c.colorid,
        a.image_url
FROM b_stylesubc a(nolock),dbo.b_style b,b_color c
WHERE a.style_id = b.id AND a.color_id = c.id
	AND a.stylecolor = @stylecolor
    and isnull(a.image_url,'') <> '';
    ", new { stylecolor = stylecolor });
        }
        public int editColorImageUrl(DbBase db,string image_url,string styleid)
        {
            // The styleid argument is bound to @stylecolor, so callers pass a stylecolor value
            // such as styleid+colorid. The join to b_color limits the update to colour rows whose
            // colour still exists.
            string sql = @"UPDATE a
SET a.image_url=@image_url
FROM dbo.b_stylesubc a,dbo.b_color b
WHERE a.color_id = b.id and a.stylecolor = @stylecolor;";
            return db.Execute(sql,new { image_url = image_url,stylecolor=styleid});
        }

        public void eidtSprice1(DbBase db, object value, CloudParamEntity p)
        {
            // Sets j_cost = j_price × value; for example, j_price 100 and value 0.4 give j_cost
            // 40. With neither filter_style nor filter_brand set, the WHERE stays 1=1 and every
            // style row is updated.
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerStyle(p);
            sb.Append("update a set j_cost=j_price*@value,update_date=getdate(),update_name = @username from b_style a where 1=1");
            if (p.CheckParameter("filter_style"))
            {
                sb.Append(" and a.id in(select id from #sty)");
            }
            if (p.CheckParameter("filter_brand"))
            {
                sb.Append(" and a.brand_id = @filter_brand");
            }
            sb.Execute(new { value = value, filter_brand = p.Get("filter_brand").Value ,username=p.UserName});
        }

        public void eidtSprice2(DbBase db, string value, CloudParamEntity p)
        {
            // Sets j_price = j_cost × value; for example, j_cost 40 and value 2.5 give j_price
            // 100. Filters work as in eidtSprice1.
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerStyle(p);
            sb.Append("update a set j_price=j_cost*@value,update_date=getdate(),update_name = @username  from b_style a where 1=1");
            if (p.CheckParameter("filter_style"))
            {
                sb.Append(" and a.id in(select id from #sty)");
            }
            if (p.CheckParameter("filter_brand"))
            {
                sb.Append(" and a.brand_id = @filter_brand");
            }
            sb.Execute(new { value = value, filter_brand = p.Get("filter_brand").Value,username=p.UserName });
        }

        public void eidtSprice3(DbBase db, string value, CloudParamEntity p)
        {
            // Sets h_cost = j_price × value, with the same optional style and brand filters.
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerStyle(p);
            sb.Append("update a set h_cost=j_price*@value,update_date=getdate(),update_name = @username from b_style a where 1=1");
            if (p.CheckParameter("filter_style"))
            {
                sb.Append(" and a.id in(select id from #sty)");
            }
            if (p.CheckParameter("filter_brand"))
            {
                sb.Append(" and a.brand_id = @filter_brand");
            }
            sb.Execute(new { value = value, filter_brand = p.Get("filter_brand").Value ,username=p.UserName });
        }

        public void eidtSprice4(DbBase db, string value, CloudParamEntity p)
        {
            // Sets j_price = h_cost × value, with the same optional style and brand filters.
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerStyle(p);
            sb.Append("update a set j_price=h_cost*@value,update_date=getdate(),update_name = @username from b_style a where 1=1");
            if (p.CheckParameter("filter_style"))
            {
                sb.Append(" and a.id in(select id from #sty)");
            }
            if (p.CheckParameter("filter_brand"))
            {
                sb.Append(" and a.brand_id = @filter_brand");
            }
            sb.Execute(new { value = value, filter_brand = p.Get("filter_brand").Value ,username=p.UserName});
        }

        public void SetOnColorAndSize(DbBase db,string id)
        {
            // Enables every colour row and every size row of the style, which lets
            // CheckColorAndSize pass as long as at least one of each exists.
            string sql = @"update b_stylesubc set states = 1 where style_id=@id;
update b_stylesubs set states=1 where style_id=@id;";
            db.Execute(sql,new { id = id});
        }

        public DbArray getStyleListStates0(DbBase db)
        {
            // Uses the same base criteria as QueryFilter without its optional filters: at least
            // one colour row, at least one size row, and states NULL or 0.
            string sql = @"SELECT a.id
FROM dbo.b_style a
WHERE EXISTS(SELECT 1 FROM dbo.b_stylesubc t1 WHERE t1.style_id=a.id)
	AND EXISTS(SELECT 1 FROM dbo.b_stylesubs t2 WHERE t2.style_id=a.id)
	AND ISNULL(a.states,0)=0";
            return db.Query(sql,null);
        }

        public void eidtSprice5(DbBase db, string value, CloudParamEntity p)
        {
            // Sets j_cost = h_cost × value, with the same optional style and brand filters.
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerStyle(p);
            sb.Append("update a set j_cost=h_cost*@value,update_date = getdate(),update_name = @username from b_style a where 1=1");
            if (p.CheckParameter("filter_style"))
            {
                sb.Append(" and a.id in(select id from #sty)");
            }
            if (p.CheckParameter("filter_brand"))
            {
                sb.Append(" and a.brand_id = @filter_brand");
            }
            sb.Execute(new { value = value, filter_brand = p.Get("filter_brand").Value,username=p.UserName});
        }

        public string getPageData(DbBase db, CloudParamEntity p)
        {
            // AddPowerStyle runs only when filter_style is set, since only then does the SQL read
            // #sty.
            SqlBuilderEntity sb = new  SqlBuilderEntity(db,p);
            if (p.CheckParameter("filter_style"))
            {
                sb.AddPowerStyle(p);
            }
            // Numbers the matching styles by styleid and assigns pages of 200: rows 1 to 200 get
            // pageindex 1 and row 201 gets 2, because (201−1)/200+1 = 2 with integer division.
            sb.AppendLine(@"SELECT a.id,(ROW_NUMBER()OVER(ORDER BY styleid) - 1) / 200 + 1 AS pageindex
into @@temptable
FROM dbo.b_style a ,dbo.view_brand b 
WHERE a.brand_id = b.id");
            if (p.CheckParameter("filter_search"))
            {
                sb.AppendLine("and (styleid like '%'+@filter_search+'%' \r\nor s_name like '%'+@filter_search+'%' \r\nor helpid like '%'+@filter_search+'%')");
            }
            if (p.CheckParameter("filter_brand"))
            {
                sb.AppendLine(" and a.brand_id = @filter_brand");
            }
            if (p.CheckParameter("filter_style"))
            {
                sb.AppendLine(" and a.id in(select id from #sty)");
            }
            sb.Execute(new { filter_brand = p.Get("filter_brand").Value, filter_search = p.Get("filter_search").Value });
            // The caller receives the builder's TableName and reads the numbered ids from that
            // table.
            return sb.TableName;
        }
        /// <summary>
        /// 将款式的j_price、x_price复制到pj_price、px_price（或将x_price复制到k_price），并同步价格到条码
        /// </summary>
        public void syncXPriceToPJprice(DbBase db,CloudParamEntity p)
        {
            // The builder is created with p and AddPowerStyle is not called. The style filter
            // reads ##power@sty rows flagged access=1 and selection=1 instead of #sty.
            SqlBuilderEntity sb = new SqlBuilderEntity(db,p);
            // When filter_dtype is present, only k_price is set from x_price. Otherwise pj_price
            // and px_price are set from j_price and x_price.
            if (p.CheckParameter("filter_dtype"))
            {
                sb.AppendLine(@"update a
set a.k_price = a.x_price,
    a.update_name = @username,
    a.update_date = getdate()
from b_style a
where 1=1");
            }
            else
            {
                sb.AppendLine(@"update a
set a.pj_price = a.j_price,
    a.px_price = a.x_price,
    a.update_name = @username,
    a.update_date = getdate()
from b_style a
where 1=1");
            }
            if (p.CheckParameter("filter_style"))
            {
                sb.AppendLine(" and a.id in(select t1.id from ##power@sty t1 where t1.access=1 and t1.selection=1)");
            }
            if (p.CheckParameter("filter_brand"))
            {
                sb.AppendLine(" and a.brand_id = @filter_brand");
            }
            if (p.CheckParameter("filter_search"))
            {
                sb.AppendLine("and (styleid like '%'+@filter_search+'%' \r\nor s_name like '%'+@filter_search+'%' \r\nor helpid like '%'+@filter_search+'%')");
            }

            // Runs after the style update in the same batch, so b_clothing receives the prices
            // just written. It copies j_cost, j_price, x_price, pj_price and px_price from each
            // style to its items, but not k_price, and it carries none of the filters above.
            sb.AppendLine(@" update a
set a.j_cost = b.j_cost,a.j_price = b.j_price,a.x_price = b.x_price,a.pj_price = b.pj_price,a.px_price = b.px_price
from b_clothing a,b_style b
where a.style_id = b.id;");
            sb.Execute(new { filter_brand = p.Get("filter_brand").Value, filter_search = p.Get("filter_search").Value, username = p.UserName });
        }

        public void eidtSprice6(DbBase db, string value, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerStyle(p);
            // Sets h_cost = j_cost × value, with the same optional style and brand filters.
            sb.Append("update a set h_cost=j_cost*@value,update_date = getdate(),update_name = @username from b_style a where 1=1");
            if (p.CheckParameter("filter_style"))
            {
                sb.Append(" and a.id in(select id from #sty)");
            }
            if (p.CheckParameter("filter_brand"))
            {
                sb.Append(" and a.brand_id = @filter_brand");
            }
            sb.Execute(new { value = value, filter_brand = p.Get("filter_brand").Value, username = p.UserName });
        }

        public DbArray GetBatchEditStyles(DbBase db,CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerStyle(p);
            // Lists styles whose states is non-zero, the opposite of the NULL or 0 rule used by
            // QueryFilter, narrowed by the optional #sty and brand filters.
            sb.Append("select a.id from b_style a where ISNULL(a.states,0)!=0");
            if (p.CheckParameter("filter_style"))
            {
                sb.Append(" and a.id in(select id from #sty)");
            }
            if (p.CheckParameter("filter_brand"))
            {
                sb.Append(" and a.brand_id = @filter_brand");
            }
            return sb.Query(new { filter_brand = p.Get("filter_brand").Value ,username=p.UserName});
        }

        /// <summary>
        /// 查询可用状态的款式
        /// </summary>
        public DbArray GetStyles2(DbBase db)
        {
            // NULL states count as 0 here, so such styles are excluded.
            return db.Query("select id from b_style where isnull(states,0)!=0");
        }

        public DbArray getColor(DbBase db, string id)
        {
            // Only enabled colour rows (states = 1) are returned, sorted by colour code.
            string sql = @"SELECT b.colorid,b.colorname FROM dbo.b_stylesubc a,dbo.b_color b
WHERE a.style_id=@id AND a.color_id=b.id and a.states = 1
ORDER BY b.colorid;";
            return db.Query(sql, new { id = id });
        }

        public DbArray getSize(DbBase db, string id)
        {
            // Only enabled sizes are returned, sorted by showorder and then by size code for ties.
            string sql = @"SELECT b.sizeid,b.sizename FROM dbo.b_stylesubs a,dbo.b_size b
WHERE a.style_id=@id AND a.size_id=b.id and a.states = 1
ORDER BY b.showorder,b.sizeid;";
            return db.Query(sql,new {id = id });
        }


        public DbObject getItem(DbBase db, string id)
        {
            string sql = @"select * from b_style where id = @id";
            return db.QueryItem(sql, new { id = id });
        }

        public int editImageIndex(DbBase db,object where)
        {
            // Resolves the numeric id from the style code, then replaces the image at @imageindex
            // by deleting and re-inserting it, so repeated calls keep one row per index. If no
            // style has that code, @style_id stays NULL and the insert still runs with a NULL
            // style_id.
            var sql = @"DECLARE @style_id BIGINT;
SELECT @style_id = id FROM b_style WHERE styleid = @styleid;
DELETE A FROM b_styleimage A WHERE a.style_id = @style_id AND image_index = @imageindex;
update b_style set update_date=getdate() where id=@style_id;
INSERT INTO b_styleimage(style_id,image_index,image_url,style_code,cr_date,cr_name)
SELECT @style_id,@imageindex,@image_url,@styleid,GETDATE(),@username;";
            return db.Execute(sql, where);
        }
        /// <summary>
        /// 按类型编码把款式对应字段的值写入st_mbtype，编码1000时取品牌名称
        /// </summary>
        public void applymbType(DbBase db,string look_code){
            // The field name is looked up first. Look code "1000" writes the brand name from
            // view_brand; any other code copies the column named by field_name into st_mbtype for
            // every style row, so field_name is formatted straight into the statement.
            var sql = "select field_name from view_style_type where look_code = @look_code";
            var item = db.QueryItem(sql, new { look_code = look_code });
            var field_name = item.GetString("field_name");
            if (look_code == "1000")
            {
                sql = @"update a set a.st_mbtype=b.name
from b_style a,view_brand b
where a.brand_id = b.id;";
                db.Execute(sql, null);
            }
            else
            {
                sql = string.Format(@"update a set a.st_mbtype=a.{0} from b_style a;",field_name);
                db.Execute(sql, null);
            }
        }

        /// <summary>
        /// 根据款号，得到款的id
        /// </summary>
        public DbObject getStyleId(DbBase db,string styleid)
        {
            // Returns the numeric id for a style code.
            return db.QueryItem("select id from b_style where styleid = @styleid", new { styleid = styleid });
        }

        public string getStyleLabel(DbBase db,CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db,p);
            // Lists selected, accessible styles from ##power@sty. The left join keeps styles with
            // no label row, leaving the b.* columns NULL, while the inner join to view_brand drops
            // styles without a brand row.
            sb.AppendLine(@"select a.id,a.styleid,a.s_name,a.st_year,a.st_month,a.st_dl,a.st_xl,b.*,c.name AS brand_name
into @@temptable
from b_style a
LEFT JOIN dbo.b_style_tmlabel b ON a.id = b.style_id
INNER JOIN view_brand c ON a.brand_id= c.id
WHERE EXISTS(SELECT 1 FROM ##power@sty t1 WHERE t1.id = a.id and t1.selection=1 and t1.access = 1)
ORDER BY a.styleid;
");
            sb.Execute(null);
            return sb.TableName;
        }

        public string getStylePriceLogReport(DbBase db,CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db, p);
            sb.AppendLine(@"select b.styleid,b.s_name as style_name,
    a.old_jcost,a.old_hcost,a.old_jprice,a.old_xprice,a.old_pjprice,a.old_pxprice,
    a.new_jcost,a.new_hcost,a.new_jprice,a.new_xprice,a.new_pjprice,a.new_pxprice,
    a.cr_name,a.cr_date,a.old_kprice,a.new_kprice,
    ROW_NUMBER()OVER(ORDER BY b.styleid,a.xuhao) AS xuhao
into @@temptable
from b_style_price_log a
left join b_style b on a.style_id = b.id
where 1=1");
            // The date range is always applied, so begdate and enddate must be supplied. BETWEEN
            // includes both ends.
            sb.AppendLine(" and a.cr_date between @begdate and @enddate");
            // A search for one code takes priority: when filter_search is present, the ##power@sty
            // restriction is skipped and rows must match styleid or helpid exactly.
            if (!p.CheckParameter("filter_search"))
            {
                if (p.CheckParameter("filter_style"))
                {
                    sb.AppendLine(" and a.style_id in(select id from ##power@sty t1 where t1.access=1 and t1.selection=1)");
                }
            }
            if (p.CheckParameter("filter_search"))
            {
                sb.AppendLine(@" and (b.styleid = @filter_search
or b.helpid = @filter_search)");
            }
            // xuhao in the output is renumbered from 1 in styleid order, with the log's own xuhao
            // breaking ties.
            sb.Execute(new { filter_search = p.Get("filter_search").Value,begdate=p.Get("begdate").Value,enddate=p.Get("enddate").Value});
            return sb.TableName;
        }

        /// <summary>
        /// 把款的商标，同步到条码上
        /// </summary>
        public void syncStyleLabeltoClothLabel(DbBase db,string style_id,CloudParamEntity p)
        {
            // Existing item labels are deleted first, so each call leaves exactly one label row
            // per item when the style has a label row, and none when it does not. All 50 label
            // columns are copied from the style's row to every b_clothing row of the style.
            string sql = @"DELETE a FROM dbo.b_clothing_tmlabel a,dbo.b_clothing b
WHERE a.clothing_id = b.id AND b.style_id = @style_id;
INSERT INTO b_clothing_tmlabel(clothing_id,label_1,label_2,label_3,label_4,label_5,label_6,label_7,
    label_8,label_9,label_10,label_11,label_12,label_13,label_14,label_15,label_16,label_17,
    label_18,label_19,label_20,label_21,label_22,label_23,label_24,label_25,label_26,label_27,
    label_28,label_29,label_30,label_31,label_32,label_33,label_34,label_35,label_36,label_37,
    label_38,label_39,label_40,label_41,label_42,label_43,label_44,label_45,label_46,label_47,
    label_48,label_49,label_50,cr_name,cr_date)
SELECT b.id,label_1,label_2,label_3,label_4,label_5,label_6,label_7,label_8,
    label_9,label_10,label_11,label_12,label_13,label_14,label_15,label_16,label_17,
    label_18,label_19,label_20,label_21,label_22,label_23,label_24,label_25,label_26,label_27,
    label_28,label_29,label_30,label_31,label_32,label_33,label_34,label_35,label_36,label_37,
    label_38,label_39,label_40,label_41,label_42,label_43,label_44,label_45,label_46,label_47,
    label_48,label_49,label_50,@username,getdate()
FROM b_style_tmlabel a,dbo.b_clothing b
WHERE a.style_id = b.style_id
	AND a.style_id=@style_id;";
            db.Execute(sql, new { username = p.UserName, style_id = style_id });
        }

    }
}
