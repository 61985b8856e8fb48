/*
 * Turns product property values into JSON fragments during parsing and writes them into the
 * event's JObject. Monitor and brand values arrive as entity objects and become nested objects
 * with a value key. Unit and sale property values are IDs that are looked up in the supplied
 * dictionary list to add a separate display field. Only the monitor and brand branches set
 * Handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using Brivenex.QDF.IDAL;
using MELVABEX.Models;
using Newtonsoft.Json.Linq;
using MELVABEX.Utils;
using System.Linq.Expressions;
using Spring.Context;
using Spring.Context.Support;
using MELVABEX.Utility;
using Spring.Data.NHibernate;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 商品相关操作
    /// </summary>
    public partial class ProductController : BaseController
    {
        /// <summary>
        /// 属性changed事件用于解析数据 值类型
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        /// <param name="dicts"></param>
        private void OfProduct_PropertyParsingLive(object sender, ParsePropEventArgs args, List<DictionaryData> dicts)
        {
            var propName = args.PropName;
            if (propName == null)
            {
                return;
            }

            // A null or empty monitor returns before Handled is set. A value that is not a User
            // still sets Handled but adds nothing.
            if (propName == "MonitorId")
            {
                if (args.Val == null || args.Val.ToString() == "")
                {
                    return;
                }

                var sysUser = args.Val as User;
                if (sysUser != null)
                {
                    var jObject = new JObject();
                    // Keys are lowercased, so the nested object holds monitorid and monitorname
                    // next to value.
                    jObject.Add("MonitorId".ToLower(), sysUser.UserName);
                    jObject.Add("MonitorName".ToLower(), sysUser.FullName);
                    jObject.Add("value", sysUser.Id);
                    args.JObject.Add(args.PropName, jObject);
                }

                args.Handled = true;
            }
            else if (propName == "BrandId")
            {
                // A value that is not a Brand also takes the empty branch, so this property is
                // always written, with empty strings when no brand is found.
                var brand = (args.Val != null && args.Val.ToString() != "") ? args.Val as Brand : null;
                var jObject = new JObject();
                if (brand != null)
                {
                    jObject.Add("label", brand.Name);
                    jObject.Add("value", brand.Id);
                }
                else
                {
                    jObject.Add("label", "");
                    jObject.Add("value", "");
                }
                args.JObject.Add(args.PropName, jObject);
                args.Handled = true;
            }
            else if (propName == "UnitId")
            {
                var unitName = "";
                if (args.Val != null && dicts != null && args.Val.ToString() != "")
                {
                    // Matching uses Id.Equals on the raw value, so the Id and value types must
                    // agree. The first match wins, and no match leaves the display empty.
                    var s = dicts.Where(d => d.Id.Equals(args.Val)).FirstOrDefault();
                    if (s != null)
                    {
                        unitName = (string)s.Data;
                    }
                }
                // Handled stays unset here, so this branch only adds the extra display field.
                args.JObject.Add("UnitIdDisplay", unitName);
            }
            else if (propName == "SaleProperty")
            {
                //销售属性
                var salePropertyName = "";
                if (args.Val != null && dicts != null && args.Val.ToString() != "")
                {
                    // As in the unit branch, dicts is checked for null here.
                    var s = dicts.Where(d => d.Id.Equals(args.Val)).FirstOrDefault();
                    if (s != null)
                    {
                        salePropertyName = (string)s.Data;
                    }
                }
                // Written even without a match, as an empty string.
                args.JObject.Add("SalePropertyDisplay", salePropertyName);
            }
        }
    }
}
