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
    /// action filters (BaseController's licence check lives in OnActionExecuting) and with them the
    /// result filters that time them; binders, authorisation and exception filters stay.
    /// </summary>
    public class Host : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>Answers one request: { status, response headers ("Name: value" lines), body }.</summary>
        public string[] Request(string method, string path, string query, string body, string[] headers, bool behindLicence)
        {
            if (!(ControllerBuilder.Current.GetControllerFactory() is BehindLicenceFactory))
            {
                ControllerBuilder.Current.SetControllerFactory(new BehindLicenceFactory(ControllerBuilder.Current.GetControllerFactory()));
            }
            var output = new StringWriter();
            var request = new WorkerRequest(method, path, query, body, headers, behindLicence, output);
            HttpRuntime.ProcessRequest(request);
            request.Done.WaitOne(TimeSpan.FromMinutes(2));
            return new[] { request.Status.ToString(), string.Join("\n", request.ResponseHeaders), output.ToString() };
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
                    var result = authorization.Result ?? InvokeActionMethod(controllerContext, action, GetParameterValues(controllerContext, action));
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
        }

        /// <summary>A request with its method, body and headers; keeps the response's status and headers.</summary>
        class WorkerRequest : SimpleWorkerRequest
        {
            private readonly string _method;
            private readonly byte[] _body;
            private readonly Dictionary<string, string> _headers;

            public WorkerRequest(string method, string path, string query, string body, string[] headers, bool behindLicence, TextWriter output)
                : base(path.TrimStart('/'), query ?? "", output)
            {
                _method = method;
                _body = Encoding.UTF8.GetBytes(body ?? "");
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
