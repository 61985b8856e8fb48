/*
 * Handles the customer web actions of this partial controller: saving, listing, viewing and
 * deleting customers, binding and unbinding them to the current user, moving them to the open-sea
 * pool, and sharing open-sea customers with other users. Each action reads or writes through
 * RepositoryFactory repositories, with BussinessRepository doing the ownership and sharing work,
 * and returns a SysActionResult through JsonResult. Actions that return customer data attach the
 * same two handlers to that result. OnParseEntity adds per-record permission flags from
 * curr.HasAuthorize, and OnParseProp replaces the Owner property with the owner's full name. The
 * current user in curr supplies both the id used for ownership and every permission check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using Newtonsoft.Json.Linq;
using MELVABEX.Utils;
using Brivenex.QDF;

namespace MELVABEX.Controllers
{
    public partial class CustomerController : BaseController
    {
        #region 客户

        #region 保存客户
        /// <summary>
        /// 保存客户。
        /// </summary>
        public ActionResult SaveCustomer(CustomerParam param)
        {
            // A null Id sends the parameters to SaveNewCustomer; any value, including 0, goes to
            // UpdateCustomer instead.
            long? customerId = param.Id;
            var ret = customerId == null ? SaveNewCustomer(param) : UpdateCustomer(param);

            // Flags are computed each time the handler runs, from the current user's permission
            // codes. hasCallBackRight is added only for a Customer whose Owner is null, so for an
            // owned customer the key is absent rather than false.
            ret.OnParseEntity += (sender, args) =>
          {
              args.JObject.Add("hasEditRight", curr.HasAuthorize(1050202, 0, AuthCheckBehavior.Return));
              args.JObject.Add("hasChangeOwner", curr.HasAuthorize(1050203, 0, AuthCheckBehavior.Return));
              if (args.Entity is Customer)
              {
                  if (((Customer)args.Entity).Owner == null)
                      //判断是否有收回公海的权限
                      args.JObject.Add("hasCallBackRight", curr.HasAuthorize(1050207, 0, AuthCheckBehavior.Return));
              }
              args.JObject.Add("hasReviewRight", curr.HasAuthorize(1050204, 0, AuthCheckBehavior.Return));
          };

            ret.OnParseProp += (sender, args) =>
            {
                // Owner is written as the owner's FullName, or as an empty string when the value
                // is not a User (including null). The argument is marked Handled once that string
                // is in place.
                if (args.PropName.Equals("Owner"))
                {
                    User u = args.Val as User;
                    string User_Name = "";
                    if (u != null)
                    {
                        User_Name = u.FullName;
                    }

                    args.JObject[args.PropName] = User_Name;
                    args.Handled = true;
                }
            };

            return this.JsonResult(ret);
        }
        #endregion



        #region 查询客户
        /// <summary>
        /// 查询客户。
        /// </summary>
        public ActionResult SelectCustomers(CustomerParam customerParam, int page)
        {
            // GenFilters turns the request's search fields into pairs of filter name and value
            // list, and the FindAll queries below reuse them.
            IDictionary<string, IList<string>> filters = customerParam.GenFilters();
            long uid = curr.Current.Id;
            // Without permission 1050201, the listing is limited to customers whose Owner matches
            // the current user's id. Under the IDictionary contract, Add throws if GenFilters
            // already produced an Owner key.
            if (!curr.HasAuthorize(1050201))
                filters.Add("Owner", new string[] { uid.ToString() });

            if (!curr.HasAuthorize(1050201))
            {

                // Both branches read from offset 0, sorted by AddTime with the newest first, so
                // the page argument is only echoed back as PageNo. This query takes at most
                // BIG_PAGE_SIZE - 1 rows.
                var mycustomers = RepositoryFactory.CustomerRepository.FindAll(GeneralConstants.BIG_PAGE_SIZE - 1, 0, new List<string> { "AddTime:desc" }, new RetrieveFromDB<Customer>(filters: filters));
                List<Customer> items = new List<Customer>();
                items.AddRange(mycustomers);
                // When the check for 1050301 with the SelfDep6 range passes, one more row is read
                // with the same filters, which still include the Owner restriction, and appended.
                // If BIG_PAGE_SIZE is 20, the list then holds at most 19 + 1 = 20 items.
                bool HasOpenSeaRight = curr.HasAuthorize(1050301, (long)DataRangeEnum.SelfDep6, AuthCheckBehavior.Return);
                if (HasOpenSeaRight)
                {
                    var opencustomers = RepositoryFactory.CustomerRepository.FindAll(1, 0, new List<string> { "AddTime:desc" }, new RetrieveFromDB<Customer>(filters: filters));
                    items.AddRange(opencustomers);
                }
                SysActionResult ret = new SysActionResult { Success = true };
                // Same per-record flags and Owner rewriting as in SaveCustomer, attached to a new
                // empty result.
                ret.OnParseEntity += (sender, args) =>
                {
                    args.JObject.Add("hasEditRight", curr.HasAuthorize(1050202, 0, AuthCheckBehavior.Return));
                    args.JObject.Add("hasChangeOwner", curr.HasAuthorize(1050203, 0, AuthCheckBehavior.Return));
                    if (args.Entity is Customer)
                    {
                        if (((Customer)args.Entity).Owner == null)
                            //判断是否有收回公海的权限
                            args.JObject.Add("hasCallBackRight", curr.HasAuthorize(1050207, 0, AuthCheckBehavior.Return));
                    }
                    args.JObject.Add("hasReviewRight", curr.HasAuthorize(1050204, 0, AuthCheckBehavior.Return));
                };

                ret.OnParseProp += (sender, args) =>
                {
                    if (args.PropName.Equals("Owner"))
                    {
                        User u = args.Val as User;
                        string User_Name = "";
                        if (u != null)
                        {
                            User_Name = u.FullName;
                        }

                        args.JObject[args.PropName] = User_Name;
                        args.Handled = true;
                    }
                };

                // FilteredSize is the number of rows actually returned, not a count of all
                // matches, and this branch sends no TotalSize.
                return this.JsonResult(ret.WithExtraData(new
                {
                    PageNo = page,
                    PageSize = GeneralConstants.BIG_PAGE_SIZE,
                    FilteredSize = items.Count,
                    Items = items
                }));
            }
            else
            {
                // Users who hold 1050201 get no Owner filter, only the filters built from the
                // request.
                var items = RepositoryFactory.CustomerRepository.FindAll(GeneralConstants.BIG_PAGE_SIZE - 1, 0, new List<string> { "AddTime:desc" }, new RetrieveFromDB<Customer>(filters: filters));
                SysActionResult ret = new SysActionResult { Success = true };
                ret.OnParseEntity += (sender, args) =>
                {
                    args.JObject.Add("hasEditRight", curr.HasAuthorize(1050202, 0, AuthCheckBehavior.Return));
                    args.JObject.Add("hasChangeOwner", curr.HasAuthorize(1050203, 0, AuthCheckBehavior.Return));
                    if (args.Entity is Customer)
                    {
                        if (((Customer)args.Entity).Owner == null)
                            //判断是否有收回公海的权限
                            args.JObject.Add("hasCallBackRight", curr.HasAuthorize(1050207, 0, AuthCheckBehavior.Return));
                    }
                    args.JObject.Add("hasReviewRight", curr.HasAuthorize(1050204, 0, AuthCheckBehavior.Return));
                };
                ret.OnParseProp += (sender, args) =>
                {
                    if (args.PropName.Equals("Owner"))
                    {
                        User u = args.Val as User;
                        string User_Name = "";
                        if (u != null)
                        {
                            User_Name = u.FullName;
                        }

                        args.JObject[args.PropName] = User_Name;
                        args.Handled = true;
                    }
                };

                // TotalSize counts every customer with an empty RetrieveFromDB and ignores the
                // request filters, while FilteredSize is only the length of this page.
                return this.JsonResult(ret.WithExtraData(new
                {
                    PageNo = page,
                    PageSize = GeneralConstants.BIG_PAGE_SIZE,
                    TotalSize = RepositoryFactory.CustomerRepository.FindCount(new RetrieveFromDB<Customer>()),
                    FilteredSize = items.Count,
                    Items = items
                }));
            }

        }
        #endregion

        #region 删除客户
        /// <summary>
        /// 删除客户。
        /// </summary>
        public ActionResult DeleteCustomers(IList<long> ids)
        {
            // Customers are deleted one at a time before their contacts are looked up. The contact
            // query then matches contacts whose Customer.Id is in the same id list.
            ids.ForEach(id => { RepositoryFactory.CustomerRepository.Delete(id); });

            //删除对应客户的联系人
            var delpers=RepositoryFactory.CustomerContactsRepository.FindAllByExpression(p => ids.Contains(p.Customer.Id));
            // Each matching contact is deleted by its own id, and the response echoes the
            // requested ids under customerIDs.
            delpers.ForEach(p=>RepositoryFactory.CustomerContactsRepository.Delete(p.Id));
            return this.JsonResult(new SysActionResult { Success = true, Data = new
            {
                customerIDs = ids
            } });
        }
        #endregion

        #region 查看客户
        /// <summary>
        /// 根据客户id查询客户。
        /// </summary>
        public ActionResult ViewCustomer(long id)
        {
            // The loaded customer is serialized with SerializerJObject and returned as Customer in
            // the extra data, alongside the daily sentence.
            Customer customer = RepositoryFactory.CustomerRepository.Get(id);
            SysActionResult ret = new SysActionResult { Success = true };
            //准备客户每日一句;
            string todaysentence = "A journey of a thousand miles must begin with a single step --Lao Tzu";
            // Takes a single DailySentence whose Type.Id is 0, with no ordering given. When none
            // is found, the fixed sentence above is kept.
            object obj = RepositoryFactory.DailySentenceRepository.FindSingle(sentence => sentence.Type.Id == 0, null);
            if (obj != null)
            {
                var person = ((DailySentence)obj).Person;
                // Attribution is appended only when Person is non-null and non-empty. Sentence "S"
                // with Person "P" gives "S --P", while Person "" gives just "S".
                todaysentence = person == null || person.Equals("") ? ((DailySentence)obj).Sentence : ((DailySentence)obj).Sentence + " --" + person;
            }
            // Flag and Owner handling are the same as in the other actions.
            ret.OnParseEntity += (sender, args) =>
 {
     args.JObject.Add("hasEditRight", curr.HasAuthorize(1050202, 0, AuthCheckBehavior.Return));
     args.JObject.Add("hasChangeOwner", curr.HasAuthorize(1050203, 0, AuthCheckBehavior.Return));
     if (args.Entity is Customer)
     {
         if (((Customer)args.Entity).Owner == null)
             //判断是否有收回公海的权限
             args.JObject.Add("hasCallBackRight", curr.HasAuthorize(1050207, 0, AuthCheckBehavior.Return));
     }
     args.JObject.Add("hasReviewRight", curr.HasAuthorize(1050204, 0, AuthCheckBehavior.Return));
 };
            ret.OnParseProp += (sender, args) =>
            {
                if (args.PropName.Equals("Owner"))
                {
                    User u = args.Val as User;
                    string User_Name = "";
                    if (u != null)
                    {
                        User_Name = u.FullName;
                    }

                    args.JObject[args.PropName] = User_Name;
                    args.Handled = true;
                }
            };

            // The result of SerializerJObject is cast to JObject, so it must return a JObject for
            // this line to succeed.
            return this.JsonResult(ret.WithExtraData(new { Customer = (JObject)this.SerializerJObject(customer), DailySentence = todaysentence }));
        }
        #endregion
        #endregion



        #region 绑定自己客户
        /// <summary>
        /// 绑定自己客户，绑定时修改客户的拥有者为自己，并修改客户的客户状态为“绑定”状态。
        /// </summary>
        public ActionResult BandingMyCustomer(long id)
        {
            // Passes the current user's id and the customer id; the changes to the customer are
            // made inside BussinessRepository.BandingMyCustomer.
            RepositoryFactory.BussinessRepository.BandingMyCustomer(curr.Current.Id, id);
            return this.JsonResult(new SysActionResult { Success = true });
        }
        #endregion

        #region 解绑经客户，放入公海客户

        /// <summary>
        /// 解绑客户，解绑的时候，将客户放入公海客户，客户状态设置为“非公海客户状态”
        /// </summary>
        public ActionResult UnbandingMyCustomer(long id)
        {
            // Passes the current user's id and the customer id; the changes to the customer are
            // made inside BussinessRepository.UnbandingMyCustomer.
            RepositoryFactory.BussinessRepository.UnbandingMyCustomer(curr.Current.Id, id);
            return this.JsonResult(new SysActionResult { Success = true });
        }

        #endregion

        #region 将多个客户放入公海客户名单

        /// <summary>
        /// 将多个客户放入公海客户名单。
        /// </summary>
        public ActionResult ChangeToOpenSeaCustomers(IList<long> ids)
        {
            // Each customer is loaded and MoveToInternational(0) is called on it individually.
            // Then the whole id list is passed once to UnBandingPerson.
            ids.ForEach(id => { RepositoryFactory.CustomerRepository.Get(id).MoveToInternational(0); });
            RepositoryFactory.BussinessRepository.UnBandingPerson(ids);
            return this.JsonResult(new SysActionResult { Success = true });
        }

        #endregion



        #region 共享公海客户名单

        #region 将共享者加入到共享名单中
        /// <summary>
        /// 将共享者加入到共享名单中
        /// </summary>
        public ActionResult AddSeaCustomerSharedUser(SharedParam param)
        {
            // Every customer id in param.ids is shared with the same param.sharedUsers list, with
            // one repository call per id.
            param.ids.ForEach(id =>
            {
                RepositoryFactory.BussinessRepository.ShareSeaCustomerToOthers(id, param.sharedUsers);
            });

            SysActionResult ret = new SysActionResult { Success = true };
            // The result carries only Success, but the same flag and Owner handlers are attached
            // as in the other actions.
            ret.OnParseEntity += (sender, args) =>
            {
                args.JObject.Add("hasEditRight", curr.HasAuthorize(1050202, 0, AuthCheckBehavior.Return));
                args.JObject.Add("hasChangeOwner", curr.HasAuthorize(1050203, 0, AuthCheckBehavior.Return));
                if (args.Entity is Customer)
                {
                    if (((Customer)args.Entity).Owner == null)
                        //判断是否有收回公海的权限
                        args.JObject.Add("hasCallBackRight", curr.HasAuthorize(1050207, 0, AuthCheckBehavior.Return));
                }
                args.JObject.Add("hasReviewRight", curr.HasAuthorize(1050204, 0, AuthCheckBehavior.Return));
            };

            ret.OnParseProp += (sender, args) =>
            {
                if (args.PropName.Equals("Owner"))
                {
                    User u = args.Val as User;
                    string User_Name = "";
                    if (u != null)
                    {
                        User_Name = u.FullName;
                    }

                    args.JObject[args.PropName] = User_Name;
                    args.Handled = true;
                }
            };

            return this.JsonResult(ret);
        }
        #endregion
        #region 共享者删除共享名单中的部分成员

        /// <summary>
        /// 共享者删除共享名单中的部分成员
        /// </summary>
        public ActionResult RemoveSeaCustomerSharedUser(SharedParam param)
        {
            // Removes the same param.sharedUsers from each customer's shared list, with one call
            // per id, and returns a bare success result.
            param.ids.ForEach(id =>
            {
                RepositoryFactory.BussinessRepository.RemoveSeaCustomerSharedUser(id, param.sharedUsers);
            });
            return this.JsonResult(new SysActionResult { Success = true });
        }
        #endregion

        #endregion
    }
}
