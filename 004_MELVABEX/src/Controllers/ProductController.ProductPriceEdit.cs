/*
 * Adds, updates and deletes a product together with its two kinds of SpecialPrice rows, and looks
 * up a customer's member grade. Each write action first asks MemberShip.HasAuthorize for
 * permission and, when granted, rejects posted special prices whose Spec repeats before anything
 * is written. Rows from priceList1 are tagged Type 1 and rows from specialList Type 0, queued with
 * SaveOrUpdate and sent in one SubmitChange call. Every action answers through ToJson with a
 * success flag and a message key.
 */
namespace MELVABEX.Controllers
{
    #region

    using MELVABEX.Models;
    using MELVABEX.Models.Entity;
    using MELVABEX.Utils;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Web.Mvc;

    #endregion

    public partial class ProductController : BaseController
    {
        #region Public Methods and Operators

        /// <summary>
        ///     The actionresult.
        /// </summary>
        /// <param name="factory">
        ///     The factory.
        /// </param>
        /// <param name="id">
        ///     The id.
        /// </param>
        public ActionResult GetMemberGrade(ICBCRMQueryFactory factory, long id)
        {
            // grade and gradename stay empty when the customer has no grade or the grade row is
            // not found, so the JSON always carries both keys.
            string grade = "";
            string gradename = "";
            MemberGrade m = null;
            var model = new
                            {
                                id = id, 
                                cmodel = factory.Query<Customer>().FirstOrDefault(p => p.Id == id)
                            };


            // A missing customer still gets a true flag and empty grade fields, the same reply
            // shape as a customer without a grade.
            if (model.cmodel == null)
            {
                return this.ToJson(true, "QDF.Wac.Ctrl.ExistUser", "success", new { MemberGrade = string.Empty, MemberGradeName = string.Empty }, null);
            }

            var gradeid = model.cmodel.MemberGrade;

            // MemberGrade on the customer is nullable, so the grade table is queried only when it
            // holds a value.
            if (gradeid.HasValue)
            {
                m =
                    factory.Query<MemberGrade>().Where(
                        p => p.Id == model.cmodel.MemberGrade.Value).FirstOrDefault();
            }

            if (m != null)
            {
                // The grade id is sent as a string, so grade 12 becomes "12".
                grade = m.Id.ToString();
                gradename = m.Description;
            }

            return this.ToJson(
                true, 
                "QDF.Wac.Ctrl.ExistUser", 
                "success", 
                new { MemberGrade = grade, MemberGradeName = gradename }, 
                null);
        }

        [ValidateInput(false)]
        [HttpPost]
        [SysLogFilter("新增产品", 0)]
        [IgnoreTypeValidate("Brand")]
        public ActionResult ProductAdd(ICBCRMQueryFactory factory, Product model, List<SpecialPrice> priceList1, List<SpecialPrice> specialList, MemberShip memberShip)
        {
            // flag holds the permission result; when it is false every write is skipped and the
            // reply uses the Failed key.
            bool flag = memberShip.HasAuthorize(5020002L, 0L, AuthCheckBehavior.Return);

            #region 验证

            if (flag)
            {
                if (specialList != null)
                {
                    // Grouping by the nullable Spec finds repeats: Specs 3, 3 and 7 give a group
                    // for 3 with two rows, so the request is rejected before any save. Rows
                    // without a Spec fall into one null group, so two of them also count as a
                    // repeat.
                    IEnumerable<IGrouping<long?, SpecialPrice>> plist = from a in specialList group a by a.Spec;
                    var i = plist.Where(a => a.Count() > 1);
                    if (i.Count() > 0)
                    {
                        return this.ToJson(false, "MELVABEX.Controllers.ProductController.ProductSpecialPrice", "success", null, null);
                    }
                }
            }

            #endregion

            #region 新增时

            if (flag)
            {
                // The product is saved first, and each price row is then pointed at this same
                // model object before its own Save call.
                model.Save();
                if (priceList1 != null && priceList1.Count > 0)
                {
                    priceList1.ForEach(a =>
                        {
                            a.Product = model;
                            a.Type = 1;
                            a.Save();
                            factory.Repository.SaveOrUpdate(a);
                        });
                }

                if (specialList != null && specialList.Count > 0)
                {
                    specialList.ForEach(a =>
                        {
                            a.Product = model;
                            a.Type = 0;
                            a.Save();
                            factory.Repository.SaveOrUpdate(a);
                        });
                }

                // Rows from both lists are queued first and submitted together in this one call.
                factory.Repository.SubmitChange();
            }
            #endregion
            return this.ToJson(flag, flag ? "MELVABEX.Controllers.ProductController.ProductAdd.Success" : "MELVABEX.Controllers.ProductController.ProductAdd.Failed", "success", null, null);
        }

        [ValidateInput(false)]
        [HttpPost]
        [SysLogFilter("编辑产品", 0)]
        [IgnoreTypeValidate("Brand")]
        public ActionResult ProductUpdate(Product model, long id, List<SpecialPrice> priceList1, List<SpecialPrice> specialList, ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            // The whole update, prices included, runs only when this check passes.
            bool flag = memberShip.HasAuthorize(5020003L, 0L, AuthCheckBehavior.Return);

            #region 判断操作权限

            if (flag)
            {
                #region 验证

                if (specialList != null)
                {
                    IEnumerable<IGrouping<long?, SpecialPrice>> plist = from a in specialList group a by a.Spec;
                    var i = plist.Where(a => a.Count() > 1);
                    if (i.Count() > 0)
                    {
                        return this.ToJson(false, "MELVABEX.Controllers.ProductController.ProductSpecialPrice", "success", null, null);
                    }
                }

                #endregion
                // The product is updated only after the Spec check has passed, so a rejected
                // request changes nothing.
                model.Update();
            }

            #endregion

            #region 价格管理

            if (flag)
            {
                // Null lists become empty lists, so the deletion below treats an absent list as
                // removing every stored row of that type.
                if (priceList1 == null)
                {
                    priceList1 = new List<SpecialPrice>();
                }

                if (specialList == null)
                {
                    specialList = new List<SpecialPrice>();
                }

                //添加规格商品价格
                priceList1 = priceList1.Where(a => a.to >= 0).ToList();
                // Stored rows of Type 1 for this product that are not in the posted list are marked
                // for deletion, then the new posted rows are written in the same unit of work.
                var dbpriceList1 = factory.Create<SpecialPrice>().Where(a => a.ProductId == model.Id && a.Type == 1).ToList();
                dbpriceList1.Where(a => !priceList1.Any(p => p.Id == a.Id)).ToList().ForEach(a => a.Delete());

                // Only rows with an Id of zero or below are saved as new; posted rows with a
                // positive Id just keep their stored rows from deletion. Because rows with a
                // negative to were filtered out above, a stored row posted with a negative to is
                // deleted as if it were not posted.
                var cc1 = priceList1.Where(a => a.Id <= 0).ToList();
                cc1.ForEach(a =>
                    {
                        a.Product = model;
                        a.Type = 1;
                        a.Save();
                        factory.Repository.SaveOrUpdate(a);
                    });
                //添加特价
                var dbspecialList = factory.Create<SpecialPrice>().Where(a => a.ProductId == model.Id && (a.Type == 0 || a.Type == null)).ToList();
                // Stored special rows with a null Type are matched here too, so they are compared
                // and deleted like Type 0 rows, while new rows are written with Type 0.
                dbspecialList.Where(a => !specialList.Any(p => p.Id == a.Id)).ToList().ForEach(a => a.Delete());

                List<SpecialPrice> cc = specialList.Where(a => a.Id <= 0).ToList();
                cc.ForEach(a =>
                    {
                        a.Product = model;
                        a.Type = 0;
                        a.Save();
                        factory.Repository.SaveOrUpdate(a);
                    });
                // Deletions and new rows of both types are submitted together after both lists are
                // handled.
                factory.Repository.SubmitChange();
            }

            #endregion

            return this.ToJson(flag, flag ? "MELVABEX.Controllers.ProductController.ProductUpdate.Success" : "MELVABEX.Controllers.ProductController.ProductUpdate.Failed", "success", null, null);
        }

        [SysLogFilter("删除产品", 0)]
        [HttpPost]
        [IgnoreValidateFilter]
        public ActionResult ProductDel(Product model, long id, MemberShip memberShip)
        {
            // flag starts false and changes only through the permission check below.
            bool flag = false;

            #region 判断操作权限

            if (true)
            {
                flag = memberShip.HasAuthorize(5020004L, 0L, AuthCheckBehavior.Return);
            }

            #endregion

            if (flag)
            {
                // The bound product is deleted only when permission is granted; the result is
                // reported through the same flag.
                model.Delete(true);
            }

            return this.ToJson(flag, flag ? "MELVABEX.Controllers.ProductController.ProductDel.Success" : "MELVABEX.Controllers.ProductController.ProductDel.Failed", "success", null, null);
        }

        #endregion
    }
}
