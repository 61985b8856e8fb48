/*
 * Checks whether a phone number is already in use, either among customers' company phones or among
 * contacts' mobile and office phones. Each action queries through the injected factory, skips
 * recycled records and the record being edited, then returns JSON with isOk set when any match
 * exists and the matching rows listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Models;
using NHibernate.Hql;
using NHibernate.SqlCommand;
using NHibernate.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq.Expressions;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{

    public partial class CustomerController : BaseController
    {
        /// <summary>
        /// 判断客户电话是否重复
        /// </summary>
        /// <param name="tel">电话</param>
        /// <param name="cid">没有ID为0</param>
        [ValidateInput(false)]
        [ValidateAntiForgeryToken]
        public ActionResult CheckCustomerTel(ICBCRMQueryFactory factory, MemberShip memberShip, string tel, long cid = 0)
        {

            List<object> result = new List<object>();
            bool isExit = false;
            // Excludes the customer whose Id equals cid, so an edited customer never matches its
            // own number. Matching is exact equality on either company phone.
            var query = factory.Create<Customer>().Where(t => t.Id != cid && (t.CompanyTel1 == tel || t.CompanyTel2 == tel) && (t.InRecycleBin == false));
            // Only Id and Name are projected for the returned list.
            result = query.Select(t => new { Id = t.Id, Name = t.Name }).ToList<Object>();

            // Two matches give Count 2, so isOk is true.
            isExit = result.Count > 0;
            return ToJson(true, "", ("restr"), new { isOk = isExit, list = result }, null);
        }


        /// <param name="id">ID为联系人ID</param>
        [ValidateInput(false)]
        [ValidateAntiForgeryToken]
        public ActionResult CheckContactsTel(ICBCRMQueryFactory factory, MemberShip memberShip, string tel, long cid = 0, long id = 0)
        {

            List<object> result = new List<object>();
            bool isExit = false;
            // Excludes the contact being edited by id, and ignores contacts whose customer is
            // recycled, so a number held only there counts as free.
            var query = factory.Create<Contacts>().Where(
                t => t.Id != id && 
                (
                    t.MobileNumber1 == tel ||
                    t.MobileNumber2 == tel ||
                    t.OfficeTel == tel) && 
                    (t.InRecycleBin == false) && 
                    (t.Customer.InRecycleBin == false)
                );
            //客户名称，客户ID，联系人姓名，联系人ID
            result = query.Select(t => new { Id = t.Id, Name = t.Name, Cid = t.Customer.Id, CName = t.Customer.Name}).ToList<Object>();

            isExit = result.Count > 0;
            // isOk is true for any count above zero.
            return ToJson(true, "", ("restr"), new { isOk = isExit, list = result }, null);
        }
    }
}
