/*
 * Lists a product's special-price rows as JSON and lets members with the right permission add,
 * edit or soft-delete them. Every list action reads SpecialPrice rows for one product that are not
 * in the recycle bin. The first builds an HQL string with named parameters and fetch joins, then
 * pages the result in memory; the other two use LINQ queries and project each row to an anonymous
 * object. Each write action checks its own permission code first, touches the database only when
 * that check passes, and replies with a success flag and a message either way.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using MELVABEX.Utils;
using Brivenex.QDF.IDAL;
using Brivenex.QDF.LinqToHqlProvider;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using System.Linq.Expressions;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 产品的价格的控制器
    /// </summary>
    public partial class ProductController : BaseController
    {


        #region 特供价格来表的控制方法
        /// <summary>
        /// 转到特供价格添加页面
        /// </summary>
        [SysLogFilter("获取产品特供价格")]
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult GetSpecialPrice(ICBCRMQueryFactory factory, long productId, string customerName, int pageIndex = 1, int pageSize = 20)
        {
            var sBsql = new StringBuilder();
            var parameters = new Dictionary<string, object>();
            // distinct(so) keeps each SpecialPrice once, since fetch-joining related entities can
            // repeat the parent row.
            sBsql.Append("Select distinct(so) from SpecialPrice as so left join fetch so.Product left join fetch so.Customer left join fetch so.GradePrice left join fetch so.LevelPrice");
            // The product id reaches the query through the :productId named parameter added next,
            // not through the string text.
            sBsql.AppendFormat(" where so.InRecycleBin=false and so.ProductId=:productId", productId);
            parameters.Add("productId", productId);
            if (!string.IsNullOrWhiteSpace(customerName))
            {
                sBsql.AppendFormat(" and so.Customer.Name like :customerName");
                // Wrapping the text in % makes the like test match any customer name containing
                // it, so "abc" is sent as "%abc%".
                parameters.Add("customerName", string.Format("%{0}%", customerName));
            }
            DataSet ds = factory.NRepository.Find<object>(parameters, false, sBsql.ToString());
            // Every matching row is loaded before sorting and paging, so the total count comes
            // from the full list.
            List<SpecialPrice> list = ds.Tables[0].ToList<SpecialPrice>();
            // Newest Ids come first; list.Count gives the pager the total before the page is cut
            // out.
            var pageSp = list.OrderByDescending(o => o.Id).ToPagers(pageIndex, pageSize, list.Count);

            return this.ToJson(true, "", "200", pageSp,
                               act =>
                               {
                               });
        }
        #endregion


        #region 产品分级价格列表
        /// <summary>
        /// 产品分级价格列表
        /// </summary>
        /// <param name="productId"></param>
        /// <returns></returns>
        public ActionResult getGradePricelist(ICBCRMQueryFactory factory, long productId)
        {
            // 客户、项目分级价格
            var dicModelList = factory.Create<DictionaryData>().Where(d => d.DictionaryId == 100107 && d.Enable == true).ToList();
            var grades = new Dictionary<long, string>();

            dicModelList.ForEach(dic =>
            {
            });

            // Only rows with Type 1 are returned here, while the special list below takes every
            // type.
            var specialPriceList = factory.Create<SpecialPrice>().Where(sp => sp.InRecycleBin == false &&
                                                                               sp.ProductId == productId &&
                                                                               sp.Type == 1);
            // ToList runs the query before Select, so the projection is done in memory; the
            // property names become the JSON field names.
            var resultList2 = specialPriceList.ToList().Select(sp => new
            {
                typeId = sp.TypeId,
                type = sp.Type,
                gradeId = sp.GradepriceId,
                priceId = sp.Id,
                priceName = sp.PriceName,
                value = sp.Value
            }).ToList();

            return this.ToJson(true, "", "200", resultList2);

        }
        #endregion


        #region 特殊产品分级价格列表
        /// <summary>
        /// 特殊产品分级价格列表
        /// </summary>
        /// <param name="productId"></param>
        /// <returns></returns>
        public ActionResult getSpecialGradePricelist(ICBCRMQueryFactory factory, string productId, long? customerId)
        {
            List<DictionaryData> dicModelList = null;
            dicModelList =
                factory.Create<DictionaryData>()
                    .Where(d => d.DictionaryId == 100107 && d.Enable == true)
                    .ToList();
            var grades = new Dictionary<long, string>();
            dicModelList.ForEach(dic =>
            {
            });

            // The product's price rows not in the recycle bin, only the customer's when one is given.
            var pid = Convert.ToInt64(productId);
            // productId arrives as a string, and Convert.ToInt64 throws on non-numeric text. When
            // customerId is null, the second condition is true for every row, so prices for all
            // customers are returned.
            var specialPriceList = factory.Create<SpecialPrice>().Where(sp => sp.InRecycleBin == false && sp.ProductId == pid && (customerId == null || sp.CustomerId == customerId));
            // The projection matches the one in getGradePricelist, so callers can read both lists
            // the same way.
            var resultList2 = specialPriceList.ToList().Select(sp => new
            {
                typeId = sp.TypeId,
                type = sp.Type,

                gradeId = sp.GradepriceId,
                priceId = sp.Id,
                priceName = sp.PriceName,
                value = sp.Value
            }).ToList();

            return this.ToJson(true, "", "200", resultList2);

        }
        #endregion

        #region 特供价格表的增删改
        /// <summary>
        /// 添加特供价格
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [SysLogFilter("新增特供价格")]
        [IgnoreValidateFilter]
        [HttpPost]
        public ActionResult SpecialpriceAdd(SpecialPrice model, MemberShip memberShip)
        {
            bool isSuccess = false;
            // With AuthCheckBehavior.Return, the check's outcome comes back as a bool, and false
            // skips the save.
            isSuccess = memberShip.HasAuthorize(5020002, 0, AuthCheckBehavior.Return);
            if (isSuccess)
            {
                // Save stores the model bound from the posted form as a new row.
                model.Save(null);
            }
            // The status string is "200" even when permission is refused, so callers must read the
            // success flag and the message.
            return this.ToJson(isSuccess, isSuccess ? "创建特供价格成功" : "您无权进行此操作!", "200");

        }

        /// <summary>
        /// 编辑特供价格
        /// </summary>
        /// <param name="model"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [SysLogFilter("编辑特供价格")]
        [IgnoreValidateFilter]
        [HttpPost]
        public ActionResult SpecialpriceUpdate(SpecialPrice model, long id, MemberShip memberShip)
        {
            bool isSuccess = false;
            isSuccess = memberShip.HasAuthorize(5020003, 0, AuthCheckBehavior.Return);
            if (isSuccess)
            {
                // Update writes the posted model's values back as they arrived from binding.
                model.Update();
            }
            return this.ToJson(isSuccess, isSuccess ? "更新特供价格成功" : "您无权进行此操作!", "200");
        }

        /// <summary>
        /// 删除特供价格
        /// </summary>
        /// <param name="model"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [SysLogFilter("删除特供价格")]
        [IgnoreValidateFilter]
        [HttpPost]
        public ActionResult SpecialpriceDel(SpecialPrice model, long id, MemberShip memberShip)
        {
            bool isSuccess = false;
            isSuccess = memberShip.HasAuthorize(5020004, 0, AuthCheckBehavior.Return);
            if (isSuccess)
            {
                // Delete is soft: once InRecycleBin is true, the list queries above stop returning
                // the row because they all filter on InRecycleBin being false.
                model.InRecycleBin = true;
                model.Update();
            }

            // As with add and edit, a refusal is reported only through the flag and the message.
            return this.ToJson(isSuccess, isSuccess ? "删除特供价格成功" : "您无权进行此操作!", "200");
        }
        #endregion
    }
}
