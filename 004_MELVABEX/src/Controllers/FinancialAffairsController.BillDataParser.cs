/*
 * Rewrites bill properties as they are serialized to JSON, replacing stored ids with readable
 * values. BillJsonToData handles a property-parse event: it matches the property name, looks the
 * id up in one of the preloaded lists, and adds the found number, name, code or dictionary text to
 * the output JObject. The lists must be assigned before the handler runs, because each branch
 * queries its list directly. A null, empty or unmatched id still adds the key, with an empty
 * string as its value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;
using MELVABEX.Models.Entity;

namespace MELVABEX.Controllers {
    public partial class FinancialAffairsController:BaseController {
        private sealed partial class BillDataParser
        {
            // The records whose numbers and names BillJsonToData writes in place of the ids.
            public List<Contract> contracts;
            public List<Assets> assets;
            public List<ReceiptsBill> receipt;
            /// <summary>
            /// Shared by the Type and AssembleState branches, which both look ids up here and read
            /// Data as text.
            /// </summary>
            public List<DictionaryData> dicts;
            public List<Bill> bills;
            /// <summary>
            /// Each call sees one property, and at most one branch runs for it; names that match no
            /// branch add nothing to the output. Only the User branch sets Handled.
            /// </summary>
            public void BillJsonToData(object sender, ParsePropEventArgs args)
            {
                // User becomes a nested object holding just id and name, not the whole entity.
                if ("User".Equals(args.PropName))
                {
                    User user = args.Val as User;
                    if (user != null)
                    {
                        JObject userObj = new JObject();
                        userObj.Add("id", (JToken)user.Id);
                        userObj.Add("name", (JToken)user.FullName);
                        JObject o = (JObject)args.JObject;
                        // JObject.Add throws if the object already has a property with this name,
                        // and the same holds for every Add below.
                        o.Add("User", userObj);
                    }
                    // Handled is set even when the value is not a User, and then no User key is
                    // added.
                    args.Handled = true;
                }
                else if ("AccountId".Equals(args.PropName))
                {
                    string contractNum = "";
                    string contractName = "";
                    // A null or empty value skips the lookup, so for example an empty AccountId
                    // gives Contract "" and ContractName "".
                    if (args.Val != null && !"".Equals(args.Val.ToString()))
                    {
                        // long.Parse throws on text that is not a whole number or that falls
                        // outside the long range, such as "12a".
                        long cid = long.Parse(args.Val.ToString());
                        // FirstOrDefault takes the first contract in list order with this id, so
                        // among duplicate ids the earliest wins; with no match both strings stay
                        // empty.
                        Contract contract = contracts.Where(con => con.Id == cid).FirstOrDefault();
                        if (contract != null)
                        {
                            contractNum = contract.ContractNum;
                            contractName = contract.ContractName;
                        }
                    }
                    JObject o = (JObject)args.JObject;
                    // One AccountId yields two keys, so a contract with number C-1 and name Rent
                    // gives Contract "C-1" and ContractName "Rent".
                    o.Add("Contract", (JToken)contractNum);
                    o.Add("ContractName", (JToken)contractName);
                }
                else if ("Asset".Equals(args.PropName))
                {
                    string accountName = "";
                    if (args.Val != null && !"".Equals(args.Val.ToString()))
                    {
                        long aid = long.Parse(args.Val.ToString());
                        // The Asset key carries the asset's AccountName, not a value named after
                        // the asset itself.
                        Assets asset = assets.Where(con => con.Id == aid).FirstOrDefault();
                        if (asset != null)
                        {
                            accountName = asset.AccountName;
                        }
                    }
                    JObject o = (JObject)args.JObject;
                    o.Add("Asset", (JToken)accountName);
                }
                else if ("Receipt".Equals(args.PropName))
                {
                    string receiptNo = "";
                    if (args.Val != null && !"".Equals(args.Val.ToString()))
                    {
                        long aid = long.Parse(args.Val.ToString());
                        ReceiptsBill receiptsBill = receipt.Where(con => con.Id == aid).FirstOrDefault();
                        if (receiptsBill != null)
                        {
                            receiptNo = receiptsBill.No;
                        }
                    }
                    JObject o = (JObject)args.JObject;
                    o.Add("Receipt", (JToken)receiptNo);
                }
                else if ("Type".Equals(args.PropName))
                {
                    string typesStr = "";
                    if (args.Val != null && !"".Equals(args.Val.ToString()))
                    {
                        long aid = long.Parse(args.Val.ToString());
                        DictionaryData t = dicts.Where(con => con.Id == aid).FirstOrDefault();
                        if (t != null)
                        {
                            // The explicit cast throws InvalidCastException if Data holds anything
                            // other than a string.
                            typesStr = (string)t.Data;
                        }
                    }
                    JObject o = (JObject)args.JObject;
                    o.Add("Type", (JToken)typesStr);
                }
                else if ("AssembleState".Equals(args.PropName))
                {
                    string assembleState = "";
                    if (args.Val != null && !"".Equals(args.Val.ToString()))
                    {
                        long aid = long.Parse(args.Val.ToString());
                        // Resolves against the same dicts list as Type, so both kinds of entry
                        // must be loaded into it.
                        DictionaryData t = dicts.Where(con => con.Id == aid).FirstOrDefault();
                        if (t != null)
                        {
                            assembleState = (string)t.Data;
                        }
                    }
                    JObject o = (JObject)args.JObject;
                    o.Add("AssembleState", (JToken)assembleState);
                }
                else if ("Bill".Equals(args.PropName))
                {
                    string billCode = "";
                    if (args.Val != null && !"".Equals(args.Val.ToString()))
                    {
                        long aid = long.Parse(args.Val.ToString());
                        // The Bill key receives the referenced bill's BillCode, or an empty string
                        // when no bill in the list has that id.
                        Bill bill = bills.Where(con => con.Id == aid).FirstOrDefault();
                        if (bill != null)
                        {
                            billCode = bill.BillCode;
                        }
                    }
                    JObject o = (JObject)args.JObject;
                    o.Add("Bill", (JToken)billCode);
                }
            }
        }
    }
}
