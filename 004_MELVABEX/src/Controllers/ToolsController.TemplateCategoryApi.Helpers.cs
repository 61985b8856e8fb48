using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    /// <summary>The API actions of ToolsController.TemplateCategoryApi: each is the by-name request its name gives.</summary>
    public partial class ToolsController
    {
        /// <summary>The members the API handlers name by id.</summary>
        private List<User> users;

        private MemberShip _memberShip
        {
            get { return curr; }
        }

        /// <summary>
        /// Runs the by-name request the action's name gives ("APIList" + X lists X, "Add" + X saves X) with the handlers
        /// the action attaches; the reply is written by the request.
        /// </summary>
        private ActionResult Deal(Action<SysActionResult> attach)
        {
            users = EntityFactory.Create<User>().ToList();
            var ret = new SysActionResult();
            attach(ret);
            var action = ControllerContext.RouteData.GetRequiredString("action");
            if (action.StartsWith("APIList"))
                request.QueryString(action.Substring("APIList".Length), null, ret);
            else if (action.StartsWith("Add"))
                request.Update(action.Substring("Add".Length), null, ret);
            return new EmptyResult();
        }

        /// <summary>The request's fields: its JSON body's properties, or its form and query-string fields.</summary>
        private Dictionary<string, JToken> GetJObject()
        {
            return (MELVABEX.Utils.MELVABEXDynamicBinder.Posted(Request) as JObject ?? new JObject()).Properties().ToDictionary(p => p.Name, p => p.Value);
        }

        /// <summary>Marks the property written by the handler (or not).</summary>
        private static void SendResult(ParsePropEventArgs args, bool handled)
        {
            args.Handled = handled;
        }
    }
}
