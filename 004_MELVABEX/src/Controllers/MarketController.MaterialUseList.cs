/*
 * Builds the JSON for the material-use list. Users, printed materials, customers and contacts are
 * loaded into memory first, then every MaterialsUse not in the recycle bin goes to ToJson.
 * OnParseEntity adds permission flags to the list and to each row. OnParseProp turns stored IDs
 * into names in matching "…Text" fields. The handlers use the lookup lists, so those lists must be
 * loaded before ToJson runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using MELVABEX.Utils;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;


namespace MELVABEX.Controllers
{
    /// <summary>
    ///市场控制器
    /// </summary>
	public partial class MarketController : BaseController
	{
		/// <summary>
		/// 保存领用记录
		/// </summary>
		/// <returns></returns>
		[HttpPost]
		public ActionResult MaterialsUseJson(ICBCRMQueryFactory factory, MemberShip curr)
		{
			// Loaded once per request, so each lookup below scans a list in memory instead of
			// querying again.
			var users = factory.Create<User>().Where(u => !u.InRecycleBin).ToList();
			var prints = factory.Create<MaterialsOrPrint>().Where(p => !p.InRecycleBin).ToList();
			var customes = factory.Create<Customer>().Where(c => !c.InRecycleBin).ToList();
			var contacts = factory.Create<Contacts>().Where(c => c.MobileNumber1 != null || c.OfficeTel != null).ToList();

			return ToJson(true, "", "", factory.Create<MaterialsUse>().Where(m => !m.InRecycleBin).ToList(), ret =>
			{
				ret.OnParseEntity += (sender, args) =>
				{
					if (args.PropName == "List")
					{
						// List-level checks pass 0 as the second argument. Row-level checks pass
						// the row's PostBy, so the same permission code can give a different
						// answer for each row.
						args.JObject.Add("HasAdd", curr.HasAuthorize(2050302L, 0, AuthCheckBehavior.Return));
						args.JObject.Add("HasRowDelete", curr.HasAuthorize(2050304L, 0, AuthCheckBehavior.Return));
					}

					if (args.PropName == "Row")
					{
						var matUse = args.Entity as MaterialsUse;

						args.JObject.Add("HasRowEdit", curr.HasAuthorize(2050303L, matUse.PostBy.Value, AuthCheckBehavior.Return));
						args.JObject.Add("HasRowDelete", curr.HasAuthorize(2050304L, matUse.PostBy.Value, AuthCheckBehavior.Return));
					}
				};

				ret.OnParseProp += (sender, args) =>
				{
					if (!(args.Entity is MaterialsUse)) return;
					// Declared inside the handler, so it starts empty for every property. A
					// missing, empty or unmatched ID gives an empty "…Text" value.
					string supliers = "";
					switch (args.PropName)
					{
						case "Category":
							{
								// Category is marked Handled and gets no matching text field.
								args.Handled = true;
								break;
							}
						case "UseCount":
							{
								if (args.Val != null && args.Val.ToString() != "")
								{
									// long.Parse throws if the value is not numeric. A value of
									// "15" finds the user with Id 15 and writes that user's
									// FullName into UseCountText.
									var uid = long.Parse(args.Val.ToString());
									var user = users.Where(u => u.Id == uid).FirstOrDefault();
									if (user != null) supliers = (string)user.FullName;
								}
								args.JObject.Add("UseCountText", supliers);
								break;
							}
						case "PostBy":
							{
								if (args.Val != null && args.Val.ToString() != "")
								{
									var uid = long.Parse(args.Val.ToString());
									var user = users.Where(u => u.Id == uid).FirstOrDefault();
									if (user != null) supliers = (string)user.FullName;
								}
								args.JObject.Add("PostByText", supliers);
								break;
							}
						case "Name":
							{
								if (args.Val != null && args.Val.ToString() != "")
								{
									var supliersid = long.Parse(args.Val.ToString());
									var suplier = customes.Where(c => c.Id == supliersid).FirstOrDefault();
									if (suplier != null) supliers = (string)suplier.Name;
								}
								args.JObject.Add("NameText", supliers);
								break;
							}
						case "Type":
							{
								if (args.Val != null && args.Val.ToString() != "")
								{
									var contractid = long.Parse(args.Val.ToString());
									// Only contacts with a mobile or office number were loaded, so
									// a Type ID for any other contact gives an empty TypeText.
									var contact = contacts.Where(c => c.Id == contractid).FirstOrDefault();
									if (contact != null) supliers = (string)contact.Name;
								}
								args.JObject.Add("TypeText", supliers);
								break;
							}
						//领用物料名称
						case "position":
							{
								if (args.Val != null && args.Val.ToString() != "")
								{
									var pid = long.Parse(args.Val.ToString());
									var p = prints.Where(c => c.Id == pid).FirstOrDefault();
									if (p != null) supliers = (string)p.Name;
								}
								args.JObject.Add("positionText", supliers);
								break;
							}
						case "contractid":
							{
								// Only the exact strings "1" and "0" map to "是" and "否". Any other
								// value leaves contractidText empty.
								if (args.Val != null && args.Val.ToString() == "1")
								{
									supliers = "是";
								}
								else if (args.Val != null && args.Val.ToString() == "0")
								{
									supliers = "否";
								}
								args.JObject.Add("contractidText", supliers);
								break;
							}
						default:
							break;
					}
				};
			});
		}
	}
}
