/*
 * Builds one "已提交" message row for a product's documentary offer, using the offer, customer and
 * user lists and time bounds held by the collector. These must be set before
 * AddDocumentaryOfferMsg is called, and each call that finds its offer appends one row to
 * pMsglist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELVABEX.Models;
using MELVABEX.Models.Entity;

namespace MELVABEX.Controllers
{
    public partial class ProductController : BaseController
    {
        private sealed partial class ProductMsgCollector
        {
            public List<DocumentaryOffer> dlist;
            public List<Customer> clist;
            public List<User> ulist;
            public List<ProductMsgList> pMsglist;
            public DateTime beginTime;
            public DateTime endTime;

            /// <summary>
            /// 媒介产品消息
            /// </summary>
            /// <param name="m"></param>
            public void AddDocumentaryOfferMsg(DocumentaryOfferProducts m)
            {
                ProductMsgList pMsg = new ProductMsgList();
                pMsg.Type = "已提交";

                // Matches an offer by id that is not in the recycle bin and whose AddTime lies
                // strictly after endTime and before beginTime; long.Parse throws if the offer
                // value's text is not a whole number.
                var t = dlist.Where(p => p.Id == long.Parse(m.DocumentaryOffer.ToString())
                                         && !p.InRecycleBin
                                         && p.AddTime < beginTime
                                         && p.AddTime > endTime).FirstOrDefault();
                // No matching offer means no row is added.
                if (t == null)
                {
                    return;
                }

                pMsg.DataTimeSort = Convert.ToDateTime(t.AddTime);
                pMsg.DataTimes = Convert.ToDateTime(t.AddTime).ToString("yyyy-MM-dd");
                DateTime ti = Convert.ToDateTime(t.AddTime);
                pMsg.Times = ti.ToString("yyyy年MM月dd日 HH:mm");
                pMsg.Contract = t.Title;
                pMsg.ContractId = t.Id.ToString();

                // When the customer or user is not found, those fields stay unset, but the row is
                // still added.
                var cus = clist.Where(p => p.Id == t.Customer?.Id).FirstOrDefault();
                if (cus != null)
                {
                    pMsg.CustomerId = t.Customer.Id.ToString();
                    pMsg.Customer = cus.Name;
                }

                var ps = ulist.Where(us => us.Id == t.DocumentaryEmployee).FirstOrDefault();
                if (ps != null)
                {
                    pMsg.UserName = ps.FullName;
                    pMsg.UserId = ps.Id.ToString();
                }

                pMsglist.Add(pMsg);
            }
        }
    }
}
