/*
 * Attaches parse-time handlers to a SysActionResult so that extra JSON fields are added as its
 * entities and properties are serialized. The extra fields come from permission checks and from
 * preloaded contract, customer and user lists. Entity handlers add permission flags in two ways:
 * for the list as a whole with 0 as the second argument, and for each ContractDetails with the id
 * of the user who added it. Property handlers, registered after the dictionary handler from
 * OnParseDict, turn contract, customer and person ids into names by looking them up in the passed
 * lists. They also expand a User value into a nested object.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace MELVABEX.Controllers
{
    public partial class MarketController : BaseController
    {
        /// <summary>
        /// 市场推广列表解析：权限标记、合同、客户及人员信息
        /// </summary>
        private void BindMarketParse(SysActionResult ret, ICBCRMQueryFactory factory, MemberShip memberShip, bool NOPAGE, List<Contract> contracts, List<Customer> customers, List<User> users)
        {
            ret.OnParseEntity += (s, args) =>
            {
                if (args.PropName.Equals("prop_89878"))
                {
                    // These list-level flags pass 0 as the second argument, unlike the per-record
                    // checks below, which pass the adder's id.
                    args.JObject.Add("key_20014", memberShip.HasAuthorize(2020702L, 0L, AuthCheckBehavior.Return));
                    args.JObject.Add("key_19944", memberShip.HasAuthorize(2020704L, 0L, AuthCheckBehavior.Return));
                    args.JObject.Add("key_20024", NOPAGE);
                    args.JObject.Add("key_302974", memberShip.HasAuthorize(7020001L, 0L, AuthCheckBehavior.Return));
                    args.JObject.Add("key_300282", memberShip.HasAuthorize(5020007L, 0L, AuthCheckBehavior.Return));
                }
                if (args.PropName.Equals("prop_37638"))
                {
                    ContractDetails detail = args.Entity as ContractDetails;
                    if (detail != null)
                    {
                        // A record without AddBy is checked with 0, the same value the list-level
                        // flags use.
                        long addById = detail.AddBy != null ? detail.AddBy.Id : 0L;
                        args.JObject.Add("key_19932", memberShip.HasAuthorize(2020703L, addById, AuthCheckBehavior.Return));
                        args.JObject.Add("key_19944", memberShip.HasAuthorize(2020704L, addById, AuthCheckBehavior.Return));
                    }
                }
            };
            // Handlers run in the order they were subscribed, so the dictionary handler sees each
            // property before the lambda below does.
            ret.OnParseProp += OnParseDict(factory, "市场推广活动", null);
            ret.OnParseProp += (sender, args) =>
            {
                if (args.PropName.Equals("prop_53282"))
                {
                    //合同名称及编号
                    string contractName = "";
                    string contractNum = "";
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        // A null or empty Val leaves both name and number as empty strings, and so
                        // does an id that matches no entry in contracts.
                        Contract contract = contracts.Where(p => p.Id == long.Parse(args.Val.ToString())).FirstOrDefault();
                        if (contract != null)
                        {
                            contractName = contract.ContractName;
                            contractNum = contract.ContractNum;
                        }
                    }
                    args.JObject.Add("key_53302", contractName);
                    args.JObject.Add("key_53330", contractNum);
                }
                else if (args.PropName.Equals("prop_27866"))
                {
                    //客户名称
                    string customerName = customers.Where(c => c.Id.Equals(args.Val)).Select(c => c.Name).FirstOrDefault() ?? "";
                    // Falls back to an empty string when no customer's Id equals Val, including
                    // when Val is null.
                    args.JObject.Add("key_19852", customerName);
                }
                else if (args.PropName.Equals("prop_2854"))
                {
                    User user = args.Val as User;
                    if (user != null)
                    {
                        JObject obj = new JObject();
                        obj.Add("key_2708", user.UserName);
                        obj.Add("key_2728", user.FullName);
                        obj.Add("key_2658", user.Id);
                        // The nested object is stored under the property's own name.
                        args.JObject.Add(args.PropName, obj);
                    }
                    // Handled is set even when Val is not a User, in which case this handler
                    // writes nothing for the property.
                    args.Handled = true;
                }
                else if (args.PropName.Equals("prop_54026"))
                {
                    //人员姓名
                    args.JObject.Add("key_299784", users.Where(m => m.Id.Equals(args.Val)).Select(m => m.FullName).FirstOrDefault() ?? "");
                }
            };
        }
    }
}
