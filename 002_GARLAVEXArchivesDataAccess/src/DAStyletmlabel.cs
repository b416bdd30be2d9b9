/*
 * Reads and saves per-style label values in b_style_tmlabel and maintains the label field
 * definitions in b_style_tmlabelset. It also checks whether any definitions exist, whether a label
 * name is duplicated and whether a boxid is taken.
 */
using System;
using Cloud.Public;
using Cloud.Public.Entity;

namespace GARLAVEX.Archives.DataAccess
{
    public class DAStyletmlabel
    {
        //查询
        public DbObject query(DbBase db, string style_id)
        {
            // Only one row per style is returned, even if several exist.
            string sql = "select top 1 * from b_style_tmlabel where style_id=@style_id";

            return db.Single(sql, new { style_id = style_id });
        }

        //检查是否存在数据
        public bool checkData(DbBase db)
        {
            // True when at least one definition exists.
            string sql = "select top 1 1 from b_style_tmlabelset";

            return db.ExistsSql(sql);
        }
        //直接增加字段
        public void addFields(DbBase db, object p)
        {
            db.Insert("b_style_tmlabelset", p);
        }
        //检查是否存在
        public bool checkLabel(DbBase db, object p)
        {
            // p must carry id and fieldlabel. The row with that id is excluded, so a definition
            // being edited does not clash with its own label.
            string sql = @"select 1 from b_style_tmlabelset where id <>@id and fieldlabel=@fieldlabel";

            return db.ExistsSql(sql, p);
        }
        public void edit(DbBase db, object p, string id)
        {
            db.Update("b_style_tmlabelset", p, new { id = id });
        }

        //批量保存
        public void batchSave(DbBase db, object obj, string id)
        {
            // All existing labels for the style are deleted, then the new set is inserted.
            string sql = "delete from b_style_tmlabel where style_id=@id";
            db.Execute(sql, new { id = id });
            db.Insert("b_style_tmlabel", obj);
        }
        //检查指定卡位是否存在
        public bool existsFields(DbBase db, int boxid)
        {
            // True when a definition already uses this boxid.
            string sql = "select id from b_style_tmlabelset where boxid = @boxid";
            return db.ExistsSql(sql, new { boxid = boxid });
        }
    }
}
