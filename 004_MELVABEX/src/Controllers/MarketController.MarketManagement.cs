/*
 * Handles the web requests for marketing activities, marketing campaigns, market probes and probe
 * feedback replies. Each action reads the signed-in identity from MELVABEXSessionManager, pulls
 * query or form data through Utils.Web, checks permission codes with HasAuthorize, and hands the
 * work to MarketManager. Write actions run their permission checks and the manager call inside a
 * Utils.Web.SaveOperator lambda, so a failing check ends the lambda before the manager is reached.
 * Every returned SysActionResult gets an OnParseEntity handler that sets args.Handled per property
 * name, sometimes through Utils.Json.CreateJsonText. List actions for activities, probes and
 * replies share one block that settles userId and onlyMa before the query filters are parsed.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 市场管理的Controller
    /// </summary>
    public partial class MarketController : BaseController
    {
        #region 市场管理
        #region 市场营销活动
        /// <summary>
        /// 市场营销活动的首页
        /// </summary>
        /// <returns></returns>
        public ActionResult MarketLook()
        {
            // The identity's Current supplies the Id, FullName and OrganizationId that the other
            // actions in this controller also rely on.
            var curr = MELVABEXSessionManager.Identity();
            // Init data is loaded for the caller's own id, and the result is rendered by the
            // "MarketActivity" view rather than one named after this action.
            SysActionResult ret = MarketManager.GetMarketActivityInit(curr.Current.Id);
            ret.OnParseEntity += (sender, args) =>
            {
                // FullName is passed to CreateJsonText under its own property name, followed by
                // five permission flags, each written as the string "true" or "false".
                args.Handled = Utils.Json.CreateJsonText(args, nameof(curr.Current.FullName), curr.Current.FullName);
                // Each flag depends only on whether the caller holds the given code, with no
                // target id. For example, a user holding 20203022 but not 20203023 gets HasAddAuth
                // "true" and HasEditAuth "false".
                args.Handled = curr.HasAuthorize(20203022) ? Utils.Json.CreateJsonText(args, nameof(UserAuthMap.HasAddAuth), "true") : Utils.Json.CreateJsonText(args, nameof(UserAuthMap.HasAddAuth), "false");
                args.Handled = curr.HasAuthorize(20203023) ? Utils.Json.CreateJsonText(args, nameof(UserAuthMap.HasEditAuth), "true") : Utils.Json.CreateJsonText(args, nameof(UserAuthMap.HasEditAuth), "false");
                args.Handled = curr.HasAuthorize(20203024) ? Utils.Json.CreateJsonText(args, nameof(UserAuthMap.HasOutIntoAuth), "true") : Utils.Json.CreateJsonText(args, nameof(UserAuthMap.HasOutIntoAuth), "false");
                args.Handled = curr.HasAuthorize(20203031) ? Utils.Json.CreateJsonText(args, nameof(UserAuthMap.HasAddMemberAuth), "true") : Utils.Json.CreateJsonText(args, nameof(UserAuthMap.HasAddMemberAuth), "false");
                args.Handled = curr.HasAuthorize(20203032) ? Utils.Json.CreateJsonText(args, nameof(UserAuthMap.HasDelMemberAuth), "true") : Utils.Json.CreateJsonText(args, nameof(UserAuthMap.HasDelMemberAuth), "false");
            };
            return View("MarketActivity", ret);
        }
        /// <summary>
        /// 获取市场营销活动的List
        /// </summary>
        /// <returns></returns>
        public ActionResult ListMarketActivity()
        {
            var curr = MELVABEXSessionManager.Identity();
            // authAll is the 2020301 check made without a target id. It decides whether another
            // user's activities may be listed, and it short-circuits the per-row HasAuth check
            // further down.
            bool authAll = curr.HasAuthorize(2020301);
            // A missing value, or one of 0 or below, is not taken as a requested user, and control
            // falls to the else branch that scopes the list to the caller.
            long userId = Utils.Web.GetRequest("QueryParam[UserId]").ConvertTo<long>();
            bool onlyMa = false;
            if (userId > 0)
            {
                if (userId != curr.Current.Id)
                {
                    // When the requested user is someone other than the caller, the list needs
                    // authAll and the requested userId is kept.
                    if (authAll)
                    {
                        onlyMa = true;
                    }
                    else
                    {
                        // Without authAll the action returns an empty SysActionResult at once,
                        // before the query is parsed and before MarketManager is called.
                        return new SysActionResult(null);
                    }
                }
                else
                {
                    // The requested id equals the caller's id here. The extCfg lookup below
                    // decides whether onlyMa is switched on.
                    userId = curr.Current.Id;
                    // The request's JSON array under REQUEST_KEY must hold an entry whose "key" is
                    // "QueryParam[UserId]". FirstOrDefault returns null when no such entry exists,
                    // and indexing that null result throws.
                    var sUserId = Utils.Web.GetRequest(HandlerJsonAttribute.REQUEST_KEY).FirstOrDefault(j => (string)j["key"] == "QueryParam[UserId]")["extCfg"]["userId"].ConvertTo<string>();
                    if (!string.IsNullOrWhiteSpace(sUserId))
                    {
                        // The extCfg value is expanded into users through FindUserSpread within
                        // the caller's organization. The caller's id is then appended, and onlyMa
                        // is set only when the combined list contains userId.
                        var users = UserManager.FindUserSpread(curr.Current.OrganizationId, sUserId);
                        IList<long> userIds = users.AsEnumerable().Select(u => u.Id).ToList();
                        userIds.Add(curr.Current.Id);
                        if (userIds.Contains(userId))
                        {
                            onlyMa = true;
                        }
                    }

                }
            }
            else
            {
                // With no usable requested user, the query is scoped to the caller's id. onlyMa
                // then depends on the extCfg lookup.
                userId = curr.Current.Id;
                var sUserId = Utils.Web.GetRequest(HandlerJsonAttribute.REQUEST_KEY).FirstOrDefault(j => (string)j["key"] == "QueryParam[UserId]")["extCfg"]["userId"].ConvertTo<string>();
                if (!string.IsNullOrWhiteSpace(sUserId))
                {
                    var users = UserManager.FindUserSpread(curr.Current.OrganizationId, sUserId);
                    IList<long> userIds = users.AsEnumerable().Select(u => u.Id).ToList();
                    userIds.Add(curr.Current.Id);
                    if (!userIds.Contains(userId))
                    {
                        // onlyMa is switched on only when the combined id list does not contain
                        // userId.
                        onlyMa = true;
                    }
                }
                else
                {
                    // A blank or whitespace extCfg userId leaves onlyMa false, which is the same
                    // value it was given at declaration.
                    onlyMa = false;
                }
            }
            // The "Query" part of the request is deserialized into QueryInfo. A null QueryParam
            // entry means the filter was not supplied.
            QueryInfo query = Utils.Web.GetRequest("Query").ToObject<QueryInfo>();
            string name = query.QueryParam["Name"];
            // Each optional filter follows the same pattern. For example, Stage "2" becomes 2, and
            // a missing Stage becomes null so the manager receives no stage filter.
            int? stage = query.QueryParam["Stage"] == null ? (int?)null : query.QueryParam["Stage"].ConvertTo<int>();
            DateTime? beginDate = query.QueryParam["BeginDate"] == null ? (DateTime?)null : query.QueryParam["BeginDate"].ConvertTo<DateTime>();
            DateTime? endDate = query.QueryParam["EndDate"] == null ? (DateTime?)null : query.QueryParam["EndDate"].ConvertTo<DateTime>();
            // The manager receives the resolved userId, the caller's organization, the text, stage
            // and date filters, paging and onlyMa.
            var ret = MarketManager.ListMarketActivity(userId, curr.Current.OrganizationId, name, stage, beginDate, endDate, query.PageParam, onlyMa);
            ret.OnParseEntity += (sender, args) =>
              {
                  // The entity is cast with "as". If it is not a MarketActivity, p is null and the
                  // Children or HasAuth branches would throw when they read its members.
                  MarketActivity p = args.Entity as MarketActivity;
                  switch (args.PropName)
                  {
                      case "Children":
                          // Children gets Handled true only when the list exists and has at least
                          // one entry. A null list or a count of 0 gives false.
                          if (p.Children != null && p.Children.Count > 0)
                          {
                              args.Handled = true;
                          }
                          else
                          {
                              args.Handled = false;
                          }
                          break;
                      case "HasAuth":
                          // With authAll, every row gets HasAuth "true" without further checks.
                          if (authAll)
                          {
                              args.Handled = Utils.Json.CreateJsonText(args, "HasAuth", "true");
                          }
                          else
                          {
                              // Without authAll, both checks must pass in Return mode: 2020301
                              // against the activity's own Id, then 2020303 against its Master's
                              // Id. If the first passes and the second fails, the row gets
                              // "false".
                              if (!curr.HasAuthorize(2020301, p.Id, AuthCheckBehavior.Return) || !curr.HasAuthorize(2020303, p.Master.Id, AuthCheckBehavior.Return))
                              {
                                  args.Handled = Utils.Json.CreateJsonText(args, "HasAuth", "false");
                              }
                              else
                              {
                                  args.Handled = Utils.Json.CreateJsonText(args, "HasAuth", "true");
                              }
                          }
                          break;
                      default:
                          break;
                  }
              };
            return ret;
        }
        /// <summary>
        /// 创建市场活动行为
        /// </summary>
        /// <returns></returns>
        public ActionResult CreateMarketActivity()
        {
            var curr = MELVABEXSessionManager.Identity();
            // SaveOperator runs the invoker lambda. The new activity is read from the "Fields"
            // form object.
            SysActionResult ret = Utils.Web.SaveOperator(invoker: () => {
                MarketActivity obj = Utils.Web.GetFormObject<MarketActivity>("Fields");
                // Permission is checked against the id of the campaign the activity belongs to, so
                // obj.Campaign must be filled in the form. The check runs before
                // CreateMarketActivity.
                curr.HasAuthorize(2020301, obj.Campaign.Id, AuthCheckBehavior.ThrowException);
                // The caller's Current user is passed to the manager along with the form object.
                return MarketManager.CreateMarketActivity(obj, curr.Current);
            } );
            ret.OnParseEntity += (sender, args) =>
            {
                // FullName is passed to CreateJsonText for every property. Users then has
                // args.Handled overwritten with true, and other properties keep the CreateJsonText
                // result.
                args.Handled = Utils.Json.CreateJsonText(args, nameof(curr.Current.FullName), curr.Current.FullName);
                switch (args.PropName)
                {
                    case nameof(MarketActivity.Users):
                        args.Handled = true;
                        break;
                    default:
                        break;
                }
            };
            return ret;
        }
        /// <summary>
        /// 编辑市场营销活动
        /// </summary>
        /// <returns></returns>
        public ActionResult UpdateMarketActivity()
        {
            var curr = MELVABEXSessionManager.Identity();
            SysActionResult ret = Utils.Web.SaveOperator(invoker: () =>
            {
                MarketActivity obj = Utils.Web.GetFormObject<MarketActivity>("Fields");
                long id = obj.Id;
                // Two checks run before the update: 2020301 against the activity id, then 2020303
                // against the Master id. Both ids come from the submitted form, not from a stored
                // record.
                curr.HasAuthorize(2020301, id, AuthCheckBehavior.ThrowException);
                curr.HasAuthorize(2020303, obj.Master.Id, AuthCheckBehavior.ThrowException);
                return MarketManager.UpdateMarketActivity(obj);
            });
            ret.OnParseEntity += (sender, args) =>
            {
                // Same serialization handling as in creation: FullName is passed on, and Users is
                // forced to Handled true.
                args.Handled = Utils.Json.CreateJsonText(args, nameof(curr.Current.FullName), curr.Current.FullName);
                switch (args.PropName)
                {
                    case nameof(MarketActivity.Users):
                        args.Handled = true;
                        break;
                    default:
                        break;
                }
            };
            return ret;
        }
        /// <summary>
        /// 删除市场营销活动
        /// </summary>
        /// <returns></returns>
        public ActionResult DeleteMarketActivity()
        {
            var curr = MELVABEXSessionManager.Identity();
            SysActionResult ret = Utils.Web.SaveOperator(invoker: () =>
            {
                // The raw request array is read, and the ids come from the "Entity" member of its
                // first element. An empty request array throws at ja[0], and an empty "Entity"
                // array yields an empty id list.
                JArray ja = Utils.Web.GetRequest();
                var args = ja[0];
                var ids = args["Entity"].Select(n => n.ConvertTo<long>()).ToList();
                // The list overloads check 2020301 and then 2020303 against the whole id list
                // before any deletion happens.
                curr.HasAuthorize(2020301, ids, AuthCheckBehavior.ThrowException);
                curr.HasAuthorize(2020303, ids, AuthCheckBehavior.ThrowException);
                return MarketManager.DeleteMarketActivity(ids);
            });
            ret.OnParseEntity += (sender, args) =>
            {
                MarketActivity u = args.Entity as MarketActivity;
                // The listed navigation properties are given Handled false. Any property not
                // listed leaves args.Handled as it was.
                switch (args.PropName)
                {
                    case nameof(MarketActivity.Master):
                        args.Handled = false;
                        break;
                    case nameof(MarketActivity.PerformTime):
                        args.Handled = false;
                        break;
                    case nameof(MarketActivity.Campaign):
                        args.Handled = false;
                        break;
                    case nameof(MarketActivity.Parent):
                        args.Handled = false;
                        break;
                    case nameof(MarketActivity.Children):
                        args.Handled = false;
                        break;
                    case nameof(MarketActivity.Users):
                        args.Handled = false;
                        break;
                    case nameof(MarketActivity.Departments):
                        args.Handled = false;
                        break;
                    case nameof(MarketActivity.ProbeFeedbacks):
                        args.Handled = false;
                        break;
                    default:
                        break;
                }
            };
            return ret;
        }
        /// <summary>
        /// 创建市场营销活动成员
        /// </summary>
        /// <returns></returns>
        public ActionResult CreateMarketActivityMembers()
        {
            var curr = MELVABEXSessionManager.Identity();
            SysActionResult ret = Utils.Web.SaveOperator(invoker: () =>
            {
                // The activity id comes from the form field "Id", and the user ids to add come
                // from "uIds".
                IList<long> ids = Utils.Web.GetFormObject<IList<long>>("Ids");
                IList<long> uIds = Utils.Web.GetFormObject<IList<long>>("uIds");
                long id = Utils.Web.GetFormObject<long>("Id");

                // 2020301 is checked through the list overload with a one-item list, and 2020304
                // through the single-id overload. Both must pass before members are created.
                curr.HasAuthorize(2020301, new List<long>() { id }, AuthCheckBehavior.ThrowException);
                curr.HasAuthorize(2020304, id, AuthCheckBehavior.ThrowException);

                return MarketManager.CreateMarketActivityMembers(id, uIds);
            });
            ret.OnParseEntity += (sender, args) =>
            {
                // Every property of the result is given Handled true, whatever its name.
                args.Handled = true;
            };
            return ret;
        }
        /// <summary>
        /// 删除市场营销活动成员
        /// </summary>
        /// <returns></returns>
        public ActionResult DeleteMarketActivityMembers(long id)
        {
            // The activity id arrives as an action parameter bound by MVC, while the member ids to
            // remove come from the form field "Ids".
            var curr = MELVABEXSessionManager.Identity();
            SysActionResult ret = Utils.Web.SaveOperator(invoker: () =>
            {
                IList<long> ids = Utils.Web.GetFormObject<IList<long>>("Ids");
                // The same two checks as member creation guard the removal: 2020301 through the
                // list overload and 2020304 through the single-id overload.
                curr.HasAuthorize(2020301, new List<long>() { id }, AuthCheckBehavior.ThrowException);
                curr.HasAuthorize(2020304, id, AuthCheckBehavior.ThrowException);

                return MarketManager.DeleteMarketActivityMembers(id, ids);
            });
            ret.OnParseEntity += (sender, args) =>
            {
                args.Handled = true;
            };
            return ret;
        }
        /// <summary>
        /// 转出市场营销活动到Excel
        /// </summary>
        /// <returns></returns>
        public ActionResult OutForExcel()
        {
            // Request["args"] is passed unchanged to OfficeApp.OutForExcel. The download name is
            // the 外部活动 prefix, a 14-digit yyyyMMddHHmmss timestamp and ".xlsx".
            return File(XHttpContext.OfficeApp.OutForExcel(Request["args"]), ExcelDefine.EXCEL_CONTENT_TYPE_APPLICATION_XLSX, "外部活动" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xlsx");
        }
        /// <summary>
        /// 转入市场营销活动
        /// </summary>
        /// <returns></returns>
        public ActionResult IntoFromExcel()
        {
            HttpRequestBase request = HttpContext.Request;
            // Only the first uploaded file is used; any further files are ignored.
            if (request.Files.Count > 0)
            {
                // The upload must pass OfficeApp.IsConvexact on its stream before an identity is
                // read or any check runs.
                if (XHttpContext.OfficeApp.IsConvexact(request.Files[0].InputStream))
                {
                    var curr = MELVABEXSessionManager.Identity();
                    // The "Id" request value names the import target and is used for both
                    // permission checks.
                    long importId = Utils.Web.GetRequest("Id").ConvertTo<long>();
                    SysActionResult ret = Utils.Web.SaveOperator(invoker: () =>
                    {
                        // Two checks run against importId before parsing: 2020301, then 2020306.
                        curr.HasAuthorize(2020301, importId, AuthCheckBehavior.ThrowException);
                        
                        curr.HasAuthorize(2020306, importId, AuthCheckBehavior.ThrowException);

                        // The same InputStream that was inspected by IsConvexact is handed to
                        // ParseFromExcel together with the caller's id.
                        return MarketManager.ParseFromExcel(request.Files[0].InputStream, importId, curr.Current.Id);
                    });
                    ret.OnParseEntity += (sender, args) =>
                    {
                        // Every property of the import result is given Handled true.
                        args.Handled = true;
                    };
                    return ret;
                }
            }
            // If there is no uploaded file, or the file fails the IsConvexact check, the action
            // returns this plain text message instead of a SysActionResult.
            return Content("请选择符合的Excel文件！");
        }
        /// <summary>
        /// 下载导入模板
        /// </summary>
        /// <returns></returns>
        public ActionResult DownTemplate()
        {
            // The template is kept on disk under XlePath and built only when the file is missing.
            // Header or validation changes below take effect only after the existing file is
            // removed.
            string path = OfficeApp.XlePath + "/外部活动导入模板.xlsx";
            if (!System.IO.File.Exists(path))
            {
                // CreateExportTemplate builds the workbook through the callback and returns the
                // path that is read below.
                path = XHttpContext.OfficeApp.CreateExportTemplate(OfficeApp.XlePath, "外部活动导入模板.xlsx", ex =>
                {
                    // Thirteen header cells, A1 through M1, are written, each with the third
                    // argument true.
                    ex.SetValue("A1", "活动名称", true);
                    ex.SetValue("B1", "活动主题", true);
                    ex.SetValue("C1", "活动类型", true);
                    ex.SetValue("D1", "活动宣传方式", true);
                    ex.SetValue("E1", "活动总预算费用", true);
                    ex.SetValue("F1", "活动开始日期", true);
                    ex.SetValue("G1", "活动结束日期", true);
                    ex.SetValue("H1", "活动频度", true);
                    ex.SetValue("I1", "活动地点", true);
                    ex.SetValue("J1", "活动描述", true);
                    ex.SetValue("K1", "备注", true);
                    ex.SetValue("L1", "活动成员", true);
                    ex.SetValue("M1", "参与部门", true);

                    // Row 1, from column A to XFD (the last column an xlsx sheet has), gets a
                    // text-length rule of 1 to 255. The second callback sets borders with 5 and
                    // true.
                    ex.SetDataValidation("$A$1:$XFD$1", e =>
                    {

                        e.TextLengthValidation(1, 255);
                    }, e => e.SetBorders(5, true));

                    // Header cells in row 1 get an Azure fore color. The callback returns the
                    // style it was given after changing it.
                    ex.GroupStyle("$A$1:$XFD$1", (dt, st) =>
                    {
                        st.SetForeColor(System.Drawing.Color.Azure);
                        return st;
                    });

                    // A second sheet lists the Data of each entry from
                    // DictionaryEntries.Enabled(1) under an A1 header. A2:A100 gets a list
                    // validation over those values, which covers 99 cells.
                    ex.NewSheet("活动类型", e =>
                    {
                        var list = new List<string>();
                        var d = DictionaryEntries.Enabled(1);
                        foreach (var item in d)
                        {
                            list.Add(item.Data);
                        }
                        e.SetValue("A1", "类型名称");
                        e.GroupStyle("$A$1:$XFD$1", (dt, st) =>
                        {
                            st.SetForeColor(System.Drawing.Color.Azure);
                            return st;
                        });
                        e.SetDataValidation("$A$1:$XFD$100", n => n.TextLengthValidation(1, 255));
                        e.SetListDataValidation("$A$2:$A$100", list);
                    }, true);

                    // A third sheet is built the same way, using the entries from
                    // DictionaryEntries.Enabled(2).
                    ex.NewSheet("宣传方式", e =>
                    {
                        var list = new List<string>();
                        var d = DictionaryEntries.Enabled(2);
                        foreach (var item in d)
                        {
                            list.Add(item.Data);
                        }
                        e.SetValue("A1", "方式名称");
                        e.GroupStyle("$A$1:$XFD$1", (dt, st) =>
                        {
                            st.SetForeColor(System.Drawing.Color.Azure);
                            return st;
                        });
                        e.SetDataValidation("$A$1:$XFD$100", n => n.TextLengthValidation(1, 255));
                        e.SetListDataValidation("$A$2:$A$100", list);
                    }, true);
                });
            }
            // Both paths, freshly built or already on disk, end by reading the file bytes through
            // OfficeApp.Read and returning them with the xlsx content type.
            return File(XHttpContext.OfficeApp.Read(path), ExcelDefine.EXCEL_CONTENT_TYPE_APPLICATION_XLSX, "外部活动导入模板.xlsx");
        }
        #endregion

        #region 市场营销计划
        /// <summary>
        /// 市场营销计划的首页
        /// </summary>
        /// <returns></returns>
        [ActionName("MarketingCampaign")]
        public ActionResult MarketingCampaignPage()
        {
            // The ActionName attribute routes the name "MarketingCampaign" to this method, and the
            // result is rendered by the "MarketCampaign" view.
            var curr = MELVABEXSessionManager.Identity();
            SysActionResult ret = MarketManager.GetMarketingCampaignInit(curr.Current.Id);
            ret.OnParseEntity += (sender, args) =>
            {
                // Only FullName is passed to CreateJsonText; this page adds no permission flags.
                args.Handled = Utils.Json.CreateJsonText(args, nameof(curr.Current.FullName), curr.Current.FullName);
            };
            return View("MarketCampaign", ret);
        }
        /// <summary>
        /// 获取市场营销计划List
        /// </summary>
        /// <returns></returns>
        public ActionResult ListMarketingCampaign()
        {
            // The campaign list is scoped to the caller's id alone, with no organization,
            // requested-user or onlyMa handling.
            var curr = MELVABEXSessionManager.Identity();
            QueryInfo query = Utils.Web.GetRequest("Query").ToObject<QueryInfo>();
            string name = query.QueryParam["Name"];
            int? stage = query.QueryParam["Stage"] == null ? (int?)null : query.QueryParam["Stage"].ConvertTo<int>();
            DateTime? beginDate = query.QueryParam["BeginDate"] == null ? (DateTime?)null : query.QueryParam["BeginDate"].ConvertTo<DateTime>();
            DateTime? endDate = query.QueryParam["EndDate"] == null ? (DateTime?)null : query.QueryParam["EndDate"].ConvertTo<DateTime>();
            var ret = MarketManager.ListMarketingCampaign(curr.Current.Id, name, stage, beginDate, endDate, query.PageParam);
            ret.OnParseEntity += (sender, args) =>
              {
                  switch (args.PropName)
                  {
                      case "Children":
                          // The cast happens inside the Children case, so other property names
                          // never touch the entity.
                          MarketingCampaign p = args.Entity as MarketingCampaign;
                          if (p.Children != null && p.Children.Count > 0)
                          {
                              args.Handled = true;
                          }
                          else
                          {
                              args.Handled = false;
                          }
                          break;
                      default:
                          break;
                  }
              };
            return ret;
        }
        /// <summary>
        /// 创建市场营销计划
        /// </summary>
        /// <returns></returns>
        public ActionResult CreateMarketingCampaign()
        {
            var curr = MELVABEXSessionManager.Identity();
            SysActionResult ret = Utils.Web.SaveOperator(invoker: () =>
            {
                // Master is always replaced by a new User that carries only the caller's id, so
                // any Master sent in the form is discarded.
                MarketingCampaign obj = Utils.Web.GetFormObject<MarketingCampaign>("Fields");
                obj.Master = new User();
                obj.Master.Id = curr.Current.Id;
                return MarketManager.CreateMarketingCampaign(obj);
            });
            ret.OnParseEntity += (sender, args) =>
            {
                args.Handled = Utils.Json.CreateJsonText(args, nameof(curr.Current.FullName), curr.Current.FullName);
            };
            return ret;
        }
        /// <summary>
        /// 编辑市场营销计划
        /// </summary>
        /// <returns></returns>
        public ActionResult UpdateMarketingCampaign()
        {
            var curr = MELVABEXSessionManager.Identity();
            SysActionResult ret = Utils.Web.SaveOperator(invoker: () =>
            {
                MarketingCampaign obj = Utils.Web.GetFormObject<MarketingCampaign>("Fields");
                
                // The update is guarded by one 2020403 check, made through the list overload with
                // a one-item list holding the form's id.
                curr.HasAuthorize(2020403, new List<long>() { obj.Id }, AuthCheckBehavior.ThrowException);
                
                return MarketManager.UpdateMarketingCampaign(obj);
            });
            ret.OnParseEntity += (sender, args) =>
            {
                args.Handled = true;
            };
            return ret;
        }
        /// <summary>
        /// 删除市场营销计划
        /// </summary>
        /// <returns></returns>
        public ActionResult DeleteMarketingCampaign()
        {
            var curr = MELVABEXSessionManager.Identity();
            SysActionResult ret = Utils.Web.SaveOperator(invoker: () =>
            {
                JArray ja = Utils.Web.GetRequest();
                var args = ja[0];
                // The ids are read from the first request element's "Entity" array, as in activity
                // deletion.
                var ids = args["Entity"].Select(n => n.ConvertTo<long>()).ToList();
                
                // Campaign deletion checks only 2020403 across the whole id list.
                curr.HasAuthorize(2020403, ids, AuthCheckBehavior.ThrowException);
                
                return MarketManager.DeleteMarketingCampaign(ids);
            });
            ret.OnParseEntity += (sender, args) =>
            {
                MarketingCampaign u = args.Entity as MarketingCampaign;
                switch (args.PropName)
                {
                    // The listed campaign navigation properties are given Handled false. Other
                    // properties are left unchanged.
                    case nameof(MELVABEX.Models.Entity.MarketingCampaign.Master):
                        args.Handled = false;
                        break;
                    case nameof(MELVABEX.Models.Entity.MarketingCampaign.PerformTime):
                        args.Handled = false;
                        break;
                    case nameof(MELVABEX.Models.Entity.MarketingCampaign.Parent):
                        args.Handled = false;
                        break;
                    case nameof(MELVABEX.Models.Entity.MarketingCampaign.Children):
                        args.Handled = false;
                        break;
                    case nameof(MELVABEX.Models.Entity.MarketingCampaign.Departments):
                        args.Handled = false;
                        break;
                    case nameof(MELVABEX.Models.Entity.MarketingCampaign.MarketActivities):
                        args.Handled = false;
                        break;
                    default:
                        break;
                }
            };
            return ret;
        }
        /// <summary>
        /// 删除市场营销计划成员
        /// </summary>
        /// <returns></returns>
        public ActionResult DeleteMarketingCampaignMembers(long id)
        {
            var curr = MELVABEXSessionManager.Identity();
            SysActionResult ret = Utils.Web.SaveOperator(invoker: () =>
            {
                // Removed member ids come from the form field "Ids"; the campaign id is the bound
                // action parameter.
                IList<long> ids = Utils.Web.GetFormObject<IList<long>>("Ids");
                
                // Two checks must pass: 2020401 through the list overload, then 2020404 against
                // the campaign id.
                curr.HasAuthorize(2020401, new List<long>() { id }, AuthCheckBehavior.ThrowException);
                curr.HasAuthorize(2020404, id, AuthCheckBehavior.ThrowException);
                
                return MarketManager.DeleteMarketingCampaignMembers(id, ids);
            });
            ret.OnParseEntity += (sender, args) =>
            {
                args.Handled = true;
            };
            return ret;
        }

        /// <summary>
        /// 创建市场营销计划成员
        /// </summary>
        /// <returns></returns>
        public ActionResult CreateMarketingCampaignMember()
        {
            var curr = MELVABEXSessionManager.Identity();
            SysActionResult ret = Utils.Web.SaveOperator(invoker: () =>
            {
                // The user ids to add come from "uIds" and the campaign id from "Id". The same
                // 2020401 and 2020404 checks as member removal follow.
                IList<long> uIds = Utils.Web.GetFormObject<IList<long>>("uIds");
                long id = Utils.Web.GetFormObject<long>("Id");
                curr.HasAuthorize(2020401, new List<long>() { id }, AuthCheckBehavior.ThrowException);
                curr.HasAuthorize(2020404, id, AuthCheckBehavior.ThrowException);
                return MarketManager.CreateMarketingCampaignMember(id, uIds);
            });
            ret.OnParseEntity += (sender, args) =>
            {
                args.Handled = true;
            };
            return ret;
        }
        #endregion

        #region 市场调研
        /// <summary>
        /// 市场调研的首页
        /// </summary>
        /// <returns></returns>
        public ActionResult MarketProbe()
        {
            var curr = MELVABEXSessionManager.Identity();
            // Unlike the activity page, the init data is fetched without the caller's id.
            SysActionResult ret = MarketManager.GetMarketProbeInit();
            ret.OnParseEntity += (sender, args) =>
            {
                args.Handled = Utils.Json.CreateJsonText(args, nameof(curr.Current.FullName), curr.Current.FullName);
                // Seven flags are set. HasAddAuth, HasEditAuth, HasOutIntoAuth and
                // HasReportOutIntoAuth come from codes 2020502 to 2020505, and the three reply
                // flags come from 2020511 to 2020513.
                args.Handled = curr.HasAuthorize(2020502) ? Utils.Json.CreateJsonText(args, nameof(UserAuthMap.HasAddAuth), "true") : Utils.Json.CreateJsonText(args, nameof(UserAuthMap.HasAddAuth), "false");
                args.Handled = curr.HasAuthorize(2020503) ? Utils.Json.CreateJsonText(args, nameof(UserAuthMap.HasEditAuth), "true") : Utils.Json.CreateJsonText(args, nameof(UserAuthMap.HasEditAuth), "false");
                args.Handled = curr.HasAuthorize(2020504) ? Utils.Json.CreateJsonText(args, nameof(UserAuthMap.HasOutIntoAuth), "true") : Utils.Json.CreateJsonText(args, nameof(UserAuthMap.HasOutIntoAuth), "false");
                args.Handled = curr.HasAuthorize(2020505) ? Utils.Json.CreateJsonText(args, nameof(UserAuthMap.HasReportOutIntoAuth), "true") : Utils.Json.CreateJsonText(args, nameof(UserAuthMap.HasReportOutIntoAuth), "false");
                args.Handled = curr.HasAuthorize(2020511) ? Utils.Json.CreateJsonText(args, nameof(UserAuthMap.HasReplyAddAuth), "true") : Utils.Json.CreateJsonText(args, nameof(UserAuthMap.HasReplyAddAuth), "false");
                args.Handled = curr.HasAuthorize(2020512) ? Utils.Json.CreateJsonText(args, nameof(UserAuthMap.HasReplyDelAuth), "true") : Utils.Json.CreateJsonText(args, nameof(UserAuthMap.HasReplyDelAuth), "false");
                args.Handled = curr.HasAuthorize(2020513) ? Utils.Json.CreateJsonText(args, nameof(UserAuthMap.HasReplyUpdateAuth), "true") : Utils.Json.CreateJsonText(args, nameof(UserAuthMap.HasReplyUpdateAuth), "false");
            };
            return View("MarketProbe", ret);
        }

        /// <summary>
        /// 获取市场调研的List
        /// </summary>
        /// <returns></returns>
        public ActionResult ListMarketProbe()
        {
            var curr = MELVABEXSessionManager.Identity();
            // authAll comes from 2020501 without a target id. It gates listing for another user
            // and short-circuits the HasAuth flag, as in the activity list.
            bool authAll = curr.HasAuthorize(2020501);
            long userId = Utils.Web.GetRequest("QueryParam[UserId]").ConvertTo<long>();
            bool onlyMa = false;
            if (userId > 0)
            {
                if (userId != curr.Current.Id)
                {
                    if (authAll)
                    {
                        onlyMa = true;
                    }
                    else
                    {
                        return new SysActionResult(null);
                    }
                }
                else
                {
                    userId = curr.Current.Id;
                    var sUserId = Utils.Web.GetRequest(HandlerJsonAttribute.REQUEST_KEY).FirstOrDefault(j => (string)j["key"] == "QueryParam[UserId]")["extCfg"]["userId"].ConvertTo<string>();
                    if (!string.IsNullOrWhiteSpace(sUserId))
                    {
                        var users = UserManager.FindUserSpread(curr.Current.OrganizationId, sUserId);
                        IList<long> userIds = users.AsEnumerable().Select(u => u.Id).ToList();
                        userIds.Add(curr.Current.Id);
                        if (userIds.Contains(userId))
                        {
                            onlyMa = true;
                        }
                    }

                }
            }
            else
            {
                userId = curr.Current.Id;
                var sUserId = Utils.Web.GetRequest(HandlerJsonAttribute.REQUEST_KEY).FirstOrDefault(j => (string)j["key"] == "QueryParam[UserId]")["extCfg"]["userId"].ConvertTo<string>();
                if (!string.IsNullOrWhiteSpace(sUserId))
                {
                    var users = UserManager.FindUserSpread(curr.Current.OrganizationId, sUserId);
                    IList<long> userIds = users.AsEnumerable().Select(u => u.Id).ToList();
                    userIds.Add(curr.Current.Id);
                    if (!userIds.Contains(userId))
                    {
                        onlyMa = true;
                    }
                }
                else
                {
                    onlyMa = false;
                }
            }
            QueryInfo query = Utils.Web.GetRequest("Query").ToObject<QueryInfo>();
            // CampaignId, CampaignTheme and Status are optional filters. A null QueryParam entry
            // is passed on as null.
            int? campaignid = query.QueryParam["CampaignId"] == null ? (int?)null : query.QueryParam["CampaignId"].ConvertTo<int>();
            int? campaigntheme = query.QueryParam["CampaignTheme"] == null ? (int?)null : query.QueryParam["CampaignTheme"].ConvertTo<int>();
            int? stage = query.QueryParam["Stage"] == null ? (int?)null : query.QueryParam["Stage"].ConvertTo<int>();
            int? status = query.QueryParam["Status"] == null ? (int?)null : query.QueryParam["Status"].ConvertTo<int>();
            DateTime? beginDate = query.QueryParam["BeginDate"] == null ? (DateTime?)null : query.QueryParam["BeginDate"].ConvertTo<DateTime>();
            DateTime? endDate = query.QueryParam["EndDate"] == null ? (DateTime?)null : query.QueryParam["EndDate"].ConvertTo<DateTime>();
            // The manager receives the user scope, organization, campaign, theme and status
            // filters, the dates, paging and onlyMa.
            var ret = MarketManager.ListMarketProbe(userId, curr.Current.OrganizationId, campaignid,campaigntheme,status, beginDate, endDate, query.PageParam, onlyMa);
            ret.OnParseEntity += (sender, args) =>
            {
                MarketProbe p = args.Entity as MarketProbe;
                switch (args.PropName)
                {
                    case "Children":
                        if (p.Children != null && p.Children.Count > 0)
                        {
                            args.Handled = true;
                        }
                        else
                        {
                            args.Handled = false;
                        }
                        break;
                    case "HasAuth":
                        if (authAll)
                        {
                            args.Handled = Utils.Json.CreateJsonText(args, "HasAuth", "true");
                        }
                        else
                        {
                            // Without authAll, a row is "true" only when 2020501 passes against
                            // the probe's Campaign id and 2020503 passes against its Master id.
                            if (!curr.HasAuthorize(2020501, p.Campaign.Id, AuthCheckBehavior.Return) || !curr.HasAuthorize(2020503, p.Master.Id, AuthCheckBehavior.Return))
                            {
                                args.Handled = Utils.Json.CreateJsonText(args, "HasAuth", "false");
                            }
                            else
                            {
                                args.Handled = Utils.Json.CreateJsonText(args, "HasAuth", "true");
                            }
                        }
                        break;
                    default:
                        break;
                }
            };
            return ret;
        }
        /// <summary>
        /// 创建市场调研行为
        /// </summary>
        /// <returns></returns>
        public ActionResult CreateMarketProbe()
        {
            var curr = MELVABEXSessionManager.Identity();
            SysActionResult ret = Utils.Web.SaveOperator(invoker: () =>
            {
                MarketProbe obj = Utils.Web.GetFormObject<MarketProbe>("Fields");

                // Creation is checked against the id of the campaign the probe belongs to, so
                // obj.Campaign must be present in the form.
                curr.HasAuthorize(2020501, obj.Campaign.Id, AuthCheckBehavior.ThrowException);

                return MarketManager.CreateMarketProbe(obj, curr.Current);
            });
            ret.OnParseEntity += (sender, args) =>
            {
                args.Handled = Utils.Json.CreateJsonText(args, nameof(curr.Current.FullName), curr.Current.FullName);
                switch (args.PropName)
                {
                    // FullName is passed to CreateJsonText, and Users then has Handled overwritten
                    // with true.
                    case nameof(MELVABEX.Models.Entity.MarketProbe.Users):
                        args.Handled = true;
                        break;
                    default:
                        break;
                }
            };
            return ret;
        }

        /// <summary>
        /// 编辑市场调研
        /// </summary>
        /// <returns></returns>
        public ActionResult UpdateMarketProbe()
        {
            var curr = MELVABEXSessionManager.Identity();
            SysActionResult ret = Utils.Web.SaveOperator(invoker: () =>
            {
                MarketProbe obj = Utils.Web.GetFormObject<MarketProbe>("Fields");
                long id = obj.Id;
                // The update requires 2020501 against the probe id and 2020503 against the Master
                // id taken from the form.
                curr.HasAuthorize(2020501, id, AuthCheckBehavior.ThrowException);
                curr.HasAuthorize(2020503, obj.Master.Id, AuthCheckBehavior.ThrowException);

                return MarketManager.UpdateMarketProbe(obj);
            });
            ret.OnParseEntity += (sender, args) =>
            {
                args.Handled = Utils.Json.CreateJsonText(args, nameof(curr.Current.FullName), curr.Current.FullName);
                switch (args.PropName)
                {
                    case nameof(MELVABEX.Models.Entity.MarketProbe.Users):
                        args.Handled = true;
                        break;
                    default:
                        break;
                }
            };
            return ret;
        }
        /// <summary>
        /// 创建市场调研成员
        /// </summary>
        /// <returns></returns>
        public ActionResult CreateMarketProbeMembers()
        {
            var curr = MELVABEXSessionManager.Identity();
            SysActionResult ret = Utils.Web.SaveOperator(invoker: () =>
            {
                IList<long> ids = Utils.Web.GetFormObject<IList<long>>("Ids");
                IList<long> uIds = Utils.Web.GetFormObject<IList<long>>("uIds");
                long id = Utils.Web.GetFormObject<long>("Id");

                // Two checks guard member creation: 2020501 through the list overload and 2020504
                // against the single probe id. Only uIds and the probe id reach the manager.
                curr.HasAuthorize(2020501, new List<long>() { id }, AuthCheckBehavior.ThrowException);
                curr.HasAuthorize(2020504, id, AuthCheckBehavior.ThrowException);

                return MarketManager.CreateMarketProbeMembers(id, uIds);
            });
            ret.OnParseEntity += (sender, args) =>
            {
                args.Handled = true;
            };
            return ret;
        }
        /// <summary>
        /// 删除市场调研成员
        /// </summary>
        /// <returns></returns>
        public ActionResult DeleteMarketProbeMembers(long id)
        {
            var curr = MELVABEXSessionManager.Identity();
            SysActionResult ret = Utils.Web.SaveOperator(invoker: () =>
            {
                IList<long> ids = Utils.Web.GetFormObject<IList<long>>("Ids");
                // Member removal uses the same checks, with the probe id bound from the action
                // parameter and the member ids read from "Ids".
                curr.HasAuthorize(2020501, new List<long>() { id }, AuthCheckBehavior.ThrowException);
                curr.HasAuthorize(2020504, id, AuthCheckBehavior.ThrowException);

                return MarketManager.DeleteMarketProbeMembers(id, ids);
            });
            ret.OnParseEntity += (sender, args) =>
            {
                args.Handled = true;
            };
            return ret;
        }
        /// <summary>
        /// 删除市场调研行为
        /// </summary>
        /// <returns></returns>
        public ActionResult DeleteMarketProbe()
        {
            var curr = MELVABEXSessionManager.Identity();
            SysActionResult ret = Utils.Web.SaveOperator(invoker: () =>
            {
                JArray ja = Utils.Web.GetRequest();
                var args = ja[0];
                var ids = args["Entity"].Select(n => n.ConvertTo<long>()).ToList();
                // Both 2020501 and 2020503 are checked across the full id list before any probe is
                // deleted.
                curr.HasAuthorize(2020501, ids, AuthCheckBehavior.ThrowException);
                curr.HasAuthorize(2020503, ids, AuthCheckBehavior.ThrowException);
                return MarketManager.DeleteMarketProbe(ids);
            });
            ret.OnParseEntity += (sender, args) =>
            {
                MarketProbe u = args.Entity as MarketProbe;
                switch (args.PropName)
                {
                    // Probe navigation properties, including Feedback, are given Handled false.
                    // Other properties keep their existing value.
                    case nameof(MELVABEX.Models.Entity.MarketProbe.Master):
                        args.Handled = false;
                        break;
                    case nameof(MELVABEX.Models.Entity.MarketProbe.Feedback):
                        args.Handled = false;
                        break;
                    case nameof(MELVABEX.Models.Entity.MarketProbe.PerformTime):
                        args.Handled = false;
                        break;
                    case nameof(MELVABEX.Models.Entity.MarketProbe.Campaign):
                        args.Handled = false;
                        break;
                    case nameof(MELVABEX.Models.Entity.MarketProbe.Parent):
                        args.Handled = false;
                        break;
                    case nameof(MELVABEX.Models.Entity.MarketProbe.Children):
                        args.Handled = false;
                        break;
                    case nameof(MELVABEX.Models.Entity.MarketProbe.Users):
                        args.Handled = false;
                        break;
                    case nameof(MELVABEX.Models.Entity.MarketProbe.Departments):
                        args.Handled = false;
                        break;
                    default:
                        break;
                }
            };
            return ret;
        }
        /// <summary>
        /// 转出市场调研到Excel
        /// </summary>
        /// <returns></returns>
        public ActionResult MarketProbeOutForExcel()
        {
            // Request["args"] goes to MarketProbeOutForExcel. The download name is the 市场调研 prefix
            // plus a 14-digit timestamp.
            return File(XHttpContext.OfficeApp.MarketProbeOutForExcel(Request["args"]), ExcelDefine.EXCEL_CONTENT_TYPE_APPLICATION_XLSX, "市场调研" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xlsx");
        }
        /// <summary>
        /// 转入市场调研
        /// </summary>
        /// <returns></returns>
        public JsonResult IntoMarketProbeFromExcel()
        {
            // This import returns a JsonResult. A successful run wraps the SysActionResult in
            // SysJsonResult.Inner rather than returning it directly.
            HttpRequestBase request = HttpContext.Request;
            if (request.Files.Count > 0)
            {
                if (XHttpContext.OfficeApp.IsConvexact(request.Files[0].InputStream))
                {
                    var curr = MELVABEXSessionManager.Identity();
                    long importId = Utils.Web.GetRequest("Id").ConvertTo<long>();
                    SysActionResult ret;
                    ret = Utils.Web.SaveOperator(invoker: () =>
                    {
                        // The import target must pass 2020501 and 2020507 before the stream is
                        // parsed.
                        curr.HasAuthorize(2020501, importId, AuthCheckBehavior.ThrowException);

                        curr.HasAuthorize(2020507, importId, AuthCheckBehavior.ThrowException);

                        return MarketManager.ParseMarketProbeFromExcel(request.Files[0].InputStream, importId, curr.Current.Id);
                    });
                    ret.OnParseEntity += (sender, args) =>
                    {
                        args.Handled = true;
                    };
                    return new SysJsonResult { Inner = ret };
                }
            }
            // A missing or rejected file gives the message as a JSON string instead of a wrapped
            // result.
            var set = "请选择符合的Excel文件！";
            return Json(set);
        }


        /// <summary>
        /// 下载市场调研导入模板
        /// </summary>
        /// <returns></returns>
        public ActionResult MarketProbeDownTemplate()
        {
            // As with the activity template, the file is cached under XlePath and built only when
            // missing. It has 28 headers, from A1 to AB1.
            string path = OfficeApp.XlePath + "/市场调研导入模板.xlsx";
            if (!System.IO.File.Exists(path))
            {
                path = XHttpContext.OfficeApp.CreateExportTemplate(OfficeApp.XlePath, "市场调研导入模板.xlsx", ex =>
                {
                    ex.SetValue("A1", "序号", true);
                    ex.SetValue("B1", "姓名", true);
                    ex.SetValue("C1", "公司/家庭", true);
                    ex.SetValue("D1", "客户ID", true);
                    ex.SetValue("E1", "电话", true);
                    ex.SetValue("F1", "年龄", true);
                    ex.SetValue("G1", "性别", true);
                    ex.SetValue("H1", "手机", true);
                    ex.SetValue("I1", "详细地址", true);
                    ex.SetValue("J1", "客户来源", true);
                    ex.SetValue("K1", "客户类别", true);
                    ex.SetValue("L1", "职位", true);
                    ex.SetValue("M1", "login账号", true);
                    ex.SetValue("N1", "密码", true);
                    ex.SetValue("O1", "应答问题", true);
                    ex.SetValue("P1", "应答时间", true);
                    ex.SetValue("Q1", "是否完成", true);
                    ex.SetValue("R1", "联系次数", true);
                    ex.SetValue("S1", "是否投诉过", true);
                    ex.SetValue("T1", "完成时间", true);
                    ex.SetValue("U1", "问卷打印日期", true);
                    ex.SetValue("V1", "上次联系日期", true);
                    ex.SetValue("W1", "负责人", true);
                    ex.SetValue("X1", "营销代表", true);
                    ex.SetValue("Y1", "录入人", true);
                    ex.SetValue("Z1", "抽样方案", true);
                    ex.SetValue("AA1", "抽样否", true);
                    ex.SetValue("AB1","备注",true);

                    // The header row gets the same 1 to 255 text-length rule, borders and Azure
                    // styling as the activity template, but no lookup sheets are added.
                    ex.SetDataValidation("$A$1:$XFD$1", e =>
                    {

                        e.TextLengthValidation(1, 255);
                    }, e => e.SetBorders(5, true));

                    ex.GroupStyle("$A$1:$XFD$1", (dt, st) =>
                    {
                        st.SetForeColor(System.Drawing.Color.Azure);
                        return st;
                    });
                });
            }
            return File(XHttpContext.OfficeApp.Read(path), ExcelDefine.EXCEL_CONTENT_TYPE_APPLICATION_XLSX, "市场调研导入模板.xlsx");
        }
        /// <summary>
        /// 获取市场调研反馈的List
        /// </summary>
        /// <returns></returns>
        public ActionResult ListProbeReply()
        {
            var curr = MELVABEXSessionManager.Identity();
            // authAll for replies comes from 2020508. The user-scope block that follows repeats
            // the one in the other list actions.
            bool authAll = curr.HasAuthorize(2020508);
            long userId = Utils.Web.GetRequest("QueryParam[UserId]").ConvertTo<long>();
            bool onlyMa = false;
            if (userId > 0)
            {
                if (userId != curr.Current.Id)
                {
                    if (authAll)
                    {
                        onlyMa = true;
                    }
                    else
                    {
                        return new SysActionResult(null);
                    }
                }
                else
                {
                    userId = curr.Current.Id;
                    var sUserId = Utils.Web.GetRequest(HandlerJsonAttribute.REQUEST_KEY).FirstOrDefault(j => (string)j["key"] == "QueryParam[UserId]")["extCfg"]["userId"].ConvertTo<string>();
                    if (!string.IsNullOrWhiteSpace(sUserId))
                    {
                        var users = UserManager.FindUserSpread(curr.Current.OrganizationId, sUserId);
                        IList<long> userIds = users.AsEnumerable().Select(u => u.Id).ToList();
                        userIds.Add(curr.Current.Id);
                        if (userIds.Contains(userId))
                        {
                            onlyMa = true;
                        }
                    }

                }
            }
            else
            {
                userId = curr.Current.Id;
                var sUserId = Utils.Web.GetRequest(HandlerJsonAttribute.REQUEST_KEY).FirstOrDefault(j => (string)j["key"] == "QueryParam[UserId]")["extCfg"]["userId"].ConvertTo<string>();
                if (!string.IsNullOrWhiteSpace(sUserId))
                {
                    var users = UserManager.FindUserSpread(curr.Current.OrganizationId, sUserId);
                    IList<long> userIds = users.AsEnumerable().Select(u => u.Id).ToList();
                    userIds.Add(curr.Current.Id);
                    if (!userIds.Contains(userId))
                    {
                        onlyMa = true;
                    }
                }
                else
                {
                    onlyMa = false;
                }
            }
            QueryInfo query = Utils.Web.GetRequest("Query").ToObject<QueryInfo>();
            // Campaign and probe ids are converted as int and widened to long?. For example, "15"
            // becomes 15 and a missing entry becomes null.
            long? campaignid = query.QueryParam["CampaignId"] == null ? (int?)null : query.QueryParam["CampaignId"].ConvertTo<int>();
            int? campaigntheme = query.QueryParam["CampaignTheme"] == null ? (int?)null : query.QueryParam["CampaignTheme"].ConvertTo<int>();
            int? stage = query.QueryParam["Stage"] == null ? (int?)null : query.QueryParam["Stage"].ConvertTo<int>();
            int? status = query.QueryParam["Status"] == null ? (int?)null : query.QueryParam["Status"].ConvertTo<int>();
            DateTime? beginDate = query.QueryParam["BeginDate"] == null ? (DateTime?)null : query.QueryParam["BeginDate"].ConvertTo<DateTime>();
            DateTime? endDate = query.QueryParam["EndDate"] == null ? (DateTime?)null : query.QueryParam["EndDate"].ConvertTo<DateTime>();
            // ProbeId narrows the replies to a single probe when it is present.
            long? probeId = query.QueryParam["ProbeId"] == null ? (int?)null : query.QueryParam["ProbeId"].ConvertTo<int>();
            // The reply query takes the campaign, theme, status, date and probe filters with
            // paging, and no user or organization argument.
            var ret = MarketManager.ListProbeReply(campaignid, campaigntheme, status, beginDate, endDate, probeId, query.PageParam);
            ret.OnParseEntity += (sender, args) =>
            {
                MarketProbeFeedback p = args.Entity as MarketProbeFeedback;
                switch (args.PropName)
                {
                    case "Children":
                        if (p.Children != null && p.Children.Count > 0)
                        {
                            args.Handled = true;
                        }
                        else
                        {
                            args.Handled = false;
                        }
                        break;
                    case "HasAuth":
                        if (authAll)
                        {
                            args.Handled = Utils.Json.CreateJsonText(args, "HasAuth", "true");
                        }
                        else
                        {
                            // Without authAll, HasAuth is "true" only when both 2020508 and
                            // 2020503 pass against the reply's Probe id. The reply entity must
                            // therefore carry a Probe.
                            if (!curr.HasAuthorize(2020508, p.Probe.Id, AuthCheckBehavior.Return) || !curr.HasAuthorize(2020503, p.Probe.Id, AuthCheckBehavior.Return))
                            {
                                args.Handled = Utils.Json.CreateJsonText(args, "HasAuth", "false");
                            }
                            else
                            {
                                args.Handled = Utils.Json.CreateJsonText(args, "HasAuth", "true");
                            }
                        }
                        break;
                    default:
                        break;
                }
            };
            return ret;
        }

        /// <summary>
        /// 创建市场调研手动反馈行为
        /// </summary>
        /// <returns></returns>
        public ActionResult CreateProbeReply()
        {
            var curr = MELVABEXSessionManager.Identity();
            SysActionResult ret = Utils.Web.SaveOperator(invoker: () =>
            {
                MarketProbeFeedback obj = Utils.Web.GetFormObject<MarketProbeFeedback>("Fields");

                // Creating a reply checks 2020501 against the parent probe's id, so obj.Probe must
                // be filled in the form.
                curr.HasAuthorize(2020501, obj.Probe.Id, AuthCheckBehavior.ThrowException);

                return MarketManager.CreateProbeReply(obj);
            });
            ret.OnParseEntity += (sender, args) =>
            {
                args.Handled = true;
            };
            return ret;
        }


        /// <summary>
        /// 编辑市场调研手动反馈行为
        /// </summary>
        /// <returns></returns>
        public ActionResult UpdateProbeReply()
        {
            var curr = MELVABEXSessionManager.Identity();
            SysActionResult ret = Utils.Web.SaveOperator(invoker: () =>
            {
                MarketProbeFeedback obj = Utils.Web.GetFormObject<MarketProbeFeedback>("Fields");
                // Editing a reply requires both 2020501 and 2020503 against the parent probe's id.
                curr.HasAuthorize(2020501, obj.Probe.Id, AuthCheckBehavior.ThrowException);
                curr.HasAuthorize(2020503, obj.Probe.Id, AuthCheckBehavior.ThrowException);

                return MarketManager.UpdateProbeReply(obj);
            });
            ret.OnParseEntity += (sender, args) =>
            {
                args.Handled = true;
            };
            return ret;
        }


        /// <summary>
        /// 转出市场调研手动反馈到Excel
        /// </summary>
        /// <returns></returns>
        public ActionResult ProbeReplyOutForExcel()
        {
            // Request["args"] goes to ProbeReplyOutForExcel. The download name is the 市场调研反馈
            // prefix plus a 14-digit timestamp and ".xlsx".
            return File(XHttpContext.OfficeApp.ProbeReplyOutForExcel(Request["args"]), ExcelDefine.EXCEL_CONTENT_TYPE_APPLICATION_XLSX, "市场调研反馈" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xlsx");
        }

        #endregion
        #endregion
    }
}
