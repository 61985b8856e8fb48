/*
 * Renders a named MVC view to a string instead of writing it to the response. The view is located
 * through the registered view engines, given the supplied view and temp data, and rendered into a
 * StringWriter whose text is returned.
 */
using System.Web.Mvc;
using System.IO;

namespace MELVABEX.Utils
{
    public static class MELVABEXControllerExrension
    {
        /// <summary>
        /// 返回当前view的object数据
        /// </summary>
        /// <param name="context"></param>
        /// <param name="viewName"></param>
        /// <param name="model"></param>
        /// <param name="vd"></param>
        /// <param name="td"></param>
        /// <returns></returns>
        public static string GetViewResult(this ControllerContext context, string viewName, object model, ViewDataDictionary vd, TempDataDictionary td)
        {
            IView view = ViewEngines.Engines.FindView(context, viewName, "").View;
            if (null != model)
            {
                // The model is set only when one is given, so a null model leaves whatever model
                // vd already holds.
                vd.Model = model;
            }
            using (StringWriter sw = new StringWriter())
            {
                ViewContext vCtx = new ViewContext(context, view, vd, td, sw);
                vCtx.View.Render(vCtx, sw);
                return sw.ToString();
            }
        }
    }
}
