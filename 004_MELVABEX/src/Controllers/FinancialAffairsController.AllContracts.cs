/*
 * Builds the JSON answer for the contract list and adds display and permission fields as the
 * result is parsed. The current member's identity and all contracts, bills and dictionary entries
 * are loaded first. Two handlers on the result use those loaded lists: one adds permission flags
 * by entity name, and the other turns id properties into readable names or codes. SysExcuteByJson
 * then runs with the request, the result and these handlers.
 */
using MELVABEX.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MELVABEX.Models.Entity;
using System.Net.Http;
using System;
using System.Web;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
	public partial class FinancialAffairsController: BaseController
	{
		//获取所有合同-------------------
		public ActionResult GetContracs()
		{
			SysActionResult ret = new SysActionResult();

			MemberShip memberShip = MELVABEXSessionManager.Identity();
			// The lists are loaded once, so each property callback looks up ids in memory instead
			// of querying again for every row.
			List<Contract> contract = sysService.LoadEntities<Contract>();
			List<Bill> bills = sysService.LoadEntities<Bill>();
			List<DictionaryData> dicts = sysService.LoadEntities<DictionaryData>();

			// Permission flags are added only when the entity name is exactly "Contracs" or
			// "ContractHelps"; any other entity gets no flags.
			ret.OnParseEntity += delegate(object sender, ParseEntityEventArgs args)
			{
				JObject retObj = args.JObject;
				if (args.EntityName.Equals("Contracs"))
				{
					//权限控制
					retObj.Add("hasAdd",memberShip.HasAuthorize(7020002, 0, AuthCheckBehavior.Return));
					retObj.Add("hasUpd",memberShip.HasAuthorize(7020004, 0, AuthCheckBehavior.Return));
				}
				if (args.EntityName.Equals("ContractHelps"))
				{
					retObj.Add("hasDel",memberShip.HasAuthorize(7020003, 0, AuthCheckBehavior.Return));
					retObj.Add("hasAuth", memberShip.HasAuthorize(7020004, 0, AuthCheckBehavior.Return));
				}
			};

			ret.OnParseProp += delegate(object sender, ParsePropEventArgs args)
			{
				if (args.PropName.Equals("user"))
				{
					User user = args.Val as User;
					args.JObject.Add("showuser", (JToken)(user != null ? user.FullName : ""));
					// Only this branch sets Handled; the other branches add their display fields
					// next to the property and leave it unset.
					args.Handled = true;
					return;
				}
				else if (args.PropName.Equals("receiptsid"))
				{
					string contractName = "";
					string contractNum = "";

					//对应合同
					if (args.Val != null && args.Val.ToString() != "")
					{
						long contractid = long.Parse(args.Val.ToString());

						Contract cont = contract.Where(con => con.Id == contractid).FirstOrDefault();
						if (cont != null)
						{
							contractName = cont.ContractName;
							contractNum = cont.ContractNum;
						}
					}

					args.JObject.Add("showcontractname", (JToken)contractName);
					args.JObject.Add("showcontractnum", (JToken)contractNum);
					return;
				}
				else if (args.PropName.Equals("paymentway"))
				{
					string paymentwaystr = "";

					//付款方式
					if (args.Val != null && args.Val.ToString() != "")
					{
						long paymentwayid = long.Parse(args.Val.ToString());
						DictionaryData paymentway = dicts.Where(con => con.Id == paymentwayid).FirstOrDefault();

						if (paymentway != null)
							paymentwaystr = paymentway.Data;
					}

					args.JObject.Add("showpaymentway", (JToken)paymentwaystr);
					return;
				}
				else if (args.PropName.Equals("billid"))
				{
					string billCode = "";

					//账单号
					if (args.Val != null && args.Val.ToString() != "")
					{
						long billid = long.Parse(args.Val.ToString());
						Bill bill = bills.Where(con => con.Id == billid).FirstOrDefault();
						if (bill != null)
							billCode = bill.BillCode;
					}

					args.JObject.Add("showbillcode", (JToken)billCode);
				}
			};

			// The handlers must be attached before this call, because it is the one that receives
			// ret.
			return Content(sysService.SysExcuteByJson(new SysActionArgument(Request), ret));
		}
	}
}
