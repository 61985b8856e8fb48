/*
 * Turns id-valued properties of an entity into readable text while the entity is written to JSON,
 * as a handler for a property-parsing event. OnParseProp checks the property name, finds the
 * matching record by id in one of the five cached lists, and adds that record's number, name, code
 * or data text to the entity's JObject under a new key. The lists are shared controller state and
 * must hold the records before the handler runs, since every lookup reads them. Ids that are null,
 * empty or match no record produce empty strings.
 */
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
namespace MELVABEX.Controllers
{
    public partial class FinancialAffairsController : BaseController
    {
        // The records whose numbers and names OnParseProp writes in place of the ids.
        private List<MELVABEX.Models.Entity.Contract> contracts;
        private List<MELVABEX.Models.Entity.Assets> assets;
        private List<MELVABEX.Models.Entity.ReceiptsBill> receipt;
        private List<MELVABEX.Models.Entity.DictionaryData> dicts;
        private List<MELVABEX.Models.Entity.Bill> bills;
        #region 账目管理
        #region 账单管理
        /// <summary>
        /// 财务管理安全用户全选功能
        /// </summary>
        public void OnParseProp(object sender, MELVABEX.Utils.ParsePropEventArgs args)
        {
            // The JObject being built lives on the derived ParseEntityEventArgs, so args is cast
            // to it. The cast throws if the event passes any other kind of args.
            var entityArgs = (MELVABEX.Utils.ParseEntityEventArgs)args;
            // Only this branch sets Handled. The other branches add their text keys and leave
            // Handled unchanged.
            if (("safeUserQuery").Equals(args.PropName))
            {
                MELVABEX.Models.Entity.User user = args.Val as MELVABEX.Models.Entity.User;
                // A value that is not a User adds nothing, but the property is still marked
                // handled below.
                if (user != null)
                {
                    // Only the user's Id and FullName are copied, into a nested object under
                    // safeUserQuery.
                    Newtonsoft.Json.Linq.JObject userJson = new Newtonsoft.Json.Linq.JObject();
                    userJson.Add(("Id"), user.Id);
                    userJson.Add(("FullName"), user.FullName);
                    entityArgs.JObject.Add(("safeUserQuery"), userJson);
                }
                args.Handled = true;
                return;
            }
            if (("contractId").Equals(args.PropName))
            {
                string contractNum = "";
                string contractName = "";
                // For example, a Val of 42 parses to 42. If a cached contract has Id 42, its
                // number and name go into contractAccount and contractName. A Val such as "abc"
                // makes long.Parse throw.
                if (args.Val != null && args.Val.ToString() != "")
                {
                    long cid = long.Parse(args.Val.ToString());
                    MELVABEX.Models.Entity.Contract con = contracts.Where(c => c.Id == cid)
                                                        .FirstOrDefault();
                    if (con != null)
                    {
                        contractNum = con.ContractNum;
                        contractName = con.ContractName;
                    }
                }
                // Both keys are added even when no contract matched, so the output carries them,
                // possibly empty, whenever this property is parsed.
                entityArgs.JObject.Add(("contractAccount"), contractNum);
                entityArgs.JObject.Add(("contractName"), contractName);
                return;
            }
            // Matches the property named assert and writes only the asset's AccountName, under
            // assertAccount.
            if (("assert").Equals(args.PropName))
            {
                string accountName = "";
                if (args.Val != null && args.Val.ToString() != "")
                {
                    long aid = long.Parse(args.Val.ToString());
                    MELVABEX.Models.Entity.Assets con = assets.Where(a => a.Id == aid)
                                                        .FirstOrDefault();
                    if (con != null)
                    {
                        accountName = con.AccountName;
                    }
                }
                entityArgs.JObject.Add(("assertAccount"), accountName);
                return;
            }
            // The id is resolved against the receipt list, and the receipt's No is written under
            // receipt.
            if (("receiptId").Equals(args.PropName))
            {
                string receiptNo = "";
                if (args.Val != null && args.Val.ToString() != "")
                {
                    long aid = long.Parse(args.Val.ToString());
                    MELVABEX.Models.Entity.ReceiptsBill con = receipt.Where(r => r.Id == aid)
                                                        .FirstOrDefault();
                    if (con != null)
                    {
                        receiptNo = con.No;
                    }
                }
                entityArgs.JObject.Add(("receipt"), receiptNo);
                return;
            }
            // Expenditure and material types both look their ids up in the same dicts list and
            // write the matching entry's Data text.
            if (("expenditureTypeId").Equals(args.PropName))
            {
                string expenditureType = "";
                if (args.Val != null && args.Val.ToString() != "")
                {
                    long aid = long.Parse(args.Val.ToString());
                    MELVABEX.Models.Entity.DictionaryData con = dicts.Where(d => d.Id == aid)
                                                        .FirstOrDefault();
                    if (con != null)
                    {
                        expenditureType = con.Data;
                    }
                }
                entityArgs.JObject.Add(("expenditureType"), expenditureType);
                return;
            }
            if (("materialTypeId").Equals(args.PropName))
            {
                string materialType = "";
                if (args.Val != null && args.Val.ToString() != "")
                {
                    long aid = long.Parse(args.Val.ToString());
                    MELVABEX.Models.Entity.DictionaryData con = dicts.Where(d => d.Id == aid)
                                                        .FirstOrDefault();
                    if (con != null)
                    {
                        materialType = con.Data;
                    }
                }
                entityArgs.JObject.Add(("materialType"), materialType);
                return;
            }
            // This is the last branch, so it ends the method without a return. Any property name
            // not matched above adds nothing and leaves Handled unchanged.
            if (("billId").Equals(args.PropName))
            {
                string bcode = "";
                if (args.Val != null && args.Val.ToString() != "")
                {
                    long aid = long.Parse(args.Val.ToString());
                    MELVABEX.Models.Entity.Bill con = bills.Where(b => b.Id == aid)
                                                        .FirstOrDefault();
                    if (con != null)
                    {
                        bcode = con.BillCode;
                    }
                }
                entityArgs.JObject.Add(("billCode"), bcode);
            }
        }
        #endregion
        #endregion
    }
}
