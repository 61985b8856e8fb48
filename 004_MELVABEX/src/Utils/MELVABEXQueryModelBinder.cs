/*
 * Binds an action parameter of type ICBCRMQueryFactory by looking up a named object in the
 * application context, then setting its controller context, the current session identity and the
 * app on it. The name comes from Id, which defaults to "MELVABEXQueryFactory".
 */
using System;
using System.Web.Mvc;

namespace MELVABEX.Utils
{
    public class MELVABEXQueryModelBinder : DefaultModelBinder
    {
        public readonly string Id;
        public MELVABEXQueryModelBinder(string id = "MELVABEXQueryFactory")
        {
            Id = id;
        }

        protected override object CreateModel(ControllerContext controllerContext, ModelBindingContext bindingContext, Type modelType)
        {
            // Only ICBCRMQueryFactory parameters are accepted, and the error message names the Id
            // being bound.
            if (!bindingContext.ModelType.Equals(typeof(ICBCRMQueryFactory)))
                throw new ArgumentException(Id + " is not valid ICBCRMQueryFactory ObjectName");
           
            // If the app context is not installed, the parameter binds to null.
            if (!MELVABEXAppContext.Installed) 
                return null;
            
            var app = MELVABEXAppContext.App;

            var factory = app.GetObject(Id) as ICBCRMQueryFactory;

            factory.ControllerContext = controllerContext;

            var user = MELVABEXSessionManager.Identity(null);

            factory.MemberShip = user;

            factory.App = app;

            return factory;
        }

        /// <summary>
        /// Both property hooks are empty, so request values never set properties on the returned
        /// factory.
        /// </summary>
        protected override void SetProperty(ControllerContext controllerContext, ModelBindingContext bindingContext, System.ComponentModel.PropertyDescriptor propertyDescriptor, object value)
        {
        }

        protected override void BindProperty(ControllerContext controllerContext, ModelBindingContext bindingContext, System.ComponentModel.PropertyDescriptor propertyDescriptor)
        {
        }

    }
}
