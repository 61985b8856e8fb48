/*
 * Expands list rows into extra JSON fields by handling property-parse events on the controller.
 * SysAction_OnParseProp turns a "UserName" value into a nested object and a "ContractId" value
 * into flat contract fields. It looks these up in the plist, clist, ulist and dicts fields, so
 * those fields must be loaded before any row is parsed. SysAction_OnInitActionResult instead
 * attaches a handler to a result that joins names for lists of ids captured from its parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using Newtonsoft.Json.Linq;
using System.Data;
using System.Data.SqlClient;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace MELVABEX.Controllers
{
    public partial class ProductController : BaseController
    {
        /// <summary>
        /// Cached lookup lists read by the ContractId branch; each search is a linear scan.
        /// </summary>
        private List<Contract> plist;
        private List<Customer> clist;
        private List<User> ulist;
        private List<DictionaryData> dicts;

        /// <summary>
        /// 列表解析事件
        /// </summary>
        void SysAction_OnParseProp(object sender, ParsePropEventArgs args)
        {
            // The user value becomes an object with IdCard and FullName, and the property is
            // marked handled.
            if (args.PropName == "UserName")
            {
                User user = args.Val as User;
                JObject json = new JObject();
                // A missing user is swapped for a new User, so both keys are still written with
                // that object's default values.
                if (user == null)
                {
                    user = new User();
                }
                json.Add("IdCard", (JToken)user.Id);
                json.Add("FullName", (JToken)user.FullName);
                args.JObject.Add(args.PropName, json);
                args.Handled = true;
            }
            else if (args.PropName == "ContractId")
            {
                // An empty or null ContractId adds nothing and leaves Handled unset.
                if (args.Val == null || args.Val.ToString() == "") return;

                // Empty defaults mean all seven keys are added even when no contract, customer,
                // signer or state matches.
                string contractName = "";
                string contractId = "";
                string checkDate = "";
                string customerName = "";
                string customerId = "";
                string signPersonName = "";
                string stateName = "";

                // Convert.ToInt64 throws on non-numeric text; "42" selects the contract whose Id
                // is 42.
                Contract ContractModel = plist.Where(p => p.Id == Convert.ToInt64(args.Val.ToString())).FirstOrDefault();
                if (ContractModel != null)
                {
                    contractName = ContractModel.ContractName;
                    contractId = ContractModel.Id.ToString();
                    // The date is rendered with the current culture's default format.
                    checkDate = ContractModel.SignAContractDate.ToString();

                    // With no Customer on the contract, the lifted comparison against null matches
                    // nothing and the customer fields stay empty.
                    Customer customer = clist.Where(p => p.Id == ContractModel.Customer?.Id).FirstOrDefault();
                    if (customer != null)
                    {
                        // The id comes from the contract's own reference, while the name comes
                        // from the matching clist entry.
                        customerId = ContractModel.Customer.Id.ToString();
                        customerName = customer.Name;
                    }

                    User us = ulist.Where(p => p.Id == ContractModel.MySignPersion).FirstOrDefault();
                    if (us != null)
                    {
                        signPersonName = us.FullName;
                    }

                    // State is matched against a dictionary entry's Id, and that entry's Data text
                    // is shown.
                    DictionaryData data = dicts.Where(w => w.Id == ContractModel.State).FirstOrDefault();
                    if (data != null)
                    {
                        stateName = data.Data;
                    }
                }

                // Unlike the UserName branch, this branch never sets Handled.
                args.JObject.Add("ContractName1008", (JToken)contractName);
                args.JObject.Add("ContractCode1008", (JToken)contractId);
                args.JObject.Add("CustomerId1008", (JToken)customerId);
                args.JObject.Add("CheckDate1008", (JToken)checkDate);
                args.JObject.Add("CustomerName1008", (JToken)customerName);
                args.JObject.Add("MySignPersionName1008", (JToken)signPersonName);
                args.JObject.Add("StateName1008", (JToken)stateName);
            }
        }

        /// <summary>
        /// 人才洽谈列表分发
        /// </summary>
        void SysAction_OnInitActionResult(List<long> did, List<long> dids, List<DocumentaryOffer> dlist, List<long> uids, List<long> cids, List<Customer> clist, SysActionResult ret, List<User> ulist,Int64? productId)
        {
            // Each call adds another handler that closes over the parameters; clist and ulist here
            // are the parameters, not the fields.
            ret.OnParseProp += (sender, args) =>
            {
                //单位名称列表
                if (args.PropName == "DocumentaryCompanyList" && dids != null && dids.Count > 0 && dlist != null && dlist.Count > 0)
                {
                    List<string> dstr = new List<string>();
                    // Titles follow dlist order, not dids order: with dids [3,1] and dlist A(1),
                    // B(3), the result is "A,B".
                    dlist.Where(p => dids.Contains(p.Id)).ToList().ForEach((d) =>
                    {
                        dstr.Add(d.Title);
                    });
                    args.Handled = true;
                    args.JObject.Add("DocumentaryCompanyList", (JToken)string.Join(",", dstr));
                }

                //单位名称
                if (args.PropName == "DocumentaryCompany" && did != null && dlist != null && dlist.Count > 0)
                {
                    // An empty did list is not checked for, so it still writes an empty string and
                    // marks the property handled.
                    List<string> dstr = new List<string>();
                    dlist.Where(p => did.Contains(p.Id)).ToList().ForEach((d) =>
                    {
                        dstr.Add(d.Title);
                    });
                    args.Handled = true;
                    args.JObject.Add("DocumentaryCompany", (JToken)string.Join(",", dstr));
                }

                //成员名称列表
                if (args.PropName == "UserList" && uids != null && uids.Count > 0)
                {
                    // Joins the full names of users whose Id appears in uids, in ulist order.
                    List<string> ustr = new List<string>();
                    // There is no null check on ulist here, unlike dlist and clist.
                    ulist.Where(p => uids.Contains(p.Id)).ToList().ForEach((u) =>
                    {
                        ustr.Add(u.FullName);
                    });
                    args.Handled = true;
                    args.JObject.Add("UserList", (JToken)string.Join(",", ustr));
                }
                //客户名称列表
                if (args.PropName == "CustomerList" && cids != null && cids.Count > 0 && clist != null && clist.Count > 0)
                {
                    // Joins the customer names whose Id appears in cids, in clist order.
                    List<string> cstr = new List<string>();
                    clist.Where(p => cids.Contains(p.Id)).ToList().ForEach((c) =>
                    {
                        cstr.Add(c.Name);
                    });
                    args.Handled = true;
                    args.JObject.Add("CustomerList", (JToken)string.Join(",", cstr));
                }
            };
        }
    }
}
