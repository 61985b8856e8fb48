/*
 * Builds a callback that configures how a SysActionResult serializes a complaint. When the End
 * pass runs, it adds permission flags based on the complaint's creator. A dictionary handler is
 * registered for ComplaintsState. AddBy is replaced by a compact user object.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using Brivenex.QDF.LinqToHqlProvider;
using MELVABEX.Utility;
using Brivenex.QDF.IDAL;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using NPOI.SS.UserModel;
using NHibernate;

namespace MELVABEX.Controllers
{
    public partial class ServicesController
    {
        Action<SysActionResult> DoInitial(Complaints model, ICBCRMQueryFactory factory, MemberShip memberShip, long id)
        {
            return ret =>
            {
                ret.OnParseEntity += (sender, args) =>
                {
                    var act = (string)args.PropName;
                    // Only the End pass adds the flags, so each entity receives showModify and
                    // showEnd once.
                    if (act != "End")
                        return;
                    // A complaint with no creator is checked against owner id 0.
                    var addBy = model.AddBy == null ? 0 : model.AddBy.Id;
                    args.JObject.Add("showModify", memberShip.HasAuthorize(3050003L, addBy, AuthCheckBehavior.Return));
                    args.JObject.Add("showEnd", memberShip.HasAuthorize(3050004L, addBy, AuthCheckBehavior.Return));
                };
                ret.OnParseProp += this.OnParseDict(factory, "ComplaintsState", (List<long>)null);
                ret.OnParseProp += (sender, args) =>
                {
                    if (!args.PropName.Equals("AddBy"))
                        return;
                    // When the value is not a User, nothing is added for AddBy.
                    var user = args.Val as User;
                    if (user != null)
                    {
                        var re = new JObject();
                        re.Add("UserName", user.UserName);
                        re.Add("DisplayVal", user.FullName);
                        re.Add("Val", user.Id);
                        args.JObject.Add((string)args.PropName, re);
                    }
                    // This is set whether or not a user was found, so this handler claims AddBy in
                    // both cases.
                    args.Handled = true;
                };
            };
        }
    }
}
