/*
 * Lists, adds, edits and deletes customer credential records, and also looks up a customer's
 * contacts and a named customer record. Reads are built from the injected ICBCRMQueryFactory.
 * Writes go through the helpers UpdateOwner, Update and DeleteRecycle, and only after the current
 * MemberShip passes HasAuthorize. Every action answers through ToJson with the same e.s(15648)
 * argument.
 */
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.LinqToHqlProvider;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public partial class CustomerController : BaseController
    {
        #region 客户证件操作

        /// <summary>
        /// GetCredentialsList
        /// </summary>
        [HttpGet]
        [SysLogFilter("查看客户证件")]
        public ActionResult DetailCredentials(ICBCRMQueryFactory factory, MemberShip curr, long id, string keyword)
        {

            // The query is built on one of two paths and then narrowed further, and it is not
            // executed until it is enumerated.
            IQueryable<Credentials> q;
            // A positive id lists only that customer's credentials, after checking access against
            // the customer's AuthID and Owner value. Because ThrowException is passed, the result
            // of that check is not inspected here.
            if (id > 0)
            {
                var cus = factory.Create<Customer>(false).FirstOrDefault(o => o.Id == id && o.InRecycleBin == false);
                curr.HasAuthorize(cus.AuthID, cus.Owner.Value, AuthCheckBehavior.ThrowException);
                q = factory.Create<Credentials>(false).Where(o => o.InRecycleBin == false && o.CustomerId == id);
            }
            else
            {
                // When id is zero or less, credentials are queried with true and a
                // DataAuthAdapterMetaData built from 302, "AuthID" and "", instead of the false
                // used on the single-customer path.
                q = factory.Create<Credentials>(true, new DataAuthAdapterMetaData(302, "AuthID", ""));
                q = q.Where(o => o.InRecycleBin == false);
            }
            if (!string.IsNullOrEmpty(keyword))
            {
                // This is a substring match on Name, applied after either path; a null or empty
                // keyword skips it.
                q = q.Where(o => o.Name.Contains(keyword));
            }
            // Newest AddTime comes first.
            var rtnQ = q.OrderByDescending(c => c.AddTime);

            // Each row is passed through OnCredentialsResult together with curr.
            return ToJson(true, "", e.s(15648), rtnQ, r => OnCredentialsResult(r, curr));
        }

        /// <summary>
        /// 新增客户证件
        /// </summary>
        [SysLogFilter("新增客户证件")]
        [HttpPost]
        public ActionResult AddCredentials(Credentials model, MemberShip curr)
        {
            // With the Return behaviour, a failed check gives false here. The add, update and
            // delete actions each use their own code with 0 as the second argument, and b picks
            // the message.
            bool b = curr.HasAuthorize(1050202, 0, AuthCheckBehavior.Return);
            if (b)
            {
                this.UpdateOwner(model, null);
            }
            return ToJson(b, b ? e.s(38162) : e.s(38132), e.s(15648)); 
        }

        /// <summary>
        /// 编辑客户证件
        /// </summary>
        [SysLogFilter("编辑客户证件")]
        [HttpPost]
        public ActionResult UpdateCredentials(Credentials model, MemberShip curr, long id)
        {
            bool b;
            b = curr.HasAuthorize(1050203, 0, AuthCheckBehavior.Return);
            if (b)
            {
                this.Update(model);
            }
            return ToJson(b, b ? e.s(38208) : e.s(38178), e.s(15648));
        }

        /// <summary>
        /// 删除客户证件
        /// </summary>
        [SysLogFilter("删除客户证件")]
        [HttpPost]
        [IgnoreValidateFilter]
        public ActionResult DelCredentials(Credentials model, MemberShip curr, long id)
        {
            bool b;
            b = curr.HasAuthorize(1050204, 0, AuthCheckBehavior.Return);
            if (b)
            {
                DeleteRecycle(model);
            }
            return ToJson(b, b ? e.s(38254) : e.s(38224), e.s(15648));
        }

        #endregion

        /// <summary>
        /// 查看客户业务明细
        /// </summary>
        [SysLogFilter("查看客户业务明细")]
        [HttpGet]
        public ActionResult DetailSalesOpportunities()
        {
            return ToJson(true, "", e.s(15648));
        }

        /// <summary>
        /// 客户查看关联的联系人信息
        /// </summary>
        [SysLogFilter("查看客户对应联系人")]
        [HttpGet]
        public ActionResult GetConatactByCustomerId(ICBCRMQueryFactory factory, long id)
        {
            // Fetch is given the Customer navigation before filtering on Customer.Id, and ToList
            // runs the query before ToJson.
            var contact = factory.Create<Contacts>(false).Fetch(x => x.Customer).Where(x => x.Customer.Id == id).ToList();
            return ToJson(true, "", e.s(15648), contact, OnContactsResult);
        }

        #region 客户记事

        /// <summary>
        /// 客户记事详情
        /// </summary>
        [SysLogFilter("查看客户记事")]
        [HttpGet]
        public ActionResult GetCustomerRecord(ICBCRMQueryFactory factory, long id, string cname)
        {
            // This returns the first record whose CoustomId and RecordName both match exactly, or
            // null when none does.
            var auth = factory.Create<CustomerRecord>(false).FirstOrDefault(c => c.CoustomId == id && c.RecordName == cname);
            return ToJson(true, "", e.s(15648), auth);
        }
        #endregion


    }
}
