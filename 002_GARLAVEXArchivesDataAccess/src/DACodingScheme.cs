/*
 * Queries and edits a layered style-coding scheme. b_stynumber rows are layers, ordered by
 * num_type and named by num_value; b_stynum_code rows are nodes, each tied to a layer by
 * look_code, to a parent node by parent_id and to an option row by cz_id. Option lists come from
 * b_looksub, b_sizegroup and b_color. Tree queries walk one level at a time, with a returned
 * num_id used as the next parent_id. The layer named '价格带' splits the scheme: many reads and
 * deletes act only on layers below its num_type, or only on its own nodes.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System;
using System.Data;
using System.Text;

namespace GARLAVEX.Archives.DataAccess
{
    public class DACodingScheme
    {
        #region 款式编码编号 款式 dbo.b_looksub   其他自定义选项 

        /// <summary>
        /// GetCsub
        /// </summary>
        public DbArray GetCsub(DbBase db,string code)
        {
            // Only options whose value_str is non-blank after trimming are listed, labelled
            // 'value_str-name': value_str 'A1' with name 'Red' gives 'A1-Red'. Rows come in
            // showorder, then lookid, then name order.
            string sql = @"
SELECT id,lookid AS code,
       (CASE WHEN ISNULL(value_str, '') = '' THEN name ELSE value_str + '-' + name END) AS s_name
FROM b_looksub
WHERE 1 = 1
AND code = @code
AND ISNULL(RTRIM(LTRIM(value_str)),'') != ''
ORDER BY showorder,lookid,name;";
            return db.Query(sql, new
            {
                code = code
            });
        }

        /// <summary>
        /// GetBmsub
        /// </summary>
        public DbArray GetBmsub(DbBase db, string code)
        {
            // Nodes of the layer named @code, one row per distinct (num_value, cz_id) pair, so the
            // same option under several parents collapses to one row. Here id is the option id
            // cz_id, not the node id, and code is a 1-based row number in num_value order. A name
            // that matches no layer returns no rows; one that matches several layers makes the
            // subquery raise an error.
            string sql = @"SELECT ROW_NUMBER() OVER(ORDER BY num_value) AS code,cz_id AS id,num_value AS s_name 
                            FROM b_stynum_code 
                            WHERE look_code=(SELECT id FROM b_stynumber WHERE num_value=@code)
                            group by num_value,cz_id;";
            return db.Query(sql, new
            {
                code = code
            });
        }

        /// <summary>
        /// GetJgsub
        /// </summary>
        public DbArray GetJgsub(DbBase db, string code)
        {
            // Unlike GetCsub, this lists every option of the lookup, including those with a blank
            // value_str, and uses the plain name as s_name.
            string sql =
@"select id,lookid AS code,name AS s_name  from b_looksub where 1=1
                         and code=@code
                         order by showorder,lookid,name;";
            return db.Query(sql, new
            {
                code = code
            });
        }

        /// <summary>
        /// 规格
        /// </summary>
        public DbArray GetSizeCsub(DbBase db, string code)
        {
            // Every size group is returned, ordered by code and then name.
            string sql = @"SELECT id,code,name AS s_name FROM dbo.b_sizegroup 
                           ORDER BY code,name;";
            return db.Query(sql, new
            {
                code = code
            });
        }

        /// <summary>
        /// GetColCsub
        /// </summary>
        public DbArray GetColCsub(DbBase db, string code)
        {
            // Same rows and order as GetJgsub for the same lookup code.
            string sql =
@"select id,lookid AS code,name AS s_name  from b_looksub where 1=1
                         and code=@code
                         order by showorder,lookid,name;";
            return db.Query(sql, new
            {
                code = code
            });
        }

        #endregion

        #region 款式编码编号 颜色 dbo.b_color

        /// <summary>
        /// GetColorSub
        /// </summary>
        public DbArray GetColorSub(DbBase db)
        {
            // All columns of the colours whose states is 1.
            string sql = @"SELECT * FROM b_color WHERE states = 1";
            return db.Query(sql, new { });
        }

        #endregion

        #region 款式编码编号 款式编码层数 dbo.b_stynum_code dbo.b_stynumber

        /// <summary>
        /// GetCodeSub
        /// </summary>
        public DbArray GetCodeSub(DbBase db, string code, string parent_id)
        {
            // Children of one node within the layer named @code. Each row's id is a num_id that
            // can be passed back as parent_id to fetch the next level. The inner join drops nodes
            // whose cz_id has no b_looksub row, and labels follow GetCsub's value_str-name rule.
            string sql =
@"SELECT a.num_id AS id,
                            (case when isnull(b.value_str,'')=''
                            then name 
                            else b.value_str + '-' + b.name
                            end
                            ) AS s_name 
                            FROM b_stynum_code a 
                            inner join b_looksub b on a.cz_id=b.id
                            WHERE a.parent_id=@parent_id 
                            and a.look_code=(SELECT id FROM b_stynumber WHERE num_value=@code)
                            order by b.showorder,b.lookid,b.name;";
            return db.Query(sql, new { code = code, parent_id = parent_id });
        }

        /// <summary>
        /// 款式<类型带>
        /// </summary>
        public DbArray GetCodeStyleload(DbBase db)
        {
            // Returns the layer that owns the parent node of a '价格带' node, that is, the layer the
            // price-band nodes hang under. TOP 1 has no ORDER BY, so when price-band nodes have
            // parents in different layers, which parent is used is not fixed.
            string sql = @"SELECT a.* FROM b_stynumber a
                            INNER JOIN b_stynum_code b ON a.id=b.look_code
                            WHERE b.num_id=(
                            SELECT TOP 1 a.parent_id FROM b_stynum_code a
                            INNER JOIN b_stynumber b ON a.look_code=b.id
                            WHERE b.num_value='价格带');";
            return db.Query(sql, new { });
        }

        /// <summary>
        /// 款式<类型带 子集>
        /// </summary>
        public DbArray GetCodeStyleSubload(DbBase db)
        {
            // Nodes that are the parent of at least one '价格带' node, deduplicated by (cz_id,
            // num_value). The cz_id here is the value GetCodeStyleSub and GetCodeStyle take as
            // parent_id.
            string sql = @"SELECT sub.cz_id AS cz_id,sub.num_value 
                        FROM b_stynum_code sub
                        WHERE EXISTS(
                        SELECT distinct a.parent_id FROM b_stynum_code a
                        INNER JOIN b_stynumber b ON a.look_code=b.id
                        WHERE b.num_value='价格带' AND sub.num_id=a.parent_id)
                        group by cz_id,num_value;";
            return db.Query(sql, new { });
        }

        /// <summary>
        /// 款式<价格带子集>
        /// </summary>
        public DbArray GetCodeStyleSub(DbBase db, string parent_id)
        {
            // parent_id is an option id (cz_id), resolved to the first node that uses that option.
            // The result is that node's children in the '价格带' layer, with id as num_id. If several
            // nodes use the option, TOP 1 without ORDER BY leaves the chosen node unfixed.
            string sql =
@"SELECT a.num_id AS id,b.name AS s_name 
                            FROM b_stynum_code a 
                            inner join b_looksub b on a.cz_id=b.id 
                            WHERE a.parent_id=(select top 1 num_id from b_stynum_code where cz_id=@parent_id) AND a.look_code=(SELECT id FROM b_stynumber WHERE num_value='价格带')
                            order by b.showorder,b.lookid,b.name;";
            return db.Query(sql, new { parent_id = parent_id });
        }

        /// <summary>
        /// GetCodeload
        /// </summary>
        public DbArray GetCodeload(DbBase db)
        {
            // Layers in num_type order, the order that the num_type comparisons in this class rely
            // on.
            string sql = @"SELECT * FROM b_stynumber ORDER BY num_type;";
            return db.Query(sql, new { });
        }

        /// <summary>
        /// 款式类型 //款式价格带
        /// </summary>
        public DbArray GetCodeStyle(DbBase db,string parent_id)
        {
            // Runs the same query as GetCodeStyleSub.
            string sql =
@"SELECT a.num_id AS id,b.name AS s_name 
                        FROM b_stynum_code a 
                        inner join b_looksub b on a.cz_id=b.id
                        WHERE a.parent_id=(select top 1 num_id from b_stynum_code where cz_id=@parent_id) 
                        AND a.look_code=(SELECT id FROM b_stynumber WHERE num_value='价格带')
                        order by b.showorder,b.lookid,b.name;";
            return db.Query(sql, new { parent_id = parent_id });
        }
        /// <summary>
        /// 款式类型 //款式价格带名称
        /// </summary>
        public DbArray GetCodeSxStyle(DbBase db, string cz_id)
        {
            // Normalises the list into a comma-wrapped string: the input "'3', 5" becomes ",3,5,".
            // The SQL wraps each cz_id in commas the same way, so ',3,' matches 3 but not 13. Null
            // or empty input gives ",,", which matches no non-empty cz_id.
            StringBuilder ids = new StringBuilder(",");
            foreach (string part in (cz_id ?? string.Empty).Split(','))
            {
                ids.Append(part.Trim().Trim('\'').Trim()).Append(',');
            }
            string sql = @"SELECT cz_id,num_value 
                        FROM b_stynum_code 
                        WHERE CHARINDEX(',' + CAST(cz_id AS NVARCHAR(100)) + ',', @cz_id) > 0
                        group by num_value,cz_id;";
            return db.Query(sql, new { cz_id = ids.ToString() });
        }

        /// <summary>
        /// 更新价格带关联的编码层
        /// </summary>
        public DbArray UpdateCodeStyle(DbBase db,string num_join)
        {
            // @num_join is a layer name, not an id. It is looked up in b_stynumber, and that
            // layer's id is stored as num_join on the '价格带' layer. A name with no layer throws
            // ResultException, and nothing is updated.
            DbObject stynumber = db.QueryItem(@"SELECT id FROM dbo.b_stynumber WHERE num_value = @num_join", new { num_join = num_join });

            if (stynumber.Count > 0)
            {
                string sql = @"UPDATE dbo.b_stynumber SET num_join = @num_join WHERE num_value='价格带';";
                return db.Query(sql, new { num_join = stynumber.GetString("id") });
            }
            else
            {
                throw new ResultException("该款式属性未设置编码层数！");
            }
        }

        /// <summary>
        /// 款式类型名称 //款式类型子集 
        /// </summary>
        public DbArray GetCodeStyleLookSub(DbBase db)
        {
            StringBuilder sb = new StringBuilder();
            // Layers that come before '价格带' in num_type order. With no '价格带' layer the subquery is
            // NULL, the comparison is never true, and no rows are returned.
            sb.AppendLine(@"
SELECT a.*
FROM b_stynumber AS a
WHERE a.num_type < (SELECT num_type FROM b_stynumber WHERE num_value='价格带')");
            return db.Query(sb.ToString(), new { });
        }

        /// <summary>
        /// 删除价格带编码
        /// </summary>
        public DbArray GetCodeStyleDel(DbBase db)
        {
            // Removes every node of the '价格带' layer; the layer row itself stays.
            string sql = @"DELETE b_stynum_code WHERE look_code=(SELECT id FROM b_stynumber WHERE num_value='价格带');";
            return db.Query(sql, new { });
        }

        /// <summary>
        /// 获取code层数 
        /// </summary>
        public DbArray GetCodeSubload(DbBase db, int num_type)
        {
            // Nodes whose own num_type equals @num_type, returned only while that type is below
            // the '价格带' layer's. Asking for the price-band type or a later one returns nothing.
            // Labels follow GetCsub's value_str-name rule.
            string sql =
@"
SELECT a.num_id AS id, (CASE WHEN ISNULL(b.value_str, '') = '' THEN name ELSE b.value_str + '-' + b.name END) AS s_name
FROM b_stynum_code a
INNER JOIN b_looksub b ON a.cz_id = b.id
WHERE a.num_type = @num_type
AND a.num_type < (SELECT a.num_type FROM b_stynumber a WHERE a.num_value = '价格带')
ORDER BY b.showorder, b.lookid, b.name;";
            return db.Query(sql, new { num_type = num_type });
        }

        /// <summary>
        /// 获取稽核归属code层数
        /// </summary>
        public DbArray GetCodeCgSub(DbBase db,string code)
        {
            // Every node of the named layer regardless of parent, with id as num_id. Unlike
            // GetBmsub there is no grouping, so equal values under different parents each get
            // their own row number.
            string sql = @"SELECT ROW_NUMBER() OVER(ORDER BY num_value) AS code,num_id AS id,num_value AS s_name FROM b_stynum_code WHERE look_code=(SELECT id FROM b_stynumber WHERE num_value=@code);";
            return db.Query(sql, new { code = code});
        }

        /// <summary>
        /// 档期 // 季节 
        /// </summary>
        public DbArray GetDJCodeSub(DbBase db, string parent_id)
        {
            // Children of a node, leaving out '价格带' nodes. With no '价格带' layer the subquery is
            // NULL, the <> test is never true under default NULL handling, and no children are
            // returned.
            string sql =
@"SELECT a.num_id AS id,
                            (case when isnull(b.value_str,'')=''
                            then name 
                            else b.value_str + '-' + b.name
                            end
                            ) AS s_name 
                            FROM b_stynum_code a 
                            inner join b_looksub b on a.cz_id=b.id 
                            WHERE a.parent_id=@parent_id 
                            AND a.look_code<>(SELECT id FROM b_stynumber WHERE num_value='价格带')
                            order by b.showorder,b.lookid,b.name;";
            return db.Query(sql, new { parent_id = parent_id });
        }

        /// <summary>
        /// 修改编码层数
        /// </summary>
        public DbArray CodingSchemeUpdate(DbBase db, string numtype,string num_join)
        {
            // Sets num_join on every layer whose num_type equals @numtype.
            string sql = @"UPDATE dbo.b_stynumber SET num_join=@num_join WHERE num_type=@numtype;";
            return db.Query(sql, new { numtype = numtype, num_join = num_join });
        }

        /// <summary>
        /// 修改编码
        /// </summary>
        public DbArray CodingUpdate(DbBase db, string number)
        {
            // There is no WHERE clause, so the number column is set on every layer row.
            string sql = @"UPDATE dbo.b_stynumber SET number=@number;";
            return db.Query(sql, new { number = number });
        }

        /// <summary>
        /// 删除编码层数
        /// </summary>
        public void CodingSchemeDel(DbBase db, string numtype)
        {
            string sql = "";
            // numtype "1" deletes every layer from type 1 up, including '价格带' and any later
            // layers. Any other value deletes from numtype up to, but not including, '价格带': with
            // '价格带' at type 5, "3" removes types 3 and 4. Only layer rows are deleted;
            // CodingSchemeSubDel removes the nodes. The test is an exact string match, so " 1"
            // takes the second branch.
            if (numtype == "1")
            {
                sql = @"DELETE b_stynumber WHERE num_type >= @numtype;";
            }
            else
            {
                sql = @"DELETE b_stynumber WHERE num_type >= @numtype AND num_type<(SELECT num_type FROM b_stynumber WHERE num_value='价格带');";
            }
            db.Execute(sql, new { numtype = numtype });
        }

        /// <summary>
        /// 价格带之前删除编码层数
        /// </summary>
        public void CodingSchemeSubDel(DbBase db, string numtype)
        {
            // Node counterpart of CodingSchemeDel's second branch, keyed by each node's own
            // num_type; '价格带' nodes and later ones stay.
            string sql = @"DELETE b_stynum_code WHERE num_type >= @numtype AND num_type < (SELECT num_type FROM b_stynumber WHERE num_value='价格带');";
            db.Execute(sql, new { numtype = numtype});
        }

        /// <summary>
        /// 删除编码层父节点
        /// </summary>
        public DbArray CodingSchemeSubDelpar(DbBase db, string numtype,string parent_id)
        {
            // Deletes the node's direct children and then the node itself, so only one level below
            // it is removed.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(@"DELETE b_stynum_code WHERE parent_id=@parent_id;");
            sb.AppendLine(@"DELETE b_stynum_code WHERE num_id=@parent_id;");
            return db.Query(sb.ToString(), new { numtype = numtype, parent_id = parent_id });
        }

        /// <summary>
        /// 删除编码层父节点
        /// </summary>
        public DbArray CodingSchemeSubDelj(DbBase db, string numtype, string parent_id)
        {
            // Deletes the node alone; its children keep their parent_id.
            string sql = @"DELETE b_stynum_code WHERE num_id=@parent_id;";
            return db.Query(sql, new { numtype = numtype, parent_id = parent_id });
        }

        /// <summary>
        /// 删除价格带子节点
        /// </summary>
        public DbArray CodingSchemeSubDeljg(DbBase db, string numtype, string parent_id)
        {
            // Removes only the node's children in the '价格带' layer; the node and its other children
            // stay.
            string sql = @"DELETE b_stynum_code WHERE parent_id=@parent_id and look_code=(select id from b_stynumber where num_value='价格带');";
            return db.Query(sql, new { numtype = numtype, parent_id = parent_id });
        }

        /// <summary>
        /// 删除颜色父节点
        /// </summary>
        public DbArray CodingSchemeSubDelColor(DbBase db, string numtype, string parent_id)
        {
            // Runs the same two deletes as CodingSchemeSubDelpar: direct children first, then the
            // node.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(@"DELETE b_stynum_code WHERE parent_id=@parent_id;");
            sb.AppendLine(@"DELETE b_stynum_code WHERE num_id=@parent_id;");
            return db.Query(sb.ToString(), new { parent_id = parent_id });
        }

        /// <summary>
        /// 删除规格节点
        /// </summary>
        public DbArray CodingSchemeSubDelSize(DbBase db, string numtype, string parent_id)
        {
            // Here parent_id holds the id of the node to delete; its children are left in place.
            string sql = @"DELETE b_stynum_code WHERE num_id=@parent_id;";
            return db.Query(sql, new { parent_id = parent_id });
        }

        /// <summary>
        /// 清空编码方案
        /// </summary>
        public DbArray CodingSchemeClear(DbBase db)
        {
            // Nodes are deleted before layers, so no node refers to a deleted layer between the
            // two statements.
            string sql = @"DELETE b_stynum_code;
                            DELETE b_stynumber;";
            return db.Query(sql, new { });
        }

        /// <summary>
        /// 清空编码方案
        /// </summary>
        public DbArray CodingSchemeSubClear(DbBase db)
        {
            // Clears all nodes but keeps the layer rows.
            string sql = @"DELETE b_stynum_code;";
            return db.Query(sql, new { });
        }

        /// <summary>
        /// Add
        /// </summary>
        public void Add(DbBase db, Object data)
        {
            db.Insert("b_stynumber", data);
        }

        /// <summary>
        /// AddSub
        /// </summary>
        public void AddSub(DbBase db, Object data)
        {
            db.Insert("b_stynum_code", data);
        }

        /// <summary>
        /// GetStynumber
        /// </summary>
        public DbObject GetStynumber(DbBase db, string code)
        {
            string sql = @"SELECT * FROM b_stynumber WHERE num_value=@code;";
            return db.QueryItem(sql, new { code = code });
        }

        /// <summary>
        /// GetColor
        /// </summary>
        public DbArray GetColor(DbBase db, string code)
        {
            // Colours of the colour group @code, shaped like node columns: id as cz_id and
            // '[colorid]colorname' as num_value, so colorid '01' with colorname 'Red' gives
            // '[01]Red'. A NULL colorid or colorname makes num_value NULL under default
            // concatenation settings.
            string sql = @"SELECT id AS cz_id,'['+colorid+']' + colorname as num_value FROM dbo.b_color WHERE st_colour=@code;";
            return db.Query(sql, new { code = code });
        }

        /// <summary>
        /// Getnumid
        /// </summary>
        public DbArray Getnumid(DbBase db, string code)
        {
            // Every node id that uses the option, across all layers and parents.
            string sql = @"SELECT num_id 
                    FROM b_stynum_code where cz_id=@code;";
            return db.Query(sql, new { code = code });
        }

        /// <summary>
        /// Checksize
        /// </summary>
        public DbObject Checksize(DbBase db, string code)
        {
            StringBuilder sb = new StringBuilder();
            // Finds a node that uses the option anywhere in the scheme; CheckSub narrows the same
            // test to one parent.
            sb.AppendLine("select * from b_stynum_code where cz_id=@code");
            return db.QueryItem(sb.ToString(), new { code = code });
        }

        /// <summary>
        /// CheckSub
        /// </summary>
        public DbObject CheckSub(DbBase db, string code,string parent_id)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("select * from b_stynum_code where cz_id=@code and parent_id=@parent_id");
            return db.QueryItem(sb.ToString(), new { code = code, parent_id = parent_id });
        }

        /// <summary>
        /// GetPurchPlanSupplierInfo
        /// </summary>
        public DbObject GetPurchPlanSupplierInfo(DbBase db, CloudParamEntity p)
        {
            StringBuilder sb = new StringBuilder();
            // Returns the supplier with this id only when states is above zero; a NULL states
            // counts as 0, so no row is returned.
            sb.AppendLine(
@"
SELECT TOP 1 supplierid,s_name,f_name,st_lx_name,st_add,comment
FROM dbo.b_supplier AS a
WHERE a.id = @id AND ISNULL(a.states,0) > 0
ORDER BY cr_date");
            return db.QueryItem(sb.ToString(), new { id = p.Get("id").Value });
        }
        #endregion


        /// <summary>
        /// Rows carry a row number as code, num_id as id and num_value as s_name, as GetCodeCgSub
        /// builds them.
        /// </summary>
        public DbArray GetCodingSchemeColorSystem(DbBase db, CloudParamEntity p)
        {
            // The nodes of the colour-system (色系) layer.
            return GetCodeCgSub(db, "色系");
        }

       public DbArray GetCodingSchemeColor(DbBase db, CloudParamEntity p)
        {
            // The colour nodes under the colour-system node id.
            string sql = @"SELECT num_id AS id,num_value AS s_name,cz_id FROM b_stynum_code
WHERE parent_id=@id AND look_code=(SELECT id FROM b_stynumber WHERE num_value='颜色') ORDER BY num_value;";
            // The node id comes from p's "id" entry. Only nodes in the layer named '颜色' are
            // returned, each with cz_id pointing at its colour option.
            return db.Query(sql, new { id = p.Get("id").Value });
        }


        public void DeleteCodingSchemeColorSystem(DbBase db, string id)
        {
            // The colour-system node goes with its colour nodes, as CodingSchemeSubDelColor does.
            CodingSchemeSubDelColor(db, "7", id);
        }

        public void DeleteCodingSchemeColor(DbBase db, string id)
        {
            // Removes just the colour node with this num_id; nothing under it is touched.
            CodingSchemeSubDelSize(db, "7", id);
        }


    }
}
