/*
 * Saves Role entities and lists active users with their group and post names as JSON. The save
 * handler receives an entity through event arguments, writes it through the shared repository, and
 * attaches a property filter that shapes how the saved role serializes. GetPositions reads all
 * posts and users independently, matches each user to a post in memory, and returns the rows for
 * GET requests. The two methods share no state.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;
using MELVABEX.Utility;
using NHibernate;
using NHibernate.Linq;
using Spring.Context;
using Spring.Context.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using NHibernate.Mapping;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Data;
using Ionic.Zip;
using Exception = System.Exception;
using NHibernate.Bytecode;
using NHibernate.SqlTypes;
using NHibernate.Util;
using NHibernate.Transform;
namespace MELVABEX.Controllers
{
    public partial class SettingsController : BaseController
    {
        #region 岗位管理-岗位类型

        /// <summary>
        /// 保存角色
        /// </summary>
        protected void OnSave(object sender, ParseEntityEventArgs args)
        {
            // Dispatch is by runtime type name, so only an entity whose class is named Role is
            // saved; any other entity passes through untouched.
            switch (args.Entity.GetType().Name)
            {
                case "Role":
                    var ignoreProps = new List<string> { "Users" };
                    Role r = args.Entity as Role;
                    // A non-null Id marks an existing role, and RoleType is then added to the
                    // names the result filter drops.
                    if (r.Id != null)
                    {
                        ignoreProps.Add("RoleType");
                    }

                    // Saves the entity ("Users" and "RoleType" are no stored members of Role); the
                    // handler below shapes how the result serializes each property, skipping them.
                    QueryFactory.NRepository.Update(args.Entity, "", null);
                    var ret = new SysActionResult { Result = true, Data = args.Entity };
                    // The handler runs once per property while the result is serialized, and
                    // setting Handled drops that property. Users is dropped for a Role. RoleType
                    // is checked next and written as its GxRoleType member name. Any other name in
                    // ignoreProps is dropped.
                    ret.OnParseProp += ((sender1, args1) =>
                    {
                        if (args1.Entity is Role && args1.PropName.Equals("Users"))
                        {
                            args1.Handled = true;
                            return;
                        }
                        if (args1.PropName.Equals("RoleType"))
                        {
                            args1.Val = Enum.GetName(typeof(GxRoleType), args1.Val);
                        }
                        else if (ignoreProps.Contains(args1.PropName))
                        {
                            args1.Handled = true;
                        }
                    });
                    break;
            }

            return;
        }

        /// <summary>
        /// 获取职位
        /// </summary>
        /// <returns></returns>
        public JsonResult GetPositions()
        {
            // Posts are loaded once and searched in memory for each user rather than queried per
            // user.
            var posts = QueryFactory.Query<Post>().ToList();
            JArray arr = new JArray();
            foreach (var u in QueryFactory.Query<User>().ToList())
            {
                // Users in the recycle bin or marked unavailable get no row.
                if (u.InRecycleBin || !u.IsAvailable)
                {
                    continue;
                }
                JObject j = new JObject();
                j.Add("UserName", u.UserName);
                j.Add("Name", u.FullName);
                // A user without a group gets an empty GroupName.
                j.Add("GroupName", u.Group != null ? u.Group.Name : "");
                // If no post's Id equals the user's PositionId, FirstOrDefault yields null and
                // Post is written as null.
                j.Add("Post",posts.Where(m=>m.Id==u.PositionId).Select(m=>m.Name).FirstOrDefault());
                j.Add("Id", u.Id);
                arr.Add(j);
            }

            // The JSON rows go to MVC's serializer as plain dictionaries (it can't write JSON.NET tokens).
            return Json(arr.ToObject<List<Dictionary<string, object>>>(),JsonRequestBehavior.AllowGet);
        }
        #endregion
    }
}
