/*
 * Serves a message-sending view, returns a caller-supplied string as a downloadable plain-text
 * file, and customizes JSON serialization: a category property becomes a nested object holding its
 * id and name, and an ignored-key property is marked handled with no output.
 */
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using MELVABEX.Utils;
using Brivenex.QDF.Core;
using Brivenex.QDF.IDAL;
using Brivenex.QDF.LinqToHqlProvider;
using Newtonsoft.Json.Linq;
using System;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public partial class ToolsController : BaseController
    {
        public ActionResult SendMessage()
        {
            return View();
        }

        /// <summary>
        /// 生成扫描件
        /// </summary>
        public ActionResult CreateScan(string str)
        {
            Response.Charset = "GB2312";
            // The text is encoded as UTF-8 bytes, which become the file body unchanged.
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(str);

            string FileName = string.Empty;
            // FileName starts empty, so this branch always runs and every download gets the fixed
            // default name.
            if (string.IsNullOrEmpty(FileName))
            {
                FileName = "补贴标准表";
            }
            FileName = FileName ;
            try
            {
                return File(buffer, "text/plain", FileName);
            }
            catch (Exception e)
            {
                // If building the file result throws, the exception message is returned as page
                // content instead.
                return Content(e.Message);
            }
        }

        private static void OnSerializeProperty(object sender, object args)
        {
            if (GetPropertyName(args) == CategoryKey)
            {
                MessageTmplCategory category = GetPropertyValue(args) as MessageTmplCategory;
                JObject json = new JObject();
                // A null or non-category value still yields the nested object, with both fields
                // set to empty strings.
                if (category == null)
                {
                    json.Add(new JProperty(CategoryIdKey, ""));
                    json.Add(new JProperty(CategoryNameKey, ""));
                }
                else
                {
                    json.Add(new JProperty(CategoryIdKey, category.Id));
                    json.Add(new JProperty(CategoryNameKey, GetCategoryName(category)));
                }
                GetJsonObject(args).Add(new JProperty(CategoryKey, json));
                SetHandled(args, true);
            }
            else if (GetPropertyName(args) == IgnoredKey)
            {
                // Marked handled without adding any property to the JSON object.
                SetHandled(args, true);
            }
        }
    }
}
