/*
 * Writes one style attribute row into b_styleattr as an upsert keyed on the style_id and look_id
 * pair, so repeated calls for the same pair update that row instead of adding another. A new row
 * records the creator fields, while an existing row takes the new looksub_id and the updater
 * fields.
 */
using Cloud.Public;
using System.Text;

namespace GARLAVEX.Archives.DataAccess
{
    [ApiAttr("款式属性档案数据处理")]
    public class DAStyleAttr
    {
        public void Edit(DbBase db, object p)
        {
            StringBuilder sb = new StringBuilder();
            // The object p must carry all seven named parameters, because the USING row selects
            // each one even where the branch that runs ignores it.
            sb.AppendLine(@"MERGE b_styleattr AS aa
                             USING
                             (
	                           SELECT @style_id AS style_id,@look_id AS look_id,@looksub_id AS looksub_id,@cr_name AS cr_name ,@cr_date AS cr_date,@update_name AS update_name,@update_date AS update_date
	                            ) AS bb ON aa.style_id= bb.style_id AND aa.look_id=bb.look_id
                                WHEN NOT MATCHED
                                THEN INSERT(style_id,look_id,looksub_id,cr_name,cr_date)
                                VALUES(bb.style_id,bb.look_id,bb.looksub_id,bb.cr_name,bb.cr_date)
                                WHEN MATCHED THEN UPDATE 
                                SET aa.style_id=bb.style_id,
	                                aa.look_id=bb.look_id,
	                                aa.looksub_id=bb.looksub_id,
	                                aa.update_name=bb.update_name,
	                                aa.update_date=bb.update_date;
                                ");
            db.Execute(sb.ToString(), p);
        }

    }
}
