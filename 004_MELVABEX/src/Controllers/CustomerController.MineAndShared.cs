/*
 * Serves the customer screens and helper data for them. The view and list actions read the session
 * identity first. Mines returns dictionary data for appellations, contact types and cities from
 * GetDicts, and Shares returns an empty JsonCustomerView. GetFilterDter turns posted conditions
 * into a filter string. OnParseCustomer is a static handler that copies parsed city and user
 * values into renamed JSON fields.
 */
#pragma warning disable
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public partial class CustomerController : BaseController
    {
        #region 客户管理

        public ActionResult CustomerView(long? id)
        {
            MemberShip curr = MELVABEXSessionManager.Identity();
            return View();
        }

        #region 我的客户

        public ActionResult Mines(FormCollection form)
        {
            MemberShip curr = MELVABEXSessionManager.Identity();
            return new SysActionResult()
            {
                Result = true,
                Data = GetDicts(curr, Dict.Appellation, Dict.ContactsType, Dict.City)
            };
        }
        #endregion

        #region 共享客户

        public ActionResult Shares(FormCollection form)
        {
            MemberShip curr = MELVABEXSessionManager.Identity();
            JsonCustomerView initData = new JsonCustomerView();

            return new SysActionResult()
            {
                Result = true,
                Data = initData
            };
        }
        #endregion

        /// <summary>
        /// 查找客户的属性名称
        /// </summary>
        private IList<string> FindCustomerProps(string prop)
        {
            // A new list is built on each call, so callers can change it without touching the
            // shared constant array.
            IList<string> props = new List<string>(Constant.Customer.CustomerProps);
            return props;
        }

        /// <summary>
        /// 查找联系人的属性名称
        /// </summary>
        private IList<string> FindContactProps(string prop)
        {
            IList<string> props = new List<string>(Constant.Customer.ContactProps);
            return props;
        }

        public ActionResult GetFilterDter(FormCollection form)
        {
            string value;
            // A missing "conditions" form field makes Split throw a NullReferenceException.
            string[] conditions = form["conditions"].Split(';');
            // The string starts as " 1=1" so any later clause can always be joined with " and ",
            // whether or not one follows.
            StringBuilder sbd = new StringBuilder(" ");
            sbd.Append("1=1");

            string key = QueryByType.SameColumn.Value();

            // Only the first segment that begins with the key is used; any later matching segments
            // are ignored. For example, if the first segment starting with the key is "K", the
            // result is " 1=1 and K".
            string letter = conditions.FirstOrDefault(p => p.StartsWith(key));
            if (!string.IsNullOrEmpty(value = letter))
            {
                sbd.Append(" and ");
                sbd.Append(value);
            }

            return new SysActionResult()
            {
                Result = true,
                Data = sbd.ToString()
            };
        }

        #region 所有客户CURD

        #region 反射出Customer（主表）、Contacts（从表）里面的属性值，并且与前台所传的属性值进行比对，相同则进行基础信息的填充
        public static void OnParseCustomer(MELVABEX.Utils.ParsePropEventArgs args)
        {
            // Entities other than city and user return at once and leave Handled unset, so other
            // handling can still take them.
            switch (args.EntityId)
            {
                case Constant.CITY:
                    switch (args.PropName)
                    {
                        case "State":
                            // City parts are stored under new names: State to CountryId, City to
                            // ProvinceId, Boro to CityId, Neighborhood to AreaId. JObject.Add
                            // throws if the target key is already present.
                            args.JObject.Add("CountryId", Newtonsoft.Json.Linq.JToken.FromObject(args.Val));
                            break;
                        case "City":
                            args.JObject.Add("ProvinceId", Newtonsoft.Json.Linq.JToken.FromObject(args.Val));
                            break;
                        case "Boro":
                            args.JObject.Add("CityId", Newtonsoft.Json.Linq.JToken.FromObject(args.Val));
                            break;
                        case "Neighborhood":
                            args.JObject.Add("AreaId", Newtonsoft.Json.Linq.JToken.FromObject(args.Val));
                            break;
                        default:
                            break;
                    }
                    break;
                case Constant.USER:
                    switch (args.PropName)
                    {
                        case "UserName":
                            // User values are stored as strings: UserName becomes Owner and
                            // FullName becomes OwnerName.
                            args.JObject.Add("Owner", args.Val.ToStr());
                            break;
                        case "FullName":
                            args.JObject.Add("OwnerName", args.Val.ToStr());
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    return;
            }

            // This point is reached for every city or user property, including names no case
            // matches, so those are marked handled even though nothing was added.
            args.Handled = true;
        }
        #endregion
        #endregion
        #endregion
    }
}
