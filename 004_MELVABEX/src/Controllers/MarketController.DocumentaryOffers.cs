/*
 * Handles the POST actions for documentary offers. It adds, edits and deletes an offer with its
 * product lines, edits comments tied to an offer, and serves lookups for dictionary lists, an
 * offer's products and a customer's contracts. Each write action first calls curr.HasAuthorize
 * with a permission code and returns the NOAUTHMESSAGE reply without touching data when that check
 * fails. Writes go through the entity's own Save, Update and Delete methods plus
 * factory.Repository. Every action answers through ToJson with a success flag, a message and
 * optional data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using Brivenex.QDF.Core;
using Newtonsoft.Json.Linq;
using MELVABEX.Utils;
using System.Linq.Expressions;


namespace MELVABEX.Controllers
{
    public partial class MarketController : BaseController
    {
        #region 编辑跟单报价评论


        /// <summary>
        /// 编辑跟单报价评论
        /// </summary>
        [ValidateInput(false)]
        [SysLogFilter("编辑跟单报价评论")]
        [HttpPost]
        public ActionResult CommentUpdate(ICBCRMQueryFactory factory, Comment model, MemberShip curr, long Id)
        {
            bool state = curr.HasAuthorize(2020503, 0, AuthCheckBehavior.Return);

            // Here state is false, so the ternary below can only pick NOAUTHMESSAGE.
            if (!state)
                return ToJson(state, state ? "修改成功" : NOAUTHMESSAGE, "");

            // A count of zero means this query, built with a DataAuthAdapterMetaData, does not
            // return the comment with this Id. That case gets the no-permission message, not a
            // not-found one.
            int commentCount = factory.Create<Comment>(true, new DataAuthAdapterMetaData(2020500, "DataAuthField", ""))
                                      .Where(m => m.Id == Id).Count();
            if (commentCount <= 0)
            {
                return ToJson(false, NOAUTHMESSAGE, "");
            }

            DocumentaryOffer do2 = null;
            // An ObjectId of 0 or less skips the lookup and leaves do2 null. That gives the
            // empty-request reply, which is also sent when no DocumentaryOffer has that Id.
            if (model.ObjectId > 0)
            {
                do2 = factory.Query<DocumentaryOffer>().FirstOrDefault(m => m.Id == model.ObjectId);
            }
            if (do2 == null)
            {
                return ToJson(false, "请求数据为空", "");
            }

            Comment finalModel = model;
            // This is reached only after the permission check, the comment count and the offer
            // lookup all pass, so state is true and the reply is always the success message. The
            // posted model itself is what gets updated.
            finalModel.Update();
            return ToJson(state, state ? "修改成功" : NOAUTHMESSAGE, "");
        }
        #endregion

        #region 新增跟单报价
        /// <summary>
        /// 新增跟单报价
        /// </summary>
        [ValidateInput(false)]
        [HttpPost]
        [SysLogFilter("新增跟单报价")]
        public ActionResult DocumentaryOfferAdd(ICBCRMQueryFactory factory, DocumentaryOffer model, MemberShip curr, List<DocumentaryOfferProducts> DPList)
        {
            bool state = curr.HasAuthorize(2020502);
            if (state)
            {
                // Rows missing any of the six listed fields are dropped. For example, three posted
                // rows where one lacks UnitPrice leave two to be saved.
                if (DPList != null && DPList.Count > 0)
                {
                    DPList = DPList.Where(x => x.Category != null && x.Product != null
                                               && x.Provider != null && x.Supplies != null && x.SuppliesCount != null
                                               && x.UnitPrice != null).ToList();
                }
                // A null DPList becomes an empty list so AddRange never receives null. The offer
                // is saved before SaveDocumentaryOfferProduct persists the list filled here.
                model.DocumentaryOfferProductList.AddRange(DPList ?? new List<DocumentaryOfferProducts>());
                model.Save();
                model.SaveDocumentaryOfferProduct();

                //写入时间轴
                model.CustomerDocumentaryDateUpdate();
                Customer customer = null;
                // The lookup runs only for a customer Id above 0. An Id of 0 or less, or one that
                // matches no row, leaves customer null.
                if (model.Customer != null && model.Customer.Id > 0)
                {
                    customer = factory.Query<Customer>().FirstOrDefault(x => x.Id == model.Customer.Id);
                }
                // The cast to Basic<long> lets ?? pick the customer when found and otherwise fall
                // back to the offer itself as the subject of the flow entry.
                MessageFlow flowModel = MessageFlow.CreateModel(curr.Current, (Basic<long>)customer ?? model, "添加跟单报价");
                factory.Repository.Save(flowModel);
                // The message flow entry is committed only here.
                factory.Repository.SubmitChange();
            }
            return ToJson(state, state ? "添加成功" : NOAUTHMESSAGE, "");
        }

        #endregion

        #region 编辑跟单报价
        /// <summary>
        /// 编辑跟单报价
        /// </summary>
        [ValidateInput(false)]
        [SysLogFilter("编辑跟单报价")]
        [HttpPost]
        public ActionResult DocumentaryOfferUpdate(ICBCRMQueryFactory factory, DocumentaryOffer model, MemberShip curr, long id, List<DocumentaryOfferProducts> DPList)
        {
            bool state = curr.HasAuthorize(2020503);
            if (state)
            {
                model.Update();
                // Steps run in this order: fill the product list from DPList, call
                // DeleteDocumentaryOfferProduct, then SaveDocumentaryOfferProduct. SubmitChange
                // commits these before the customer date refresh runs.
                model.DocumentaryOfferProductList.AddRange(DPList ?? new List<DocumentaryOfferProducts>());
                model.DeleteDocumentaryOfferProduct();
                model.SaveDocumentaryOfferProduct();
                factory.Repository.SubmitChange();
                model.CustomerDocumentaryDateUpdateBySql();
            }
            return ToJson(state, state ? "修改成功" : NOAUTHMESSAGE, "");
        }

        #endregion

        #region 删除跟单报价
        /// <summary>
        /// 删除跟单报价
        /// </summary>
        [HttpPost]
        [SysLogFilter("删除跟单报价")]
        [IgnoreValidateFilter]
        public ActionResult DocumentaryOfferDel(DocumentaryOffer model, MemberShip curr, long id)
        {
            bool state = curr.HasAuthorize(2020504);
            if (state)
            {
                model.Delete();
                // As in the update action, the customer date refresh is called only after the
                // offer change.
                model.CustomerDocumentaryDateUpdateBySql();
            }
            return ToJson(state, state ? "删除成功" : NOAUTHMESSAGE, "");
        }
        #endregion

        #region 跟单报价查询区
        /// <summary>
        /// 获取跟单报价字典数据
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult GetDocumentaryOfferDictionary(ICBCRMQueryFactory factory, long? id)
        {
            List<long> dicTypeList;
            dicTypeList = new List<long>() { 100054, 100055, 100056, 100058, 100057 };
            // All five dictionary types are fetched into one flattened list and then split back by
            // DictionaryId. A type with no entries yields an empty list in the result.
            List<DictionaryData> dicList = dicTypeList.SelectMany(t => GetDictionaryList(t, factory)).ToList();
            List<DictionaryData> companyType = dicList.Where(x => x.DictionaryId == 100054).ToList();//公司
            List<DictionaryData> CustomerType = dicList.Where(x => x.DictionaryId == 100055).ToList();//个人/集团
            List<DictionaryData> ProductSource = dicList.Where(x => x.DictionaryId == 100056).ToList();//产品来源
            List<DictionaryData> ApproachesType = dicList.Where(x => x.DictionaryId == 100058).ToList();//客户来源
            List<DictionaryData> Productcategory = dicList.Where(x => x.DictionaryId == 100057).ToList();//产品类别

            var result = new
            {
                companyType = companyType,
                CustomerType = CustomerType,
                ProductSource = ProductSource,
                ApproachesType = ApproachesType,
                Productcategory = Productcategory
            };
            Action<SysActionResult> sarAction = null;
            return ToJson(true, "", "", result, sarAction);
        }


        /// <summary>
        /// 产品列表数据加载  
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult GetDocumentaryOfferProductsById(ICBCRMQueryFactory factory, long? id)
        {
            // Only product rows whose Product is set are returned for the given offer id.
            List<DocumentaryOfferProducts> model = factory.Create<DocumentaryOfferProducts>().Where(x => x.DocumentaryOffer == id && x.Product != null).ToList();
            List<Product> products = factory.Create<Product>().ToList();
            Action<SysActionResult> sarAction = null;

            return ToJson(true, "", "", model,sarAction);
        }
        #endregion

        #region 合同关联选择
        /// <summary>
        /// 合同下拉加载
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult ContractSelect(ICBCRMQueryFactory factory, long? customerId)
        {
            // Contracts in the recycle bin are excluded. Without customerId, all other contracts
            // are listed, newest AddTime first.
            var query = factory.Create<Contract>().Where(t => t.InRecycleBin == false);
            if (customerId.HasValue)
            {
                query = query.Where(t => t.Customer.Id == customerId);
            }
            var model = query.OrderByDescending(t => t.AddTime).ToList();
            return ToJson(true, "", "", model);
        }
        #endregion
    }
}
