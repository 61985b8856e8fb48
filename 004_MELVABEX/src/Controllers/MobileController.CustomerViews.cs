/*
 * Serves customer data to mobile clients, and each action returns its result through ToJson. The
 * detail action loads a customer that is not in the recycle bin and attaches its contacts, the
 * delete action moves a customer to the recycle bin, the map action queries customers inside a
 * square around a point, and the list action hands off to the Customer action.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 移动端控制器
    /// </summary>
    public partial class MobileController : BaseController
    {
        /// <summary>
        /// 客户详细信息
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        [SysLogFilter("用移动端查看客户详情", 0)]
        public ActionResult CustomerDetail(ICBCRMQueryFactory factory, long id)
        {
            // FirstOrDefault yields null when no customer has this id or the match is in the
            // recycle bin.
            Customer customer = factory.Create<Customer>().Where(r => r.Id == id && r.InRecycleBin == false).FirstOrDefault();
            if (customer != null)
            {
                // Contacts are loaded only for a found customer, and a null customer still returns
                // with the success flag set to true.
                customer.Contacts = factory.Create<Contacts>().Where(r => r.Customer.Id == id).ToList();
            }
            // The ExistData result travels with the response as a custom action registered under
            // the name Fild.
            var fild = ExistData();
            return ToJson(true, "", "", customer, r => r.RegCustomAction("Fild", fild));
        }
        
        /// <summary>
        /// 删除客户
        /// </summary>
        /// <param name="model"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        [SysLogFilter("用移动端删除客户", 0)]
        public ActionResult CustomerDelete(Customer model, long id)
        {
            // This is a soft delete: the record stays, but CustomerDetail's recycle-bin filter
            // hides it afterwards.
            model.MoveToRecycleBin();
            return ToJson(true, "操作成功", "");
        }
        /// <summary>
        /// 客户位置
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <param name="lat"></param>
        /// <param name="lng"></param>
        /// <returns></returns>
        [HttpGet]
        [SysLogFilter("用移动端查看客户地图", 0)]
        public ActionResult CustomerMap(ICBCRMQueryFactory factory, MemberShip memberShip, float lat, float lng)
        {
            // The half-width of the search square is in the same units as the stored lat and lng
            // columns. For example, lat 30 and lng 120 give lat 29.8 to 30.2 and lng 119.8 to
            // 120.2.
            var el = 0.2f;
            var maxLat = lat + el;
            var maxLng = lng + el;
            var minLat = lat - el;
            var minLng = lng - el;
            var sb = new System.Text.StringBuilder();
            sb.Append("select id,customer_code,customer_name,lat,lng from Customer ");
            // All four bounds are inclusive, so customers lying exactly on the edge are included.
            sb.AppendFormat("where lat >= {0} and lat <= {1} and lng >= {2} and lng <= {3}", minLat, maxLat, minLng, maxLng);
            var list = new List<object>();
            var ds = factory.NRepository.Find(sb.ToString());
            // A null dataset or an empty first table leaves the list empty, and the call still
            // reports success.
            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                var dt = ds.Tables[0];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // The id is converted to long and the other columns become strings under the
                    // keys depa, name, pan and car.
                    list.Add(new
                    {
                        id = Convert.ToInt64(dt.Rows[i]["id"]),
                        depa = dt.Rows[i]["customer_code"].ToString(),
                        name = dt.Rows[i]["customer_name"].ToString(),
                        pan = dt.Rows[i]["lat"].ToString(),
                        car = dt.Rows[i]["lng"].ToString(),
                    });
                }
            }
            return ToJson(true, "", "", list);
        }
        /// <summary>
        /// 客户列表
        /// </summary>
        /// <param name="name"></param>
        /// <param name="followUp"></param>
        /// <param name="documentary"></param>
        /// <param name="share"></param>
        /// <param name="onlyMy"></param>
        /// <param name="groups"></param>
        /// <param name="posts"></param>
        /// <param name="users"></param>
        /// <param name="factory"></param>
        /// <param name="curr"></param>
        /// <param name="page"></param>
        /// <param name="limit"></param>
        /// <param name="orderDate"></param>
        /// <param name="init"></param>
        /// <returns></returns>
        [SysLogFilter("用移动端查看客户列表", 0)]
        [HttpGet]
        public ActionResult All(string name, int? followUp,
            int? documentary,
            ShareType? share,
            bool? onlyMy,
            IList<long> groups, IList<long> posts, IList<long> users,
            ICBCRMQueryFactory factory, MemberShip curr,
            int page = 1, int limit = 20, int? orderDate = 0, bool init = false)
        {
            // The call passes on only the name, page and limit values, with page defaulting to 1
            // and limit to 20.
            return Customer(factory, curr, name, page, limit);
        }
    }
}
