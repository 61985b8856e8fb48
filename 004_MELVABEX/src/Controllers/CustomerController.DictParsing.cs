/*
 * Builds a per-property callback that rewrites selected customer properties into display-friendly
 * JSON while a query result is serialized. The appellation dictionary and the user list for owner
 * lookup are loaded once, when the callback is built, and are then captured and reused on every
 * call. Manager and customer objects are replaced by small id/name objects, the owner id gains
 * name fields, and the appellation id gains its dictionary text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

using Brivenex.QDF.Core;

using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 客戶管理控制器
    /// </summary>
    public partial class CustomerController : BaseController
    {
        #region parse
        private EventHandler<ParsePropEventArgs> OnParseDict(ICBCRMQueryFactory factory, string name,List<long> ids)
        {
            var appeList = GetDicts(null, Dict.Appellation)[Dict.Appellation];
            var belongs = belong;
            if (Consts.PageType.GET_MY_MANAGE.Equals(name))
            {
                // On the "my manage" page, owner names are resolved against the subordinates of
                // the given ids instead of the `belong` field.
                belongs = GetSubord(ids);
            }
            return (sender, args) =>
            {
                // Null values get no extra fields, so a null manager, customer, owner or
                // appellation adds nothing.
                if (args.Val == null)
                    return;

               if (args.PropName == ManagerElm)
                {
                    var a = args.Val as User;
                    if (a != null)
                    {
                        var obj = new JObject();
                        obj.Add(UserNameKey, (JToken)a.UserName);
                        obj.Add(FullNameKey, (JToken)a.FullName);
                        obj.Add(Id, a.Id);

                        args.JObject.Add(args.PropName, obj);
                    }
                    // Handled is set even when the value is not a User, so no manager entry is
                    // added in that case.
                    args.Handled = true;
                    return;
                }

                if (args.PropName == CustomerElm)
                {
                    var entity = args.Val as Customer;
                    if (entity != null)
                    {
                        var obj = new JObject();
                        obj.Add(Name, (JToken)entity.Name);
                        obj.Add(Id, entity.Id);
                        args.JObject.Add(args.PropName, obj);
                    }
                    args.Handled = true;
                    return;
                }

               if (args.PropName == BelongElm)
               {
                   // Handled stays false here, unlike the manager and customer branches, so the
                   // owner fields are only added next to the property.
                   if (belongs != null)
                   {
                       User e = belongs.Where(b => b.Id.Equals(args.Val)).FirstOrDefault();

                       if (e != null)
                       {
                           args.JObject.Add(BelongNameElm, (JToken)e.FullName);
                           args.JObject.Add(BelongUserNameElm, (JToken)e.UserName);
                       }
                       return;
                   }
               }

                if (args.PropName == AppElm)
                {
                    var data = "";
                    // An id with no matching appellation still adds the name key, with an empty
                    // string as its value.
                    var dic = appeList.Find(m => m.Id.Equals(args.Val));
                    if (dic != null)
                        data = dic.Data;
                    args.JObject.Add(AppNameElm, (JToken)data);
                }
            };
        }
        #endregion
    }
}
