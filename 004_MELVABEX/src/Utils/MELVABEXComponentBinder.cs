/*
 * Makes MVC model binding fetch each model instance from the Spring container by the model type's
 * simple name.
 */
using System;
using Spring.Context.Support;

namespace MELVABEX.Utils
{
    /// <summary>
    /// 自动装配Component (子节点)
    /// </summary>
    public class MELVABEXComponentBinder : System.Web.Mvc.DefaultModelBinder
    {
        protected override object CreateModel(System.Web.Mvc.ControllerContext controllerContext, System.Web.Mvc.ModelBindingContext bindingContext, System.Type modelType)
        {
            Spring.Context.IApplicationContext wac = (Spring.Context.IApplicationContext)MELVABEXAppContext.App;
            string ObjectName = bindingContext.ModelType.Name;
            // Namespaces are ignored, so an unregistered or empty name throws instead of falling
            // back to default construction.
            if (String.IsNullOrEmpty(ObjectName) || !wac.ContainsObject(ObjectName))
            {
                throw new ArgumentException("component:" + ObjectName + "is not register!");
            }
            // Default binding then fills the returned object's properties.
            return wac.GetObject(ObjectName);
        }                
    }
}
