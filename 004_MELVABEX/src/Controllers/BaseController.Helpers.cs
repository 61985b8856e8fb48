using System;
using System.Collections.Generic;
using System.Linq;
using Brivenex.QDF.LinqToHqlProvider;
using System.Threading.Tasks;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Models.Exceptions;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    public partial class BaseController
    {
        /// <summary>
        /// Dictionary texts for the listed properties (see OnParseApplyDict); dids limits the
        /// dictionaries read.
        /// </summary>
        protected virtual EventHandler<ParsePropEventArgs> OnParseDict(ICBCRMQueryFactory factory, List<string> PropNames, List<long> dids = null)
        {
            var query = factory.Query<DictionaryData>();
            if (dids != null && dids.Count > 0)
                query = query.Where(d => d.DictionaryId.In(dids));
            return OnParseApplyDict(query.ToList(), PropNames);
        }

        /// <summary>
        /// Writes each listed property holding a user as {Id, Name} (the keys can be renamed).
        /// </summary>
        protected virtual EventHandler<ParsePropEventArgs> OnParseUser(string PropNames, string idKey = null, string nameKey = null)
        {
            var plist = PropNames.Split(',').ToList();
            return (sender, args) =>
            {
                var user = args.Val as User;
                if (args.Handled || user == null || plist.IndexOf(args.PropName) == -1)
                    return;
                args.Handled = true;
                args.JObject[args.PropName] = new JObject(new JProperty(idKey ?? "Id", user.Id), new JProperty(nameKey ?? "Name", user.FullName));
            };
        }

        /// <summary>True when the installation's licence is not Ok: the action filter then refuses the request.</summary>
        private bool ClientFlage()
        {
            return PELVORAAnswerBase.GetLicenseState() != LicenseState.Ok;
        }

        /// <summary>The system is ready once the application context is initialised (after installation).</summary>
        private bool IsSystemAvailable()
        {
            return MELVABEXAppContext.Inited;
        }

        /// <summary>
        /// Hands the request to the time-watch trace (TraceRequest, written out by WriteTimeWatchQueue)
        /// while its queue exists; BlockingQueue is left unset, so nothing is traced.
        /// </summary>
        private void SubmittedToCheckHandler()
        {
            if (BlockingQueue == null)
                return;
            Task.Factory.StartNew(TraceRequest, new { GetType().FullName, Request.InputStream, Request.Url }).ContinueWith(LogFaultedTask);
        }

        /// <summary>Runs the time-watch writer on its own task when the trace queue exists.</summary>
        private static void BackgroundStartupAction()
        {
            if (BlockingQueue != null)
                WriteTimeWatchQueue();
        }

        /// <summary>Writes which action a POST reached to the debug log.</summary>
        private void PostTracker(string actionName)
        {
            if (Request.HttpMethod == "POST")
                log.Debug("POST " + GetType().Name + "." + actionName);
        }

        /// <summary>Whether the action carries an attribute of this name (with or without the Attribute suffix).</summary>
        private static bool GetAttributeFlage(ActionExecutingContext filterContext, string name)
        {
            return filterContext.ActionDescriptor.GetCustomAttributes(true).Any(a => a.GetType().Name == name || a.GetType().Name == name + "Attribute");
        }

        /// <summary>Stand-in for the message table (none is shipped): gives back the key, no text of its own.</summary>
        protected string GetText(string key)
        {
            return key;
        }

        /// <summary>Set, the integrated check alone validates; unset (as here), the argument validators run after it.</summary>
        private bool _fluentValidation;

        /// <summary>MVC's validation of the bound arguments: true, with the messages joined, when it failed.</summary>
        private bool IntergratedVali(string actionName, string controllerName, out string errorMsg)
        {
            errorMsg = string.Join(",", ModelState.Values.SelectMany(v => v.Errors).Select(e => string.IsNullOrEmpty(e.ErrorMessage) && e.Exception != null ? e.Exception.Message : e.ErrorMessage));
            return !ModelState.IsValid;
        }

        private bool IntergratedFluent(string actionName, string controllerName, out string errorMsg)
        {
            return IntergratedVali(actionName, controllerName, out errorMsg);
        }

        /// <summary>An ajax call gets the validation failure as code 300; a page gets it in ViewData["ErrorMsg"].</summary>
        private void ErrorHandler(bool ajaxRequest, string errorMsg)
        {
            if (ajaxRequest)
                throw new MELVABEXException(errorMsg, "300", null);
            ViewData["ErrorMsg"] = errorMsg;
        }

        /// <summary>Background step known only by its name; nothing in the project says what it updates, so it only reports the run.</summary>
        private static void UpdateInernationalBackgroundServices(object sender, object e)
        {
            log.Debug("UpdateInernationalBackgroundServices");
        }

        /// <summary>Background step known only by its name; nothing in the project says what it does, so it only reports the run.</summary>
        private static void TemporaryStorageCustomer(object sender, object e)
        {
            log.Debug("TemporaryStorageCustomer");
        }

        /// <summary>Text kept under a hidden key: a stand-in that gives the key back, no text of its own.</summary>
        protected string getAlias(string key)
        {
            return key;
        }

        /// <summary>
        /// The answers the actions hand to MVC's Json: a SysActionResult is written by the site's own writer (its
        /// handlers, dates, the cut of an object met again), an ExtFilteringResult as itself, JSON rows the code built
        /// as their values, and other data as MVC writes it (see SiteJsonResult).
        /// </summary>
        protected override JsonResult Json(object data, string contentType, System.Text.Encoding contentEncoding, JsonRequestBehavior behavior)
        {
            var rows = data as IEnumerable<JObject>;
            if (rows != null)
                data = rows.Select(row => row.ToObject<Dictionary<string, object>>()).ToList();
            var ext = data as ExtFilteringResult;
            if (ext != null) { ext.JsonRequestBehavior = behavior; return ext; }
            var ret = data as SysActionResult;
            return ret != null ? (JsonResult)new SysJsonResult { Inner = ret, JsonRequestBehavior = behavior }
                : new SiteJsonResult { Data = data, ContentType = contentType, ContentEncoding = contentEncoding, JsonRequestBehavior = behavior, MaxJsonLength = int.MaxValue };
        }

        /// <summary>
        /// Data as MVC writes it, whatever its length; data that leads back to itself (a member, his department, its adder: the same
        /// member), which MVC refuses, is written by MVC as well, with the object that leads back cut (null).
        /// </summary>
        private class SiteJsonResult : JsonResult
        {
            public override void ExecuteResult(ControllerContext context)
            {
                try
                {
                    base.ExecuteResult(context);
                }
                catch (InvalidOperationException e) when (e.Message.IndexOf("circular reference", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    Data = Cut(Data, new List<object>());
                    base.ExecuteResult(context);
                }
            }

            /// <summary>The data as MVC's serializer walks it (dictionaries, lists, public fields and properties), an object met again on its own path null.</summary>
            private static object Cut(object data, List<object> path)
            {
                if (data == null || data is string || data is ValueType || data is Uri) return data;
                if (path.Any(o => ReferenceEquals(o, data))) return null;
                path.Add(data);
                try
                {
                    var dictionary = data as System.Collections.IDictionary;
                    if (dictionary != null)
                        return dictionary.Keys.Cast<object>().ToDictionary(key => key.ToString(), key => Cut(dictionary[key], path));
                    var list = data as System.Collections.IEnumerable;
                    if (list != null)
                        return list.Cast<object>().Select(item => Cut(item, path)).ToList();
                    var members = new Dictionary<string, object>();
                    var flags = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance;
                    foreach (var member in data.GetType().GetFields(flags).Concat<System.Reflection.MemberInfo>(data.GetType().GetProperties(flags)))
                    {
                        var field = member as System.Reflection.FieldInfo;
                        var prop = member as System.Reflection.PropertyInfo;
                        if ((field == null && (prop == null || prop.GetGetMethod() == null || prop.GetIndexParameters().Length > 0))
                            || member.IsDefined(typeof(System.Web.Script.Serialization.ScriptIgnoreAttribute), true)) continue;
                        members[member.Name] = Cut(field != null ? field.GetValue(data) : prop.GetValue(data, null), path);
                    }
                    return members;
                }
                finally
                {
                    path.RemoveAt(path.Count - 1);
                }
            }
        }
    }
}
