using System;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using MELVABEX.Utils;
using Spring.Context.Support;

namespace MELVABEX
{
    /// <summary>
    /// The site's start: routes and model binders; per request, the Spring context in the registry
    /// once installed and the session's user as HttpContext.User (BaseController carries [Authorize]).
    /// MELVABEXAppContext is touched only inside a request: its static members map paths of the
    /// current request.
    /// </summary>
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            RegisterRoutes(RouteTable.Routes);
            ModelBinders.Binders.Add(typeof(ICBCRMQueryFactory), new MELVABEXQueryModelBinder());
            ModelBinders.Binders.Add(typeof(MemberShip), new MELVABEXMemberShipBinder());
            ModelBinders.Binders.Add(typeof(ISeqGenerator), new MELVABEXComponentBinder());
            ModelBinders.Binders.DefaultBinder = new MELVABEXModelBinder();
            ModelBinders.Binders.Add(typeof(object), new MELVABEXDynamicBinder());
        }

        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            routes.MapRoute("AdvanceLogin", "advance/login", new { controller = "Account", action = "Login" });
            // The licence answers of BaseController and Account.Login lead to the licence pages:
            // an action under BaseController would meet the licence check again.
            routes.MapRoute("NoLicense", "Home/NoLicense", new { controller = "License", action = "Activation" }, new { incoming = new IncomingOnly() });
            routes.MapRoute("LicenseError", "Home/LicenseError", new { controller = "License", action = "Update" }, new { incoming = new IncomingOnly() });
            routes.MapRoute("AccountInstall", "Account/Install", new { controller = "License", action = "Activation" }, new { incoming = new IncomingOnly() });
            // RedirectToAction("Index", "Index") after a login (/Index): the desk.
            routes.MapRoute("Index", "Index/{action}", new { controller = "Home", action = "Index" }, new { action = "Index", incoming = new IncomingOnly() });
            routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "Home", action = "Index", id = UrlParameter.Optional });
        }

        /// <summary>Lets a route serve incoming requests only: links are made with the routes after it.</summary>
        class IncomingOnly : IRouteConstraint
        {
            public bool Match(HttpContextBase httpContext, Route route, string parameterName, RouteValueDictionary values, RouteDirection routeDirection)
            {
                return routeDirection == RouteDirection.IncomingRequest;
            }
        }

        protected void Application_PostAuthenticateRequest(object sender, EventArgs e)
        {
            if (!MELVABEXAppContext.Installed)
            {
                return;
            }
            ContextRegistry.RegisterContext(MELVABEXAppContext.App);
            var ship = MELVABEXSessionManager.Identity();
            if (ship != null)
            {
                Context.User = new GenericPrincipal(new GenericIdentity(ship.Current.UserName), new string[0]);
            }
        }
    }
}
