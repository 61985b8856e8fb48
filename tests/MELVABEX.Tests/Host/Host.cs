using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.Routing;
using MELVABEX.Utils;

namespace MELVABEX.Tests.Host
{
    /// <summary>
    /// The site hosted in-process (shared/notes/stack.md): lives in the web application's own app
    /// domain (its assembly is copied into the web root's bin/ by the test build) and runs requests
    /// through HttpRuntime, so Global.asax, Web.config, the module and MVC act as on the site.
    /// A request "behind the licence" runs the same pipeline, but its controller's invoker skips the
    /// controller's own action filter (BaseController's licence check lives in OnActionExecuting)
    /// and the result filters that time it; binders, authorisation, exception filters and the
    /// attributes' action filters stay.
    /// </summary>
    public class Host : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>Answers one request: { status, response headers ("Name: value" lines), body, the body's bytes in base64 }.</summary>
        public string[] Request(string method, string path, string query, object body, string[] headers, bool behindLicence)
        {
            if (!(ControllerBuilder.Current.GetControllerFactory() is BehindLicenceFactory))
            {
                ControllerBuilder.Current.SetControllerFactory(new BehindLicenceFactory(ControllerBuilder.Current.GetControllerFactory()));
            }
            var output = new StringWriter();
            var request = new WorkerRequest(method, path, query, body, headers, behindLicence, output);
            HttpRuntime.ProcessRequest(request);
            request.Done.WaitOne(TimeSpan.FromMinutes(2));
            return new[] { request.Status.ToString(), string.Join("\n", request.ResponseHeaders), output.ToString(), Convert.ToBase64String(request.Sent.ToArray()) };
        }

        /// <summary>
        /// Signs in with the program's login (MemberLogin.DoLogin, what Account/Login runs once its
        /// licence check passes), in a request of the site: { "True"/"False", token or refusal }.
        /// </summary>
        public string[] SignIn(string userName, string password)
        {
            var request = new WorkerRequest("POST", "/Account/Login", "", "", new string[0], false, new StringWriter());
            HttpContext.Current = new HttpContext(request);
            try
            {
                // As the module's BeginRequest: the schema and seed update (once), then the session.
                MELVABEXAppContext.UpdateDb();
                MELVABEXAppContext.Open();
                string message;
                var ok = MemberLogin.DoLogin(MELVABEXAppContext.GetQueryFactory(), userName, password, "127.0.0.1", out message);
                return new[] { ok.ToString(), message };
            }
            catch (Exception e)
            {
                // The program's exception types do not cross app domains.
                throw new InvalidOperationException(e.ToString());
            }
            finally
            {
                MELVABEXAppContext.Close();
                HttpContext.Current = null;
            }
        }

        /// <summary>
        /// Runs one handler the site subscribed to its init or background timer (eventName
        /// OnInitTaskStart or OnBackgroundServicesStart of MELVABEXAppContext) as the timer's
        /// callback does, in its own session scope, without waiting for the timer's due time.
        /// Gives "" or the handler's error.
        /// </summary>
        public string RunSubscribed(string eventName, string handlerName)
        {
            var subscribed = (Delegate)typeof(MELVABEXAppContext).GetField(eventName).GetValue(null);
            var handler = subscribed == null ? null : subscribed.GetInvocationList().FirstOrDefault(d => d.Method.Name == handlerName);
            if (handler == null)
            {
                return handlerName + " is not subscribed to " + eventName;
            }
            var app = MELVABEXAppContext.App;
            var sessionFactory = (NHibernate.ISessionFactory)app.GetObject("SessionFactory");
            var repository = app.GetObject("TranRepository") as Brivenex.QDF.IDAL.ITranRepository;
            var factory = app.GetObject("MELVABEXQueryFactory") as ICBCRMQueryFactory;
            object args = eventName == "OnInitTaskStart"
                ? (object)new InitTaskArgs { QueryFactory = factory, Repository = repository }
                : new BackgroundServicesArgs { QueryFactory = factory, Repository = repository, RunCount = 1 };
            try
            {
                using (new Spring.Data.NHibernate.Support.SessionScope(sessionFactory, true))
                {
                    handler.DynamicInvoke(app, args);
                }
                return "";
            }
            catch (Exception e)
            {
                return (e.InnerException ?? e).ToString();
            }
        }

        /// <summary>Gives the controllers of "behind the licence" requests the invoker that skips the action filters.</summary>
        class BehindLicenceFactory : IControllerFactory
        {
            private readonly IControllerFactory _inner;

            public BehindLicenceFactory(IControllerFactory inner)
            {
                _inner = inner;
            }

            public IController CreateController(RequestContext requestContext, string controllerName)
            {
                var controller = _inner.CreateController(requestContext, controllerName);
                var worker = (WorkerRequest)((IServiceProvider)requestContext.HttpContext).GetService(typeof(HttpWorkerRequest));
                if (worker.BehindLicence && controller is Controller)
                {
                    ((Controller)controller).ActionInvoker = new BehindLicenceInvoker();
                }
                return controller;
            }

            public System.Web.SessionState.SessionStateBehavior GetControllerSessionBehavior(RequestContext requestContext, string controllerName)
            {
                return _inner.GetControllerSessionBehavior(requestContext, controllerName);
            }

            public void ReleaseController(IController controller)
            {
                _inner.ReleaseController(controller);
            }
        }

        class BehindLicenceInvoker : ControllerActionInvoker
        {
            public override bool InvokeAction(ControllerContext controllerContext, string actionName)
            {
                var action = FindAction(controllerContext, GetControllerDescriptor(controllerContext), actionName);
                if (action == null)
                {
                    return false;
                }
                var filters = GetFilters(controllerContext, action);
                try
                {
                    var authorization = InvokeAuthorizationFilters(controllerContext, filters.AuthorizationFilters, action);
                    // The attributes' action filters (the action log) still run; the controller's own is skipped.
                    var result = authorization.Result ?? InvokeActionMethodWithFilters(controllerContext, filters.ActionFilters.Where(f => f != controllerContext.Controller).ToList(), action, GetParameterValues(controllerContext, action)).Result;
                    InvokeActionResult(controllerContext, result);
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    var handled = InvokeExceptionFilters(controllerContext, filters.ExceptionFilters, e);
                    if (!handled.ExceptionHandled)
                    {
                        throw;
                    }
                    InvokeActionResult(controllerContext, handled.Result);
                }
                return true;
            }

            // As MVC's asynchronous invoker on the site: an action's task is awaited for its value.
            protected override ActionResult CreateActionResult(ControllerContext controllerContext, ActionDescriptor actionDescriptor, object actionReturnValue)
            {
                var task = actionReturnValue as System.Threading.Tasks.Task;
                if (task != null)
                {
                    task.GetAwaiter().GetResult();
                    actionReturnValue = task.GetType().GetProperty("Result").GetValue(task);
                }
                return base.CreateActionResult(controllerContext, actionDescriptor, actionReturnValue);
            }
        }

        /// <summary>A request with its method, body and headers; keeps the response's status and headers.</summary>
        class WorkerRequest : SimpleWorkerRequest
        {
            private readonly string _method;
            private readonly byte[] _body;
            private readonly Dictionary<string, string> _headers;

            public WorkerRequest(string method, string path, string query, object body, string[] headers, bool behindLicence, TextWriter output)
                : base(path.TrimStart('/'), query ?? "", output)
            {
                _method = method;
                _body = body as byte[] ?? Encoding.UTF8.GetBytes((string)body ?? "");
                _headers = headers.Select(h => h.Split(new[] { ':' }, 2)).ToDictionary(h => h[0].Trim(), h => h[1].Trim(), StringComparer.OrdinalIgnoreCase);
                if (_body.Length > 0 && !_headers.ContainsKey("Content-Type"))
                {
                    _headers["Content-Type"] = "application/x-www-form-urlencoded";
                }
                BehindLicence = behindLicence;
            }

            public bool BehindLicence { get; private set; }
            public int Status { get; private set; } = 200;
            public List<string> ResponseHeaders { get; } = new List<string>();
            public ManualResetEvent Done { get; } = new ManualResetEvent(false);
            /// <summary>The bytes the response sent, from memory and from files (a File(path, …) answer).</summary>
            public MemoryStream Sent { get; } = new MemoryStream();

            public override void SendResponseFromMemory(byte[] data, int length)
            {
                Sent.Write(data, 0, length);
                base.SendResponseFromMemory(data, length);
            }

            public override void SendResponseFromFile(string filename, long offset, long length)
            {
                using (var file = File.OpenRead(filename))
                {
                    var bytes = new byte[length < 0 ? file.Length - offset : length];
                    file.Seek(offset, SeekOrigin.Begin);
                    var read = file.Read(bytes, 0, bytes.Length);
                    SendResponseFromMemory(bytes, read);
                }
            }

            public override string GetHttpVerbName()
            {
                return _method;
            }

            public override string GetKnownRequestHeader(int index)
            {
                if (index == HeaderContentLength)
                {
                    return _body.Length.ToString();
                }
                string value;
                return _headers.TryGetValue(GetKnownRequestHeaderName(index), out value) ? value : base.GetKnownRequestHeader(index);
            }

            public override string GetUnknownRequestHeader(string name)
            {
                string value;
                return _headers.TryGetValue(name, out value) ? value : null;
            }

            public override string[][] GetUnknownRequestHeaders()
            {
                return _headers.Where(h => GetKnownRequestHeaderIndex(h.Key) < 0).Select(h => new[] { h.Key, h.Value }).ToArray();
            }

            public override byte[] GetPreloadedEntityBody()
            {
                return _body;
            }

            public override bool IsEntireEntityBodyIsPreloaded()
            {
                return true;
            }

            public override void SendStatus(int statusCode, string statusDescription)
            {
                Status = statusCode;
            }

            public override void SendKnownResponseHeader(int index, string value)
            {
                ResponseHeaders.Add(GetKnownResponseHeaderName(index) + ": " + value);
            }

            public override void SendUnknownResponseHeader(string name, string value)
            {
                ResponseHeaders.Add(name + ": " + value);
            }

            public override void EndOfRequest()
            {
                base.EndOfRequest();
                Done.Set();
            }
        }
    }
}
