/*
 * Manages form plugin buttons stored in table s_formplugin and caches the enabled ones in Redis.
 * The menu lookup maps the request's menuid to a formtype, returns the cached JSON for that
 * formtype if present, and otherwise queries enabled rows ordered by showorder and code, caching
 * the result only when it is non-empty. Add and edit run checkEdit before writing, and the state
 * change clears the cached menu for the given formtype so the next lookup rereads the table. Cache
 * keys are built by sytemKey, which includes the base database name, followed by the formtype
 * number.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.BusinessLogic.param;
using Cloud.Public.BusinessLogic.system;
using Cloud.Public.Entity;
using System.Data;

namespace GARLAVEX.Archives.BusinessLogic
{
    [ApiAttr("系统平台-档案管理-业务处理")]
    public class BLSystem  : BaseBusiness
    {
        #region  业务插件-获取菜单
        /// <summary>
        /// 业务插件-获取菜单
        /// </summary>
        /// <returns></returns>
        [ApiAttr("archives.system.formplugin.menu.get","业务插件-获取菜单")]
        public CloudDataEntity formPluginGetMenu()
        {
            CloudDataEntity dataEntity = new CloudDataEntity();
            int formtype = 0;
            // Every menuid other than 1020109 falls back to formtype 0.
            int menuid = self.Get("menuid").AsInt32;
            if (menuid == 1020109)
            {   
                formtype = 1;           //国外模式
            }
            // Example: for menuid 1020109 the key is sytemKey() followed by "1"; any other menuid
            // gives sytemKey() followed by "0".
            string key = sytemKey() + formtype.ToString();
            using (RedisHelper redis = new RedisHelper())
            {
                // On a cache hit the database is not opened at all.
                if (redis.ExistsKey(key))
                {
                    dataEntity.Data = redis.GetString(key);
                }
                else
                {
                    using (DbBase db = self.GetDbBase())
                    {
                        DbArray dbArray = db.Query(@"SELECT * FROM s_formplugin  WHERE formtype = @formtype AND states = 1
ORDER BY showorder,code;", new {formtype});

                        // An empty result is not cached, so each later call queries the table
                        // again until an enabled row exists.
                        if (dbArray.IsEmpty() == false)
                        {

                            redis.Set(key, dbArray.AsJson(), 31536000);
                        }
                        dataEntity.Data = dbArray.AsJson();
                    }

                }
             }
            
            
            return dataEntity;
        }
        #endregion
        #region 业务插件-新增
        /// <summary>
        /// 业务插件-新增
        /// </summary>
        [ApiAttr("archives.system.formplugin.item.add","业务插件-新增")]
        public void formpluginAdd()
        {
            DbObject obj = self.GetDbObject;
                using (DbBase db = self.GetDbBase())
                {
                    // checkEdit reads formtype, id, code and name from this same object, so the
                    // request must carry them all for the duplicate check to match the intended
                    // rows.
                    checkEdit(db, obj);
                    // A new plugin is stored with states 0, and the menu query returns only states
                    // = 1, so it appears in the menu only after formpluginEditStates enables it;
                    // that call also clears the cached menu.
                    db.Insert("s_formplugin", new
                    {
                        id=obj.GetValue("id"),
                        formtype=obj.GetValue("formtype"),
                        code=obj.GetValue("code"),
                        states=0,
                        name=obj.GetValue("name"),
                        form_pos=obj.GetValue("form_pos"),
                        button_type=obj.GetValue("button_type"),
                        param_type=obj.GetValue("param_type"),
                        param_url=obj.GetValue("param_url"),
                        form_states= obj.GetValue("form_states"),
                        showorder=obj.GetValue("showorder"),
                        comment= obj.GetValue("comment")
                    });
                }
        }
        #endregion
        #region 业务插件-修改
        /// <summary>
        /// 业务插件-修改
        /// </summary>
        [ApiAttr("archives.system.formplugin.item.edit", "业务插件-修改")]
        public void formpluginEdit()
        {
            DbObject obj = self.GetDbObject;
                using (DbBase db = self.GetDbBase())
                {
                    checkEdit(db, obj);
                    // Only the row matching id is updated; formtype is not in the column list, so
                    // a plugin keeps the formtype it was created with.
                    db.Update("s_formplugin", new
                    {
                        code=obj.GetValue("code"),
                        states = obj.GetValue("states"),
                        name = obj.GetValue("name"),
                        form_pos = obj.GetValue("form_pos"),
                        button_type = obj.GetValue("button_type"),
                        param_type = obj.GetValue("param_type"),
                        param_url = obj.GetValue("param_url"),
                        form_states = obj.GetValue("form_states"),
                        showorder = obj.GetValue("showorder"),
                        comment = obj.GetValue("comment")
                    },new { id = obj.GetValue("id") });
                }
        }
        #endregion
        #region 业务插件-删除
        /// <summary>
        /// 业务插件-删除
        /// </summary>
        [ApiAttr("archives.system.formplugin.item.del","业务插件-删除")]
        public void formpluginDel()
        {
            DbObject obj = self.GetDbObject;
                using (DbBase db = self.GetDbBase())
                {
                    // Deletion is by id alone; checkEdit is not called here.
                    db.Delete("s_formplugin", new { id = obj.GetString("id") });
                }
        }
        #endregion
        #region 业务插件-状态编辑
        /// <summary>
        /// 业务插件-状态编辑
        /// </summary>
        [ApiAttr("archives.system.formplugin.states.edit","业务插件-状态编辑")]
        public void formpluginEditStates()
        {
            string id = self.Get("id").Value;
            int states = self.Get("states").AsInt32;
            string formtype = self.Get("formtype").Value;
            using (DbBase db = self.GetDbBase())
            {

                // states is stored as read from the request; the menu lookup treats only 1 as
                // enabled.
                db.Update("s_formplugin", new { states = states }, new { id });

            }
            // The cached menu is cleared on every state change, so enabling a button shows it too.
            // formtype comes from the request, so it must match the formtype the row was cached
            // under for the right key to be removed.
            string key = sytemKey() +formtype;
            using (RedisHelper redis = new RedisHelper())
            {
                if (redis.ExistsKey(key))
                {
                    redis.Remove(key);
                }
            }
       
        }
        #endregion
        #region 系统缓存key
            private string sytemKey() {
                // The key embeds CloudHelper.BaseDB(), so each base database has its own cached
                // menus; callers append the formtype.
                return "cloudstore.system.params:database." + CloudHelper.BaseDB() + ".pluginmenus.buttons.";
            }
        #endregion
        #region 检查数据
        /// <summary>
        /// 检查编辑数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="data"></param>
        private void checkEdit(DbBase db,DbObject data)
        {
            // Each failed check calls ShowRaiseMessage with its own message, in this order: code,
            // name, button type, plugin URL, then uniqueness.
            if (data.IsNullOrEmpty("code"))
            {
                self.ShowRaiseMessage("编号不能为空！");
            }
            if (data.IsNullOrEmpty("name"))
            {
                self.ShowRaiseMessage("菜单名称不能为空！");
            }
            if (data.IsNullOrEmpty("button_type"))
            {
                self.ShowRaiseMessage("按钮类型不能为空！"); 
            }
            if (data.IsNullOrEmpty("button_type"))
            {
                self.ShowRaiseMessage("按钮类型不能为空！");
            }
            if (data.IsNullOrEmpty("param_url"))
            {
                self.ShowRaiseMessage("插件地址不能为空！");
            }
             
            // The DbObject supplies @formtype, @id, @code and @name. The id <> @id clause keeps a
            // row from clashing with itself on edit; a code or name already used by another row of
            // the same formtype fails the check, while other formtypes may reuse them.
            if (db.ExistsSql(@"select id from s_formplugin 
where formtype=@formtype and id <> @id and(code = @code or name = @name);", data))
            {
                self.ShowRaiseMessage("编号或名称不能重复！");
            }
        } 
        #endregion

    }
}
