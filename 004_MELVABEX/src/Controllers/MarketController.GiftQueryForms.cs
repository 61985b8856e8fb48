/*
 * Builds the market query pages, answers the gift list grid request and serves a zipped activity
 * schedule workbook. The three QueryForm actions load saved default query settings for a form id
 * into ViewData and pass its executes to the view. QueryMarketGift works through handlers on rs.
 * One handler trims the property list, one turns nested objects into ids, and one turns stored ids
 * into display text. Permission lookups run before rs.Query, and a query callback adds the
 * filters. The lists of ids, contacts and customers live in closures that the handlers and the
 * callback share. reWrite writes an Excel workbook once per request number, zips it into a temp
 * folder and streams the zip.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Models;
using MELVABEX.Utils;
using Brivenex.QDF.Core;
using Ionic.Zip;
using NHibernate.Criterion;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Handlers;
using System.Web.Mvc;
using MELVABEX.Controllers;

namespace MELVABEX.Controllers
{
    public partial class MarketController : BaseController
    {
        public ActionResult QueryForm(int? id, bool? isDetailQuery)
        {
            // Contacts and dictionary entries are loaded in full once, so the per-row lambda below
            // can search them in memory instead of querying again for each export row.
            var clist = ServiceContainer.Resolve<IContactsService>().GetAll();
            var dicts = ServiceContainer.Resolve<IDicDataService>().GetAll();
            var drssl = Ssl();
            var result = ExportHelper.GetOutExportInfoList(ExportType.TransecEnty);
            if (result.Count > 0)
            {
                // Swaps the stored ids in each export row for readable text. Associate becomes a
                // user's full name, TargetCompany becomes the contact's customer name, and the
                // rank and area ids become dictionary Data. An id with no match becomes an empty
                // string. A non-numeric id makes Convert throw a FormatException, and a null one
                // converts to 0.
                result = result.Select(c =>
                {
                    // The user service is resolved again for each row and runs one lookup per row,
                    // unlike the contact and dictionary lookups, which reuse the lists loaded
                    // above.
                    var userDto = ServiceContainer.Resolve<ICommonService>().GetModelById<User>(Convert.ToInt32(c.Associate));
                    c.IssuedEmployeeName = userDto == null ? "" : userDto.FullName;
                    var contactDto = clist.FirstOrDefault(c2 => c2.Id == Convert.ToInt64(c.TargetCompany));
                    c.TargetCompany = contactDto == null ? "" : contactDto.Customer.Name;
                    var dictDto = dicts.Where(c2 => c2.Id == Convert.ToInt64(c.CustomerRankId)).FirstOrDefault();
                    c.CustomerRankId = dictDto == null ? "" : dictDto.Data;
                    var dictDto1 = dicts.Where(c2 => c2.Id == Convert.ToInt64(c.TargetAreaId)).FirstOrDefault();
                    c.TargetAreaId = dictDto1 == null ? "" : dictDto1.Data;
                    return c;
                }).ToList();
            }
            string formid = OfType.TransacEnty;
            // Any non-null isDetailQuery switches to the detail dialog form id, including false.
            // With false, the check below still passes, so the detail form's defaults are written
            // to ViewData. With true, the detail form id is used but ViewData is left empty.
            if (isDetailQuery != null) formid = OfType.MarketExploreEntryDetailDialog;
            var def = new QueryHelper().CreateQueryFormSubmitDefaultVm(formid);
            if (def != null && isDetailQuery != true)
            {
                ViewData["defwheresql"] = def.WhereSql;
                ViewData["selectindex"] = def.SelectIndex;
                ViewData["PageNumber"] = def.PageNumber;
                // Previously stashed export data is used only when the live export list is empty.
                // Reading TempData marks the entry for removal at the end of the request.
                if (result.Count <= 0 && TempData["ExportData"] != null)
                {
                    result = (List<OutExportInfo>)TempData["ExportData"];
                }
            }
            // Executes always come from the TransacEnty form, even when formid was switched to the
            // detail dialog above.
            var r = new QueryFormViewModel
            {
                Executes = ExecutesService.GetByFormId(OfType.TransacEnty),
                OutExportInfos = result,
                OutExportInfoTotal = ExportHelper.GetOutExportInfoTotal(ExportType.TransecEnty),
                Projects = drssl,
            };
            if (id != null)
            {
                ViewBag.MarketId = id;
                // Records the market entry's name, with a trade label, as the user service's
                // query-form log name. This happens only when an id is supplied.
                ServiceContainer.Resolve<IUserService>().LogNameQueryForm = RetriveFidName(new MarketDataService().GetMarketEntryName((int)id), "交易");
            }
            return View(r);
        }

        public ActionResult QueryForm2(int? id)
        {
            var def = new QueryHelper().CreateQueryFormSubmitDefaultVm(OfType.MarketPriceInquiry);
            if (def != null)
            {
                // This action stores the where clause under "wheresql", while QueryForm and
                // QueryForm3 use "defwheresql". Its view must read the matching key.
                ViewData["wheresql"] = def.WhereSql;
                ViewData["selectindex"] = def.SelectIndex;
                ViewData["PageNumber"] = def.PageNumber;
            }
            var r = new QueryFormViewModel
            {
                Executes = ExecutesService.GetByFormId(OfType.MarketPriceInquiry),
            };
            if (id != null)
            {
                ViewBag.MarketId = id;
                ServiceContainer.Resolve<IUserService>().LogNameQueryForm = RetriveFidName(new MarketDataService().GetMarketEntryName((int)id), "交易询价");
            }
            return View(r);
        }

        public ActionResult QueryForm3(int? id)
        {
            // Same steps as QueryForm2, but for the market price enquiry entry form. It labels the
            // log name as a market enquiry.
            var def = new QueryHelper()
                .CreateQueryFormSubmitDefaultVm(OfType.MarketPriceEnquiryEntry);
            if (def != null)
            {
                ViewData["defwheresql"] = def.WhereSql;
                ViewData["selectindex"] = def.SelectIndex;
                ViewData["PageNumber"] = def.PageNumber;
            }

            var r = new QueryFormViewModel
            {
                Executes = ExecutesService.GetByFormId(OfType.MarketPriceEnquiryEntry),
            };
            if (id != null)
            {
                ViewBag.MarketId = id;
                ServiceContainer.Resolve<IUserService>().LogNameQueryForm = RetriveFidName(new MarketDataService().GetMarketEntryName((int)id), "市场询价");
            }
            return View(r);
        }

        #region APP
        public ActionResult Entry()
        {
            
            return View();
        }
        #endregion

        public ActionResult MarketGift()
        {
            return this.View();
        }

        /// <summary>
        /// Answers the paged grid request for gifts. The paging fields look like DataTables
        /// server-side fields (sEcho, iDisplayStart, iDisplayLength). The handlers are attached
        /// before rs.Query is called.
        /// </summary>
        [HttpPost]
        public ActionResult QueryMarketGift(bool isDetailQuery, 
            int sEcho, int iDisplayLength, int iDisplayStart, string sSearch)
        {
            ProcessParams(this, isDetailQuery, sEcho, iDisplayLength, iDisplayStart, sSearch);
            List<long> cusIds = new List<long>();
            List<long> conIds = new List<long>();
            List<long> usIds = new List<long>();
            List<MELVABEX.Models.Entity.Customer> customes = new List<MELVABEX.Models.Entity.Customer>();
            List<Contacts> contacts = new List<Contacts>();
            List<User> users = new List<User>();
            // Dictionary entries are loaded once so that the PackingType, GiftType, GiftArea,
            // MakeSample and State lookups below run in memory.
            var dicts = ((IDictionaryService)MELVABEX.Data.ServiceFactory.CreateDicDataService()).GetAll();
            var curr = MELVABEXSessionManager.Identity();
            rs.OnResult += ret =>
            {
                // Adds per-row permission flags to the JSON. For a gift row, read, edit and delete
                // are checked against its BuyerId, and a null BuyerId is checked as 0. Any other
                // entity gets create and edit flags checked against owner 0.
                ret.OnParseEntity += (sender, args) =>
                {
                    var gm = args.Entity as MELVABEX.Models.Entity.MaterialsGift;
                    if (gm != null)
                    {
                        args.JObject.Add("canRead", curr.HasAuthorize(2050103L, gm.BuyerId.GetValueOrDefault(), MELVABEX.Utils.AuthCheckBehavior.Return));
                        args.JObject.Add("canEdit", curr.HasAuthorize(2050104L, gm.BuyerId.GetValueOrDefault(), MELVABEX.Utils.AuthCheckBehavior.Return));
                        args.JObject.Add("canDelete", curr.HasAuthorize(2050108L, gm.BuyerId.GetValueOrDefault(), MELVABEX.Utils.AuthCheckBehavior.Return));
                    }
                    else
                    {
                        args.JObject.Add("canCreate", curr.HasAuthorize(2050102L, 0L, MELVABEX.Utils.AuthCheckBehavior.Return));
                        args.JObject.Add("canEdit", curr.HasAuthorize(2050104L, 0L, MELVABEX.Utils.AuthCheckBehavior.Return));
                    }
                };

                ret.OnParseProp += (sender, args) =>
                {
                    // This is a plain if, not part of the else-if chain below. After handling
                    // Buyer, the chain is still tested but no branch matches. Froms starts as the
                    // buyer's full name, or as empty when there is no buyer.
                    if (args.PropName.Equals("Buyer"))
                    {
                        var u = args.Val as User;
                        args.JObject.Add("BuyerId", u == null ? (long?)null : u.Id);
                        args.Handled = true;
                        string username = "";
                        if (u != null)
                        {
                            username = u.FullName;
                        }
                        args.JObject.Add("Froms", username);
                    }
                    if (args.PropName.Equals("StrContacts"))
                    {
                        var u = args.Val as String;
                        // The indexer is used here, not Add, because Froms may already exist from
                        // the Buyer branch. JObject.Add throws on a duplicate name, while the
                        // indexer replaces the value. If StrContacts is parsed after Buyer, the
                        // contact string wins.
                        args.JObject["Froms"] = u;
                    }
                    else if (args.PropName.Equals("SubCustomerRank"))
                    {
                        var u = args.Val as String;
                        args.JObject.Add("SubCustomerRanks", u);
                    }
                    else if (args.PropName.Equals("Contacts"))
                    {
                        if (args.Val != null)
                        {
                            // long.Equals(object) is true only for a boxed long of the same value.
                            // A value boxed as another numeric type never matches. Handled is set
                            // even when no contact matches, so no contact fields are added for
                            // that row.
                            var c = contacts.FirstOrDefault(c1 => c1.Id.Equals(args.Val));
                            if (c != null)
                            {
                                args.JObject.Add("ContactsId", c.Id);
                                args.JObject.Add("Positions", c.Name);
                                args.JObject.Add("CustomerRanks", c.Customer.Name);
                            }
                            args.Handled = true;
                        }
                    }
                    else if (args.PropName.Equals("PackingType"))
                    {
                        if (args.Val != null)
                        {
                            // The raw dictionary id is matched against the dictionary list loaded
                            // at the start. The display text goes into a pluralised key,
                            // PackingTypes. The same pattern repeats for GiftType, GiftArea,
                            // MakeSample and State.
                            var c = dicts.FirstOrDefault(c1 => c1.Id.Equals(args.Val));
                            args.JObject.Add("PackingTypes", c.Data);
                            args.Handled = true;
                        }
                    }
                    else if (args.PropName.Equals("GiftType"))
                    {
                        if (args.Val != null)
                        {
                            var c = dicts.FirstOrDefault(c1 => c1.Id.Equals(args.Val));
                            args.JObject.Add("GiftTypes", c.Data);
                            args.Handled = true;
                        }
                    }
                    else if (args.PropName.Equals("GiftArea"))
                    {
                        if (args.Val != null)
                        {
                            var c = dicts.FirstOrDefault(c1 => c1.Id.Equals(args.Val));
                            args.JObject.Add("GiftAreas", c.Data);
                            args.Handled = true;
                        }
                    }
                    else if (args.PropName.Equals("MakeSample"))
                    {
                        if (args.Val != null)
                        {
                            var c = dicts.FirstOrDefault(c1 => c1.Id.Equals(args.Val));
                            args.JObject.Add("MakeSamples", c.Data);
                            args.Handled = true;
                        }
                    }
                    else if (args.PropName.Equals("State"))
                    {
                        if (args.Val != null)
                        {
                            var c = dicts.FirstOrDefault(c1 => c1.Id.Equals(args.Val));
                            args.JObject.Add("States", c.Data);
                            args.Handled = true;
                        }
                    }
                    else if (args.PropName.Equals("Company"))
                    {
                        if (args.Val != null)
                        {
                            // customes is filled from the contacts' customers before rs.Query runs.
                            var c = customes.FirstOrDefault(c1 => c1.Id.Equals(args.Val));
                            // A company id with no match in customes shows as an empty string
                            // rather than being left out.
                            args.JObject.Add("Customers", c == null ? "" : c.Name);
                            args.Handled = true;
                        }
                    }
                };
            };
            rs.OnFilterProps += (sender, args) =>
            {
                // Replaces whatever property list was proposed with a fixed whitelist. Only these
                // properties reach the parsing handlers and the JSON output. Adding a column to
                // the grid means adding it here too.
                args.Props.Clear();
                args.Props.Add("Id");
                args.Props.Add("Buyer");
                args.Props.Add("IssueDate");
                args.Props.Add("CustomerLevelId");
                args.Props.Add("CreationTime");
                args.Props.Add("Money");
                args.Props.Add("CrmManOrderId");
                args.Props.Add("BatchNumber");
                args.Props.Add("Company");
                args.Props.Add("ShopName");
                args.Props.Add("Position");
                args.Props.Add("TelArea");
                args.Props.Add("Contacts");
                args.Props.Add("StrContacts");
                args.Props.Add("Chain");
                args.Props.Add("ShopAddress");
                args.Props.Add("ContractNO"); 
                args.Props.Add("ContractZip");
                args.Props.Add("ContactTel");
                args.Props.Add("GiftType");
                args.Props.Add("GiftArea");
                args.Props.Add("PackingType");
                args.Props.Add("PackingNumber");
                args.Props.Add("GiftWay");
                args.Props.Add("IssueWay");
                args.Props.Add("StartDate");
                args.Props.Add("EndDate");
                args.Props.Add("IssueSize");
                args.Props.Add("CRMOrderNO");
                args.Props.Add("Remark");
                args.Props.Add("CustomerOrderId");
                args.Props.Add("ProofPic");
                args.Props.Add("Receipt");
                args.Props.Add("MakeSample");
                args.Props.Add("State");
                args.Props.Add("SubID");
            };
            rs.OnFilterEntityProps += (sender, args) =>
            {
                // Buyer, Contacts and Company arrive as nested objects. Each is reduced to its
                // numeric Id, and the id is collected for the search filters in the query
                // callback. An Id that fails long.TryParse is neither collected nor marked
                // handled.
                if (args.ParentPropName.Equals("Buyer") || args.ParentPropName.Equals("BuyerId"))
                {
                    var u = args.Val as JObject;
                    long userId;
                    if (long.TryParse(u.Value<string>("Id"), out userId))
                    {
                        usIds.Add(userId);
                        args.JToken = userId;
                        args.Handled = true;
                    }

                }
                if (args.ParentPropName.Equals("Contacts"))
                {
                    var u = args.Val as JObject;
                    long userId;
                    if (long.TryParse(u.Value<string>("Id"), out userId))
                    {
                        conIds.Add(userId);
                        args.JToken = userId;
                        args.Handled = true;
                    }

                }
                if (args.ParentPropName.Equals("Company"))
                {
                    var u = args.Val as JObject;
                    long userId;
                    if (long.TryParse(u.Value<string>("Id"), out userId))
                    {
                        cusIds.Add(userId);
                        args.JToken = userId;
                        args.Handled = true;
                    }
                }
                // Dictionary-backed properties are reduced to their Id as a string, with no
                // numeric parsing and no collection for filtering.
                if (args.ParentPropName.Equals("PackingType"))
                {
                    var u = args.Val as JObject;
                    args.JToken = u.Value<string>("Id");
                    args.Handled = true;
                }
                if (args.ParentPropName.Equals("GiftType"))
                {
                    var u = args.Val as JObject;
                    args.JToken = u.Value<string>("Id");
                    args.Handled = true;
                }
                if (args.ParentPropName.Equals("GiftArea"))
                {
                    var u = args.Val as JObject;
                    args.JToken = u.Value<string>("Id");
                    args.Handled = true;
                }
                if (args.ParentPropName.Equals("MakeSample"))
                {
                    var u = args.Val as JObject;
                    args.JToken = u.Value<string>("Id");
                    args.Handled = true;
                }
                if (args.ParentPropName.Equals("State"))
                {
                    var u = args.Val as JObject;
                    args.JToken = u.Value<string>("Id");
                    args.Handled = true;
                }
                if (args.ParentPropName.Equals("SubCustomerRank"))
                {
                    var u = args.Val as JObject;
                    args.JToken = u.Value<string>("Id");
                    args.Handled = true;
                }
            };
            var cuss = MELVABEXSessionManager.Identity().Customers(); //根据权限查客户
            // Loads the users behind the permitted customer models. Only users whose level is not
            // Employee are kept as uids.
            var users2 = cuss.Models != null && cuss.Models.Length > 0
                ? ServiceFactory.CreateCommonService().GetAllById("MELVABEX.Models.Entity.User", cuss.Models.Select(c => c.UserId))
                : null;
            var uids = users2 != null && users2.Length > 0
                ? users2.Cast<User>().Where(c => c.Level != UserLevel.Employee).Select(c => c.Id).ToArray()
                : new long[0];
            // With no qualifying user the request stops with an exception carrying a no-permission
            // message, before any contacts are loaded or the query runs.
            if (uids.Length == 0)
                throw new Exception("无权限");
            // Contacts are fetched under the qualifying ids, then kept only where the contact's
            // customer Id is in uids. Their customers become the lookup list for the Company
            // column.
            contacts = ServiceContainer.Resolve<IContactsService>().GetByCustomerRecursive(uids).ToList();
            contacts = contacts.Where(c => uids.Contains(c.Customer.Id)).ToList();
            customes = contacts.Select(c => c.Customer).ToList();
            return ProcessResult(rs.Query<MELVABEX.Models.QueryResult<MELVABEX.Models.Entity.Basic<long>>>("MELVABEX.Models.Entity.MaterialsGift", q =>
            {
                // Newest gifts come first, sorted by Id descending.
                q.AddSortOrder(Order.Desc("Id"));
                // Unless Actived is set, recycled gifts are left out. When Deleted is set, only
                // recycled gifts are asked for.
                if (!Actived) q.AddCriterion(Restrictions.Eq("InRecycleBin", false));
                if (Deleted) q.AddCriterion(Restrictions.Eq("InRecycleBin", true));
                // The free-text search matches BatchNumber or CRMOrderNO as a substring. The
                // buyer, company and contact id filters are applied only inside this branch, using
                // whatever ids the entity-property handler has collected by then.
                if (!string.IsNullOrEmpty(sSearch))
                {
                    q.AddCriterion(Restrictions.Or(
                        Restrictions.Like("BatchNumber", "%" + sSearch + "%"),
                        Restrictions.Like("CRMOrderNO", "%" + sSearch + "%")
                        ));

                    if (usIds.Count > 0) q.AddCriterion(Restrictions.In("BuyerId", usIds));
                    if (cusIds.Count > 0) q.AddCriterion(Restrictions.In("Company.Id", cusIds));
                    if (conIds.Count > 0) q.AddCriterion(Restrictions.In("Contacts.Id", conIds));
                }
                // 将客户的约束作为默认的条件进行过滤
                {
                    int stamp;
                    // When permitted customer models exist, a raw SQL restriction is added. It is
                    // built from the distinct join of their UserId values.
                    if (cuss.Models != null && cuss.Models.Length > 0)
                    {
                        var sql = "select mg from MaterialsGift mg "
                                + " join fetch mg.Company c"
                                + " where c.UserId in (" + String.Join(", ", cuss.Models.Select(cus => cus.UserId).ToArray()) + ")";
                        q.AddCriterion(Expression.Sql(sql));
                    }
                    else if (cuss.Datas != null && int.TryParse(cuss.Datas.FirstOrDefault(), out stamp))
                        q.AddCriterion(Expression.Sql("Id < 0"));
                    else if (!MELVABEXSessionManager.Identity().IsSuperAdmin)
                    {
                        // A user who is not a super admin gets the same negative-Id restriction
                        // when nothing has been collected in any of the four id lists.
                        if (users.Count <= 0 && cusIds.Count <= 0 && conIds.Count <= 0 && usIds.Count <= 0)
                            q.AddCriterion(Expression.Sql("Id < 0"));
                    }
                }
            }));
        }

        [HttpGet]
        public ActionResult MarketGiftCTUD()
        {
            // A new, empty MaterialsGift is serialized into ViewData as the page's initial
            // business model for the MarketGiftCT view.
            var m = new MaterialsGift();
            ViewData["_page_biz_model_"] = JSON.stringify(m);
            return View("MarketGiftCT");
        }

        /// <summary>
        /// Expects query parameters req, the request number used in the file names, and name, a
        /// date string. A missing name converts to DateTime.MinValue, and an unparsable name throws
        /// a FormatException.
        /// </summary>
        public ActionResult reWrite()
        {
            ControllerContext.HttpContext.Response.Clear();
            string req = Request.QueryString.Get("req");
            string datetime = Request.QueryString.Get("name");
            DateTime date = Convert.ToDateTime(datetime);
            ApplicationDirectoryManager.CreateDirectory(Server.MapPath(@"\Temp\download"));
            string downloadDir = Server.MapPath(@"\Temp\download\");
            // req is placed directly into the file path. The full-path check below decides whether
            // the result may be served.
            string filename = downloadDir + "市场活动申请" + req + "活动日程表.xlsx";
            string downloadRoot = Path.GetFullPath(downloadDir);
            // A trailing separator is added so that the prefix test accepts only paths inside the
            // download folder. Without it, a sibling folder whose name starts with "download"
            // would also pass.
            if (!downloadRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
                downloadRoot += Path.DirectorySeparatorChar;
            // GetFullPath resolves any ".." segments that come from req. A path that resolves
            // outside the download folder gets a 404 response.
            if (!Path.GetFullPath(filename).StartsWith(downloadRoot, StringComparison.OrdinalIgnoreCase))
                return HttpNotFound();
            // The zip acts as a cache keyed only by req. Once it exists, later calls reuse it,
            // even with a different date, and the workbook is not rebuilt.
            if (!System.IO.File.Exists(filename + ".zip"))
            {
                using (FileStream fs = System.IO.File.OpenWrite(filename))
                {
                    // The helper builds the schedule workbook for the parsed date. It is written
                    // to the .xlsx file first, because the zip is made from that file on disk.
                    XSSFWorkbook excel = (XSSFWorkbook)new MarketGiftCreateHelper().solveExcel(date);
                    excel.Write(fs);
                }
                using (ZipFile zip = new ZipFile(Encoding.UTF8))
                {
                    // The empty directory name puts the workbook at the root of the archive.
                    zip.AddFile(filename, "");
                    zip.Save(filename + ".zip");
                }
            }

            FileInfo f = new FileInfo(filename + ".zip");
            // Content-Length is the size of the zip file. The download name, built from req, is
            // set in Content-Disposition.
            Response.AddHeader("Content-Length", f.Length.ToString());
            Response.AddHeader("Content-Disposition", "attachment;FileName=市场活动申请编号" + req + "活动日程表.zip");
            Response.WriteFile(filename + ".zip");
            Response.End();
            Response.Close();
            GC.Collect();
            return null;
        }

        /// <summary>
        /// Reads the grid paging parameters through ProcessParams and returns null. MVC treats a
        /// null result as an empty response.
        /// </summary>
        public ActionResult QueryMarketData(
            bool isDetailQuery, 
            int sEcho, 
            int iDisplayLength,
            int iDisplayStart, 
            string sSearch)
        {
            ProcessParams(this, isDetailQuery, sEcho, iDisplayLength, iDisplayStart, sSearch);
            return null;
        }
    }
}
