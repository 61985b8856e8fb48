using System;
using System.Collections.Generic;
using System.Linq;
using Brivenex.QDF.LinqToHqlProvider;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    /// <summary>Purchase enquiries, their orders and the product list of ProductController.PurchaseEnquiries, over the request's query factory.</summary>
    public class ProductBll
    {
        private readonly ProductController owner;
        private readonly ICBCRMQueryFactory factory;

        public ProductBll(ProductController owner, ICBCRMQueryFactory factory)
        {
            this.owner = owner;
            this.factory = factory;
        }

        public SysActionResult ListPurchaseEnquirys(string keyword, int? state, MemberShip memberShip, SearchFilterFormMetas meta, bool autoPage)
        {
            var query = Enquirys(state);
            if (!string.IsNullOrEmpty(keyword))
                query = query.Where(m => m.SupplyName.Contains(keyword) || m.EnquiryBatch.Contains(keyword));
            return Page(query.OrderByDescending(m => m.Id), meta, autoPage);
        }

        public SysActionResult ListByMemberPurchaseEnquirys(string keyword, int? state, MemberShip memberShip, SearchFilterFormMetas meta, bool autoPage)
        {
            return Page(Enquirys(state).Where(m => m.Member.FullName.Contains(keyword)).OrderByDescending(m => m.Id), meta, autoPage);
        }

        public SysActionResult ListByJobPurchaseEnquirys(string keyword, int? state, MemberShip memberShip, SearchFilterFormMetas meta, bool autoPage)
        {
            return Page(Enquirys(state).Where(m => m.Member.PositionName.Contains(keyword)).OrderByDescending(m => m.Id), meta, autoPage);
        }

        public SysActionResult ListPurchaseEnquirysByMaxPStatus(string keyword, MemberShip memberShip, int state, SearchFilterFormMetas meta, bool autoPage, bool newestFirst)
        {
            var query = Enquirys(state);
            if (!string.IsNullOrEmpty(keyword))
                query = query.Where(m => m.SupplyName.Contains(keyword) || m.EnquiryBatch.Contains(keyword));
            return Page(newestFirst ? query.OrderByDescending(m => m.Id) : query.OrderBy(m => m.Id), meta, autoPage);
        }

        public SysActionResult CreatePurchaseEnquirys(PurchaseEnquirys model, MemberShip memberShip)
        {
            if (!memberShip.HasAuthorize(5051002, 0, AuthCheckBehavior.Return))
                return Answer(false, "你没有权限");
            model.AddTime = DateTime.Now;
            factory.Repository.Save(model, null, "");
            factory.Repository.SubmitChange();
            return Answer(true, "", model);
        }

        public SysActionResult AuthorityUserOper(PurchaseEnquirys m, MemberShip memberShip, int type)
        {
            var stored = m == null ? null : factory.Create<PurchaseEnquirys>(false).FirstOrDefault(e => e.Id == m.Id);
            return Answer(memberShip.HasAuthorize(5051000 + type, stored == null || stored.AddBy == null ? 0 : stored.AddBy.Id, AuthCheckBehavior.Return), "");
        }

        public SysActionResult UpdateByChangeProject(PurchaseEnquirys m, MemberShip memberShip)
        {
            var stored = Stored(m, memberShip);
            if (stored == null)
                return Refused(memberShip);
            stored.Project = m.Project == null ? null : factory.Create<Project>(false).FirstOrDefault(p => p.Id == m.Project.Id);
            factory.Repository.Update(stored, "", null);
            factory.Repository.SubmitChange();
            return Answer(true, "", stored);
        }

        public SysActionResult UpdateByAllPuchaseEnquirys(PurchaseEnquirys m, int state, MemberShip memberShip)
        {
            var stored = Stored(m, memberShip);
            if (stored == null)
                return Refused(memberShip);
            var batch = stored.EnquiryBatch;
            var order = string.IsNullOrEmpty(batch) ? new List<PurchaseEnquirys> { stored } : Enquirys(null).Where(e => e.EnquiryBatch == batch).ToList();
            return SetState(order, state);
        }

        public SysActionResult UpdateByStatePuchaseEnquirys(PurchaseEnquirys m, int state, MemberShip memberShip)
        {
            var stored = Stored(m, memberShip);
            return stored == null ? Refused(memberShip) : SetState(new List<PurchaseEnquirys> { stored }, state);
        }

        public SysActionResult UpdateByChangeEnquirysContainDetails(string isCombine, PurchaseEnquirys model, MemberShip memberShip)
        {
            if (model == null || !memberShip.HasAuthorize(5051003, 0, AuthCheckBehavior.Return) || Enquirys(null).Count(e => e.Id == model.Id) == 0)
                return Refused(memberShip);
            factory.Repository.Update(model, "", null);
            factory.Repository.SubmitChange();
            if (isCombine != "I")
                return Answer(true, "", model);
            var last = factory.Create<PurchaseOrder>(false).OrderByDescending(o => o.Id).FirstOrDefault();
            var lastId = last == null ? 0 : last.Id;
            owner.saveToPurchaseProduct(factory, model.Id);
            return Answer(true, "", factory.Create<PurchaseOrder>(false).Where(o => o.Id > lastId).OrderBy(o => o.Id).FirstOrDefault());
        }

        public SysActionResult GetPurchaseOrderProducts(List<long> oids)
        {
            if (oids == null || oids.Count == 0)
                return Answer(false, "参数错误");
            return Answer(true, "", factory.Create<PurchaseOrderProducts>(false).Where(p => p.OrderId.In(oids) && p.InRecycleBin == false).OrderBy(p => p.ProductName).ThenBy(p => p.Money).ToList());
        }

        public SysActionResult CreatePurchaseOrder(PurchaseOrder model, List<PurchaseOrderProducts> products, MemberShip memberShip)
        {
            if (!memberShip.HasAuthorize(5052002, 0, AuthCheckBehavior.Return))
                return Answer(false, "你没有权限");
            products = products ?? new List<PurchaseOrderProducts>();
            model.Purchase_Money = products.Sum(p => p.Money);
            model.AddTime = DateTime.Now;
            factory.Repository.Save(model, null, "");
            factory.Repository.SubmitChange();
            foreach (var p in products)
            {
                p.OrderId = model.Id;
                factory.Repository.Save(p, null, "");
            }
            factory.Repository.SubmitChange();
            return Answer(true, "", model);
        }

        public SysActionResult UpdatePurchaseOrders(PurchaseOrder m, MemberShip memberShip, int state)
        {
            if (!memberShip.HasAuthorize(5052003, 0, AuthCheckBehavior.Return))
                return Answer(false, "你没有权限");
            var stored = m == null ? null : factory.Create<PurchaseOrder>(false).FirstOrDefault(o => o.Id == m.Id && o.InRecycleBin == false);
            if (stored == null)
                return Answer(false, "", null, "404");
            stored.Purchase_State = state;
            factory.Repository.Update(stored, "", null);
            factory.Repository.SubmitChange();
            return Answer(true, "", stored);
        }

        public SysActionResult ListProductOfEvery(SearchFilterFormMetas meta, string keyword, int prodType, bool autoPage)
        {
            var query = factory.Create<Product>(false).Where(p => p.InRecycleBin == false && p.ProdType == prodType);
            if (!string.IsNullOrEmpty(keyword))
                query = query.Where(p => p.Name.Contains(keyword) || p.No.Contains(keyword));
            return Page(query.OrderBy(p => p.Id), meta, autoPage);
        }

        private IQueryable<PurchaseEnquirys> Enquirys(int? state)
        {
            var query = factory.Create<PurchaseEnquirys>(true, new DataAuthAdapterMetaData(5051000, OperateCodes.Query)).Where(m => m.InRecycleBin == false);
            return state == null ? query : query.Where(m => m.State == state);
        }

        private PurchaseEnquirys Stored(PurchaseEnquirys m, MemberShip memberShip)
        {
            if (m == null || !memberShip.HasAuthorize(5051003, 0, AuthCheckBehavior.Return))
                return null;
            return factory.Create<PurchaseEnquirys>(false).FirstOrDefault(e => e.Id == m.Id && e.InRecycleBin == false);
        }

        private SysActionResult Refused(MemberShip memberShip)
        {
            return memberShip.HasAuthorize(5051003, 0, AuthCheckBehavior.Return) ? Answer(false, "", null, "404") : Answer(false, "你没有权限");
        }

        private SysActionResult SetState(List<PurchaseEnquirys> enquirys, int state)
        {
            foreach (var e in enquirys)
            {
                e.State = state;
                factory.Repository.Update(e, "", null);
            }
            factory.Repository.SubmitChange();
            return Answer(true, "", enquirys.Select(e => e.Id).ToList());
        }

        private static SysActionResult Page<T>(IQueryable<T> query, SearchFilterFormMetas meta, bool autoPage)
        {
            meta = meta ?? new SearchFilterFormMetas();
            return Answer(true, "", autoPage ? (object)query.ToPagers(meta.PageIndex, meta.PageSize) : query.ToList());
        }

        private static SysActionResult Answer(bool result, string message, object data = null, string code = "")
        {
            return new SysActionResult { Result = result, Message = message, Data = data, Code = code };
        }
    }

    public enum EN_CombSearchKeys
    {
        None,
        Member,
        Job
    }

    public class GcRegex
    {
        public EN_CombSearchKeys GetKeys(string keyword)
        {
            return EN_CombSearchKeys.None;
        }
    }

    public enum EN_Statement
    {
        StatProduct
    }

    public class StatementRegistry
    {
        public string GetStatement(int statement)
        {
            throw new NotSupportedException();
        }
    }

    public class DebugTimer
    {
        private readonly System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();

        public void Begin()
        {
            watch.Restart();
        }

        public void Mark()
        {
            global::Common.Logging.LogManager.GetLogger(typeof(DebugTimer)).Debug(watch.ElapsedMilliseconds);
        }
    }
}
