// Replaces Cloud.Public.BusinessLogic.system and .param: the user's data rights, document price refresh and the system parameter set.
using Cloud.Public;
using Cloud.Public.BusinessLogic.param;
using Cloud.Public.Entity;

namespace Cloud.Public.BusinessLogic.system
{
    /// <summary>
    /// The signed-in user's data rights (plat_user_data: user, kind, id), which the permission
    /// helpers read. Applying an entity gives the user rights on it.
    /// </summary>
    public class BLUserDataPower
    {
        private readonly CloudParamEntity p;

        public BLUserDataPower(CloudParamEntity p) { this.p = p; }

        public void ApplySupplier(DbFactory db, string id) { Apply(db, "supplier", id); }

        public void ApplyDepot(DbFactory db, string id) { Apply(db, "depot", id); }

        public void ApplyMerchant(DbFactory db, string id) { Apply(db, "merchant", id); }

        /// <summary>Gives the user the style and its enabled sizes.</summary>
        public void ApplyStyle(DbFactory db, string id)
        {
            Apply(db, "style", id);
            foreach (DbObject size in db.Query("select size_id from b_stylesubs where style_id = @id and states = 1", new { id }))
            {
                Apply(db, "size", size.GetString("size_id"));
            }
        }

        private void Apply(DbFactory db, string kind, string id)
        {
            db.Execute(@"insert into plat_user_data (user_id, data_type, data_id)
select cast(@user_id as varchar(50)), cast(@data_type as varchar(20)), cast(@data_id as varchar(50))
where not exists (select 1 from plat_user_data where user_id = @user_id and data_type = @data_type and data_id = @data_id)",
                new { user_id = p.UserId, data_type = kind, data_id = id });
        }
    }
}

namespace Cloud.Public.BusinessLogic.system
{
    /// <summary>Refreshes a business document's prices from the current style and SKU prices.</summary>
    public class BLStylePriceRefreshPublic
    {
        private static readonly string[] documents = { "indent", "plan", "indepotplan", "indepot", "outdepotplan", "outdepot", "quota", "sell",
            "outindentsq", "outindentset", "moveplan", "move", "msell" };

        public BLStylePriceRefreshPublic(CloudParamEntity p) { }

        /// <summary>The style rows (u_*style) and detail rows (u_*sub) of document code take the current prices.</summary>
        public void RefreshPricePublic(DbFactory db, string code, int menuid)
        {
            foreach (string d in documents)
            {
                db.Execute("update a set a.x_price = b.x_price, a.j_price = b.j_price, a.j_cost = b.j_cost from u_" + d + "style a, b_style b where a.style_id = b.id and a.code = @code;"
                    + "update a set a.x_price = b.x_price, a.j_price = b.j_price, a.j_cost = b.j_cost from u_" + d + "sub a, b_clothing b where a.clothing_id = b.id and a.code = @code;", new { code });
            }
        }
    }
}

namespace Cloud.Public.BusinessLogic.param
{
    /// <summary>A parameter set keyed by P-code: the JSON objects of its rows' params_value merged into one.</summary>
    public class ParamsEntity : DbObject
    {
        public static ParamsEntity Load(DbFactory db, string sql, object param = null)
        {
            ParamsEntity all = new ParamsEntity();
            foreach (DbObject row in db.Query(sql, param))
            {
                DbObject values = row.GetString("params_value").JsonToDbObject();
                if (values == null) continue;
                foreach (var v in values) all[v.Key] = v.Value;
            }
            return all;
        }
    }
}

namespace Cloud.Public.Entity
{
    public static class SystemParamsHelper
    {
        /// <summary>The system parameters, from s_sysparams in the base database.</summary>
        public static ParamsEntity GetParams()
        {
            using (DbBase db = new DbBase())
            {
                return ParamsEntity.Load(db, "select params_value from s_sysparams");
            }
        }
    }
}
