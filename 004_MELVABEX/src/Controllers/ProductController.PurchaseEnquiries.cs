/*
 * Exposes purchase enquiry, price statistics, product list and purchase order actions as JSON
 * endpoints. Most actions pass their arguments and the current memberShip to bllproduct or bll and
 * return the SysActionResult they get back. Several actions attach OnParseEntity or OnParseProp
 * handlers to that result before handing it to Json; the handlers add or replace fields on the
 * JObject built for each entity. DeletePurchaseEnquirys and CalPriceAndOtherAccount work through
 * factory directly instead of a business object. Permission checks go through
 * memberShip.HasAuthorize, with ThrowException in the enquiry list and Return where the outcome is
 * written into the output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utils;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using System.Net.Http;
using System.Runtime.Serialization.Formatters.Binary;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System.Data;
using MELVABEX.Utility;
using Brivenex.QDF.Core;
using Brivenex.QDF.IDAL;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using Brivenex.QDF.LinqToHqlProvider;
using System.Linq.Expressions;
using Ionic.Zip;


namespace MELVABEX.Controllers
{
    /// <summary>
    /// 产品
    /// </summary>
    public partial class ProductController : BaseController
    {

        /// <summary>
        /// 查询采购询价
        /// </summary>
        /// <param name="keyword"></param>
        /// <param name="state"></param>
        /// <param name="auto_page"></param>
        /// <returns></returns>
        public JsonResult ListPurchaseEnquirys(string keyword, int? state, SearchFilterFormMetas search_meta, int auto_page = 0)
        {
            var ret = new SysActionResult();
            // One check runs per key in AssociatedMenuKeys, all before the query, with
            // AuthCheckBehavior.ThrowException, so the value HasAuthorize returns is not read
            // here.
            foreach (var key in AssociatedMenuKeys)
            {
                memberShip.HasAuthorize(key, 0L, AuthCheckBehavior.ThrowException);
            }
            // regMe.GetKeys classifies the keyword. Member and Job keywords go to their own list
            // methods and anything else goes to the general list. auto_page becomes a bool, so any
            // non-zero value means true.
            switch (regMe.GetKeys(keyword))
            {
                case EN_CombSearchKeys.Member:
                    ret = bllproduct.ListByMemberPurchaseEnquirys(keyword, state, memberShip, search_meta, auto_page != 0);
                    break;
                case EN_CombSearchKeys.Job:
                    ret = bllproduct.ListByJobPurchaseEnquirys(keyword, state, memberShip, search_meta, auto_page != 0);
                    break;
                default:
                    ret = bllproduct.ListPurchaseEnquirys(keyword, state, memberShip, search_meta, auto_page != 0);
                    break;
            }
            // When the property named "id" is parsed, adds the project name and the member's full
            // name, or null when the reference is null, and sets Handled for that property.
            ret.OnParseEntity += (sender, args) =>
            {

                if (args.PropName == "id")
                {
                    PurchaseEnquirys model = args.Entity as PurchaseEnquirys;
                    args.JObject.Add("Projects", model.Project == null ? null : model.Project.Name);
                    args.JObject.Add("Member", model.Member == null ? null : model.Member.FullName);
                    args.Handled = true;
                }
            };
            return Json(ret);
        }
        /// <summary>
        /// 新建采购询价
        /// </summary>
        /// <param name="askPrice"></param>
        /// <returns></returns>
        public JsonResult CreatePurchaseEnquirys(string askPrice)
        {
            var ret = new SysActionResult();
            // askPrice is a JSON text of one PurchaseEnquirys. The deserialized object and the
            // current memberShip go to the business layer, whose result is returned unchanged.
            var model = Newtonsoft.Json.JsonConvert.DeserializeObject<PurchaseEnquirys>(askPrice);
            ret = bllproduct.CreatePurchaseEnquirys(model, memberShip);
            return Json(ret);
        }
        /// <summary>
        /// 判断用户是否有相关权限进行新增或删除修改操作
        /// </summary>
        /// <param name="m"></param>
        /// <param name="Oper"></param>
        /// <returns></returns>
        public JsonResult AuthorityUserOper(PurchaseEnquirys m, int Oper)
        {
            // Oper is already an int, so the cast changes nothing. The value is passed as the
            // operation type to bllproduct.AuthorityUserOper.
            int type = (int)Oper;
            SysActionResult ret = bllproduct.AuthorityUserOper(m, memberShip, type);
            return Json(ret);
        }
        /// <summary>
        /// 删除采购询价
        /// </summary>
        /// <param name="deleteIds"></param>
        /// <returns></returns>
        public JsonResult DeletePurchaseEnquirys(List<long> deleteIds)
        {
            // Result starts true. Only the catch block changes the outcome, setting Success to
            // false and copying the exception message.
            SysActionResult ret = new SysActionResult { Result = true };
            try
            {
                // A soft delete: each enquiry whose Id is in deleteIds gets InRecycleBin set and
                // an update queued. SubmitChange runs once after the loop, so an exception from
                // the query or from any update skips the submit.
                factory.Create<PurchaseEnquirys>().Where(m => m.Id.In(deleteIds)).ToList().ForEach(m =>
                {
                    m.InRecycleBin = true;
                    factory.Repository.Update(m, "", null);
                });
                factory.Repository.SubmitChange();
            }
            catch (Exception ex)
            {
                ret.Message = ex.Message;
                ret.Success = false;
            }
            return Json(ret);
        }
        public JsonResult UpdatePurchaseEnquirys(PurchaseEnquirys m, int state)
        {
            var ret = new SysActionResult();
            // State 0 means a project change and goes to UpdateByChangeProject. Any other value is
            // a state change routed by EntireOrder: true updates the whole enquiry, false updates
            // part of it. Both bool cases are covered, so ret is always replaced.
            switch (state)
            {
                case 0:
                    ret = bllproduct.UpdateByChangeProject(m, memberShip);
                    break;
                default://状态改变即调用
                    switch (m.EntireOrder)
                    {
                        case true://整单
                            ret = bllproduct.UpdateByAllPuchaseEnquirys(m, state, memberShip);
                            break;
                        case false://部分
                            ret = bllproduct.UpdateByStatePuchaseEnquirys(m, state, memberShip);
                            break;
                    }
                    break;
            }
            return Json(ret);
        }
        /// <summary>
        /// 计算供应商历史价格和相关
        /// </summary>
        /// <param name="bizId"></param>
        /// <returns></returns>
        public JsonResult CalPriceAndOtherAccount(long bizId)
        {
            var ret = new SysActionResult();
            // All ranges are built from day 1 of the current month, and each end value is midnight
            // of its last day. In April, theMonth runs from April 1 to April 30, and lastMonth
            // from March 1 to March 31. threeMonth runs from January 1 to March 31 and sixMonth
            // from October 1 of the previous year to March 31. AddMonths handles the year change.
            DateTime now = DateTime.Now;//本月起始到结束；
            DateTime begin_theMonth = new DateTime(now.Year, now.Month, 1);
            DateTime end_theMonth = begin_theMonth.AddMonths(1).AddDays(-1);

            DateTime firstOfLastMonth = new DateTime(now.Year, now.Month, 1).AddMonths(-1);
            DateTime begin_lastMonth = firstOfLastMonth;
            DateTime end_lastMonth = new DateTime(now.Year, now.Month, 1).AddDays(-1);

            DateTime begin_threeMonth = new DateTime(now.Year, now.Month, 1).AddMonths(-3);
            DateTime end_threeMonth = new DateTime(now.Year, now.Month, 1).AddDays(-1);

            DateTime begin_sixMonth = new DateTime(now.Year, now.Month, 1).AddMonths(-6);
            DateTime end_sixMonth = new DateTime(now.Year, now.Month, 1).AddDays(-1);

            // perYear covers the whole previous calendar year, and theYear the whole current year,
            // including months after now.
            DateTime begin_perYear = new DateTime(now.Year - 1, 1, 1);
            DateTime end_perYear = new DateTime(now.Year - 1, 12, 31);

            DateTime begin_theYear = new DateTime(now.Year, 1, 1);
            DateTime end_theYear = new DateTime(now.Year, 12, 31);

            // The stored statement is filled by string.Format: {0} is the current user's Id (held
            // in dt, cast through Basic<long>), and {1} and {2} are the range bounds. The bounds
            // are formatted with the current culture's default DateTime text.
            String Template = reg.GetStatement((int)EN_Statement.StatProduct);
            var dt = ((Basic<long>)memberShip.Current).Id;
            var fomart_Template_theMonth = string.Format(Template, dt, begin_theMonth, end_theMonth);
            var fomart_Template_lastMonth = string.Format(Template, dt, begin_lastMonth, end_lastMonth);
            var fomart_Template_threeMonth = string.Format(Template, dt, begin_threeMonth, end_threeMonth);
            var fomart_Template_sixMonth = string.Format(Template, dt, begin_sixMonth, end_sixMonth);
            var fomart_Template_perYear = string.Format(Template, dt, begin_perYear, end_perYear);
            var fomart_Template_theYear = string.Format(Template, dt, begin_theYear, end_theYear);

            // Six separate Find calls, one per range, each running its own formatted statement
            // text. The results are returned side by side in ret.Data.
            var resultQuery_theMonth = factory.NRepository.Find(fomart_Template_theMonth);
            var resultQuery_lastMonth = factory.NRepository.Find(fomart_Template_lastMonth);
            var resultQuery_threeMonth = factory.NRepository.Find(fomart_Template_threeMonth);
            var resultQuery_sixMonth = factory.NRepository.Find(fomart_Template_sixMonth);

            var resultQuery_perYear = factory.NRepository.Find(fomart_Template_perYear);
            var resultQuery_theYear = factory.NRepository.Find(fomart_Template_theYear);

            ret.Data = new
            {
                //所有产品信息（价格范围）
                theMonth = resultQuery_theMonth,
                lastMonth = resultQuery_lastMonth,
                threeMonth = resultQuery_threeMonth,
                sixMonth = resultQuery_sixMonth,
                perYear = resultQuery_perYear,
                theYear = resultQuery_theYear

            };
            return Json(ret);
        }
        /// <summary>
        /// 获得比价
        /// </summary>
        /// <param name="oids"></param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult GetPurchaseOrderProducts(List<long> oids)
        {
            var ret = new SysActionResult();
            // debugTimer.Begin and Mark surround the business call and the handler wiring.
            debugTimer.Begin();
            ret = bllproduct.GetPurchaseOrderProducts(oids);
            // When State is parsed, CanCreateOrder is added from permission key 5052002 with
            // object id 0. When Id is parsed on a PurchaseOrder, CanAuditOrder and CanModifyOrder
            // are checked against that order's Id with keys 5052003 and 5052004. All three use
            // AuthCheckBehavior.Return, so the outcome is written as a value.
            ret.OnParseEntity += (sender, args) =>
            {
                if (args.PropName == "State")
                    args.JObject.Add("CanCreateOrder", memberShip.HasAuthorize(5052002, 0L, AuthCheckBehavior.Return));
                if (args.PropName == "Id")
                {
                    PurchaseOrder order = args.Entity as PurchaseOrder;
                    if (order != null)
                    {
                        args.JObject.Add("CanAuditOrder", memberShip.HasAuthorize(5052003, order.Id, AuthCheckBehavior.Return));
                        args.JObject.Add("CanModifyOrder", memberShip.HasAuthorize(5052004, order.Id, AuthCheckBehavior.Return));
                    }
                }
            };
            // Creator is always written as an object with Id and FullName; a null creator is
            // replaced by a new User so the object is still emitted. For bizUserId, an object with
            // UserName, FullName and Id is added only when the value is a User. Handled is set in
            // both cases.
            ret.OnParseProp += (sender, args) =>
            {
                if (args.PropName == "Creator")
                {
                    User creator = args.Val as User;
                    if (creator == null)
                        creator = new User();
                    JObject obj = new JObject();
                    obj.Add("Id", creator.Id);
                    obj.Add("FullName", creator.FullName);
                    args.JObject.Add(args.PropName, obj);
                    args.Handled = true;
                }
                else if (args.PropName == "bizUserId")
                {
                    User user = args.Val as User;
                    if (user != null)
                    {
                        JObject obj = new JObject();
                        obj.Add("UserName", user.UserName);
                        obj.Add("FullName", user.FullName);
                        obj.Add("Id", user.Id);
                        args.JObject.Add(args.PropName, obj);
                    }
                    args.Handled = true;
                }
            };
            debugTimer.Mark();
            return Json(ret);
        }
        /// <summary>
        /// 查询产品信息（一次性全部查询）
        /// </summary>
        /// <param name="keyword"></param>
        /// <param name="search_meta"></param>
        /// <returns></returns>
        public JsonResult ListProduct(string keyword, string type, SearchFilterFormMetas search_meta, int auto_page = 0)
        {
            SysActionResult ret = new SysActionResult();
            // "Yes" passes 1 and "No" passes 0 to ListProductOfEvery. Any other type leaves ret as
            // the new empty SysActionResult and runs no query.
            switch (type)
            {
                case "Yes":
                    ret = bll.ListProductOfEvery(search_meta, keyword, 1, auto_page != 0);
                    break;
                case "No":
                    ret = bll.ListProductOfEvery(search_meta, keyword, 0, auto_page != 0);
                    break;
            }
            // ProdType 1 is labelled 生产件 and every other value 五金配件. The Spec is copied as
            // specification.
            ret.OnParseEntity += (sender, args) =>
            {
                if (args.PropName == "id")
                {
                    Product model = args.Entity as Product;
                    args.JObject.Add("specification", model.Spec);
                    args.JObject.Add("prodType", model.ProdType == 1 ? "生产件" : "五金配件");
                    args.Handled = true;
                }
            };
            return Json(ret);
        }

        /// <summary>
        /// 根据指定的State查询指定条数的询价单(采购询价页面不需要的 但是有model)
        /// </summary>
        /// <returns></returns>
        public JsonResult ListPurchaseEnquirysByMaxPStatus(string keyword, int State, SearchFilterFormMetas search_meta, int auto_page = 0)
        {
            var resultJson = new SysActionResult();
            // The switch has only a default case, so every keyword class goes to the same method.
            // The final true argument is fixed here.
            var regKey = new GcRegex().GetKeys(keyword);
            switch (regKey)
            {
                default:
                    resultJson = bllproduct.ListPurchaseEnquirysByMaxPStatus(keyword, memberShip, State, search_meta, auto_page != 0, true);
                    break;
            }
            resultJson.OnParseEntity += (sender, args) =>
            {
                if (args.PropName == "id")
                {
                    PurchaseEnquirys model = args.Entity as PurchaseEnquirys;
                    // {0:D} renders BizDate in the current culture's long date pattern. The person
                    // and project fields become null when their reference is null.
                    args.JObject.Add("tmp_bizDate", string.Format("{0:D}", model.BizDate));
                    args.JObject.Add("demander", model.Member == null ? null : model.Member.FullName);
                    args.JObject.Add("demanderUserName", model.Member == null ? null : model.Member.UserName);
                    args.JObject.Add("projectName", model.Project == null ? null : model.Project.Name);
                    args.JObject.Add("auditor", model.CheckMan == null ? null : model.CheckMan.Name);
                    args.JObject.Add("auditorUserName", model.CheckMan == null ? null : model.CheckMan.UserName);
                    args.Handled = true;
                }
            };
            return Json(resultJson);
        }
        //修改询价单的同时修改明细
        public JsonResult UpdatePuchaseEnquirysContainDetails(PurchaseEnquirys model, string isCombine)
        {
            var ret = new SysActionResult();
            // For "I", ret.Data must hold a PurchaseOrder. Its Id is captured in nId and written
            // as "id" for each parsed entity. Other isCombine values make the same business call
            // without that handler.
            switch (isCombine)
            {
                case "I":
                    ret = bllproduct.UpdateByChangeEnquirysContainDetails(isCombine, model, memberShip);//修改成一条
                    PurchaseOrder m1 = ret.Data as PurchaseOrder;
                    long nId = m1.Id;
                    ret.OnParseEntity += (sender, args) =>
                    {
                        if (args.PropName == "id")
                        {
                            PurchaseEnquirys model1 = args.Entity as PurchaseEnquirys;
                            args.JObject.Add("id", nId);//repost the newId
                            args.Handled = true;
                        }
                    };
                    break;
                default:
                    ret = bllproduct.UpdateByChangeEnquirysContainDetails(isCombine, model, memberShip);
                    break;
            }
            return Json(ret);
        }
        /// <summary>
        /// 创建采购订单
        /// </summary>
        /// <param name="resultJson"></param>
        /// <param name="product"></param>
        /// <returns></returns>
        public JsonResult CreatePurchaseOrder(string resultJson, string product)
        {
            var ret = new SysActionResult();
            // resultJson carries the order header and product carries a JSON array of order lines.
            // Both are deserialized and passed together with memberShip.
            var model = Newtonsoft.Json.JsonConvert.DeserializeObject<PurchaseOrder>(resultJson);

            var productJson = Newtonsoft.Json.JsonConvert.DeserializeObject<List<PurchaseOrderProducts>>(product);

            ret = bllproduct.CreatePurchaseOrder(model, productJson, memberShip);

            return Json(ret);
        }
        public JsonResult UpdatePurchaseOrders(PurchaseOrder m3, int state)
        {
            // m3 and state are forwarded with memberShip to bllproduct.UpdatePurchaseOrders, and
            // its result is returned unchanged.
            SysActionResult ret = bllproduct.UpdatePurchaseOrders(m3, memberShip, state);
            return Json(ret);
        }
    }
}
