/*
 * Turns documentary offers and contract details into flat message data by looking ids up in
 * preloaded lists of offers, customers, users and contracts. OfferParseScope.AddOfferFields
 * handles a parse event: for one property, keyed by e3XFFWhjQ(300530), it reads an offer id from
 * the value and writes six string fields into args.JObject.
 * ContractMsgCollector.AddContractDetailMsg builds one ProductMsgList row per contract detail and
 * appends it to pMsglist. ContractDetailScope carries the detail and its resolved contract so its
 * match predicates can be passed to Where. The lists are shared fields that must be filled before
 * these methods run; a lookup that finds nothing leaves its fields empty or unset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    public partial class ProductController : BaseController
    {
        private sealed partial class OfferParseScope
        {
            /// <summary>
            /// Lookup lists searched by AddOfferFields; each must be non-null before the handler
            /// runs, since Where is called on it directly.
            /// </summary>
            public List<DocumentaryOffer> dlist;
            public List<Customer> clist;
            public List<User> ulist;

            #region 上传消息
            /// <summary>
            /// 上传文件参数预处理器
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="args"></param>
            public void AddOfferFields(object sender, ParsePropEventArgs args)
            {
                // Every other property name passes through with nothing added.
                if (args.PropName == e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(300530))
                {
                    // A null or empty value adds no fields at all.
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        // These start as empty strings so all six keys are still added when the
                        // offer, customer or user is not found.
                        string title = "";
                        string offerId = "";
                        string customerName = "";
                        string customerId = "";
                        string employeeName = "";
                        string offerDate = "";

                        // The value is parsed inside the predicate, once per offer, so a value
                        // that is not a valid long makes long.Parse throw unless dlist is empty.
                        DocumentaryOffer dp = dlist.Where(p => p.Id == long.Parse(args.Val.ToString())).FirstOrDefault();
                        if (dp != null)
                        {
                            title = dp.Title;
                            offerId = dp.Id.ToString();
                            offerDate = dp.OfferDate.ToString();

                            // The ?. operator means an offer with no Customer is looked up without
                            // a null dereference.
                            Customer cus = clist.Where(o => o.Id == dp.Customer?.Id).FirstOrDefault();
                            if (cus != null)
                            {
                                customerId = dp.Customer.Id.ToString();
                                customerName = cus.Name;
                            }

                            // DocumentaryEmployee is compared against user ids.
                            User us = ulist.Where(u => u.Id == dp.DocumentaryEmployee).FirstOrDefault();
                            if (us != null)
                            {
                                employeeName = us.FullName;
                            }
                        }

                        args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(42), title);
                        args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(309788), offerId);
                        args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(124692), customerName);
                        args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(19880), customerId);
                        args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(299818), employeeName);
                        args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(96920), offerDate);
                    }
                }
            }
            #endregion
        }

        private sealed class OfferProductScope
        {
            /// <summary>
            /// parseScope and item are set by the caller; IsItemOfferMatch reads item, so item must
            /// be assigned before it is used.
            /// </summary>
            public OfferParseScope parseScope;
            public DocumentaryOfferProducts item;

            public bool IsItemOfferMatch(DocumentaryOffer p)
            {
                return p.Id == item.DocumentaryOffer;
            }
        }

        /// <summary>The contract detail being turned into a message row, and its contract.</summary>
        private sealed class ContractDetailScope
        {
            public ContractMsgCollector collector;
            public ContractDetails m;
            public Contract ContractModel;

            /// <summary>
            /// Predicates passed to Where in AddContractDetailMsg; IsContractCustomerMatch returns
            /// false when the contract has no Customer, which guards the later contract.Customer.Id
            /// read.
            /// </summary>
            public bool IsDetailContractMatch(Contract p) { return m.Contract != null && p.Id == m.Contract.Id; }
            public bool IsContractCustomerMatch(Customer c) { return ContractModel.Customer != null && c.Id == ContractModel.Customer.Id; }
            public bool IsSignPersonMatch(User u) { return u.Id == ContractModel.MySignPersion; }
        }

        private sealed partial class ContractMsgCollector
        {
            public DateTime beginTime;
            public DateTime endTime;
            /// <summary>
            /// Output list; each AddContractDetailMsg call appends exactly one row to it.
            /// </summary>
            public List<ProductMsgList> pMsglist;
            public List<long> pids;
            public List<long> uids;
            public List<long> cids;
            public List<Contract> plist;
            public List<Customer> clist;
            public List<User> ulist;
            public List<long> dids;
            public List<DocumentaryOffer> dlist;
            public long? productId;

            public void AddContractDetailMsg(ContractDetails m)
            {
                ContractDetailScope scope = new ContractDetailScope();
                scope.collector = this;
                scope.m = m;

                ProductMsgList msg = new ProductMsgList();
                // DataTimeSort keeps the full DateTime, while DataTimes and Times hold the same
                // value formatted with two different format strings.
                msg.DataTimeSort = Convert.ToDateTime(m.AddTime);
                msg.DataTimes = Convert.ToDateTime(m.AddTime).ToString(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(51744));
                msg.Times = Convert.ToDateTime(m.AddTime).ToString(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(17096));
                msg.Type = e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(80372);

                // If several contracts match the detail, only the first is used; with no match,
                // the row keeps only its time and type fields.
                scope.ContractModel = plist.Where(scope.IsDetailContractMatch).FirstOrDefault();
                if (scope.ContractModel != null)
                {
                    Contract contract = (Contract)scope.ContractModel;
                    msg.Contract = contract.ContractName;
                    msg.ContractId = contract.Id.ToString();

                    Customer cus = clist.Where(scope.IsContractCustomerMatch).FirstOrDefault();
                    if (cus != null)
                    {
                        // contract.Customer is non-null here because IsContractCustomerMatch
                        // matches only when it is set.
                        msg.CustomerId = contract.Customer.Id.ToString();
                        msg.Customer = cus.Name;
                    }

                    User us = ulist.Where(scope.IsSignPersonMatch).FirstOrDefault();
                    if (us != null)
                    {
                        msg.UserName = us.FullName;
                        msg.UserId = us.Id.ToString();
                    }
                }

                // The row is added whether or not its contract, customer or user was found.
                pMsglist.Add(msg);
            }
        }
    }
}
