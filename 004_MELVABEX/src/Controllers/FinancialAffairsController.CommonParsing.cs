/*
 * Adds extra values to JSON produced through a SysActionResult by subscribing two handlers to its
 * parse events. One handler adds permission flags from the member's authorization checks, and the
 * other replaces id values with text looked up in the contract, asset, receipt, bill and
 * dictionary lists passed in. The handlers capture those lists and the member, so the lists must
 * be filled before the result raises its events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using MELVABEX.Utils;
using Spring.Context;
using Spring.Context.Support;
using NHibernate;
using Newtonsoft.Json.Linq;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using System.Data;
using System.Linq.Expressions;
using System.Web;
using NPOI.HSSF.UserModel;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 财务管理
    /// </summary>
    public partial class FinancialAffairsController : BaseController
    {
        /// <summary>
        /// 财务类型更改回调函数
        /// </summary>
        /// <param name="ret"></param>
         private void DoCommon(SysActionResult ret, List<Contract> contracts, List<Assets> assets, List<ReceiptsBill> receipt, List<Bill> bills, List<DictionaryData> dicts, MemberShip memberShip)
        {
            #region

            // Fires per parsed entity; the requested flag and the receipt-bill flag are both added
            // from HasAuthorize, and the check's returned value is written as each flag's value.
            ret.OnParseEntity += (sender, args) =>
            {
                if (args.PropName == "add_Payment")
                {
                    args.JObject.Add("add_Payment", memberShip.HasAuthorize(7020002, 0, AuthCheckBehavior.Return));
                    args.JObject.Add("add_receiptsbill", memberShip.HasAuthorize(7020004, 0, AuthCheckBehavior.Return));
                }
                if (args.PropName == "add_MoneyReceivable")
                {
                    args.JObject.Add("add_MoneyReceivable", memberShip.HasAuthorize(7020003, 0, AuthCheckBehavior.Return));
                    args.JObject.Add("add_receiptsbill", memberShip.HasAuthorize(7020004, 0, AuthCheckBehavior.Return));
                }

#endregion

            };

            #region

            // Fires per property; the value is matched by its property-name key, and each branch
            // adds its own JSON fields.
            ret.OnParseProp += (sender, args) =>
            {
                if (args.PropName == "proj.Salesman")
                {
                    // The as-cast yields null when the value is not a User, and then no field is
                    // added, though the property is still marked handled.
                    MELVABEX.Models.Entity.User user = args.Val as MELVABEX.Models.Entity.User;
                    if (user != null)
                    {
                        // Only Id and FullName are copied, so the client gets a small nested
                        // object rather than the whole user.
                        JObject obj = new JObject();
                        obj.Add("Id", user.Id);
                        obj.Add("FullName", user.FullName);
                        args.JObject.Add("proj.Salesman", obj);
                    }
                    // This is the only branch here that sets Handled; the other branches add
                    // fields but leave it unchanged.
                    args.Handled = true;
                }
                else if (args.PropName == "con.CustomerType")
                {
                    // Empty defaults mean both keys are still added when the value is null, empty
                    // or matches no contract.
                    var str = "";
                    var name = "";
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        // A non-numeric value makes Convert.ToInt64 throw a FormatException; for
                        // example, "15" becomes 15.
                        long id = Convert.ToInt64(args.Val.ToString());
                        // With duplicate ids FirstOrDefault takes the first match, and it returns
                        // null when none matches.
                        Contract contract = contracts.Where(con => con.Id == id).FirstOrDefault();
                        if (contract != null)
                        {
                            str = contract.CustomerType;
                            name = contract.ContractName;
                        }
                    }

                    // One contract id yields two fields, the customer type and the contract name
                    // under the key con.Name.
                    args.JObject.Add("con.CustomerType", str);
                    args.JObject.Add("con.Name", name);
                }
                else if (args.PropName == "pro.Address")
                {
                    var str = "";
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        long id = Convert.ToInt64(args.Val.ToString());
                        // Same lookup pattern against the assets list, and the asset's Addresses
                        // text is used.
                        Assets datas = assets.Where(con => con.Id == id).FirstOrDefault();
                        if (datas != null)
                        {
                            str = datas.Addresses;
                        }
                    }

                    args.JObject.Add("pro.Address", str);
                }
                else if (args.PropName == "rec.Department.Name")
                {
                    var str = "";
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        long id = Convert.ToInt64(args.Val.ToString());
                        // The receipt id is resolved to the receipt's DepartmentName, and the text
                        // is empty if no receipt matches.
                        ReceiptsBill datas = receipt.Where(con => con.Id == id).FirstOrDefault();
                        if (datas != null)
                        {
                            str = datas.DepartmentName;
                        }
                    }

                    args.JObject.Add("rec.Department.Name", str);
                }
                else if (args.PropName == "pro.Salesman")
                {
                    var str = "";
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        long id = Convert.ToInt64(args.Val.ToString());
                        // The salesman value is a dictionary entry id, and its Data text is shown
                        // in its place.
                        DictionaryData datas = dicts.Where(con => con.Id == id).FirstOrDefault();
                        if (datas != null)
                        {
                            str = datas.Data;
                        }
                    }

                    args.JObject.Add("pro.Salesman", str);
                }
                else if (args.PropName == "pro.CommercialManager")
                {
                    var str = "";
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        long id = Convert.ToInt64(args.Val.ToString());
                        // This uses the same dictionary list as pro.Salesman, so both roles
                        // resolve ids the same way.
                        DictionaryData datas = dicts.Where(con => con.Id == id).FirstOrDefault();
                        if (datas != null)
                        {
                            str = datas.Data;
                        }
                    }

                    args.JObject.Add("pro.CommercialManager", str);
                }
                else if (args.PropName == "bill.YuQiFeilv")
                {
                    var str = "";
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        long id = Convert.ToInt64(args.Val.ToString());
                        // The bill id is resolved to that bill's YuQiFeilv text, and the text is
                        // empty when no bill matches.
                        Bill datas = bills.Where(con => con.Id == id).FirstOrDefault();
                        if (datas != null)
                        {
                            str = datas.YuQiFeilv;
                        }
                    }

                    args.JObject.Add("bill.YuQiFeilv", str);
                }
            #endregion

            };
        }
    }
}
