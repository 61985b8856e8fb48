using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    /// <summary>The API actions of ToolsController.13: each is the by-name request its name gives.</summary>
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
            Request.InputStream.Position = 0;
            var body = new System.IO.StreamReader(Request.InputStream).ReadToEnd();
            if (body.TrimStart().StartsWith("{"))
                return JObject.Parse(body).Properties().ToDictionary(p => p.Name, p => p.Value);
            var fields = new Dictionary<string, JToken>();
            foreach (var key in Request.Params.AllKeys.Where(k => k != null && (Request.Form[k] != null || Request.QueryString[k] != null)))
                fields[key] = Request.Params[key];
            return fields;
        }

        /// <summary>Marks the property written by the handler (or not).</summary>
        private static void SendResult(ParsePropEventArgs args, bool handled)
        {
            args.Handled = handled;
        }
    }
}
