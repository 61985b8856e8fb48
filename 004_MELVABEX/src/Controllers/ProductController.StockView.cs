/*
 * Controller actions answer product stock queries with JSON built by ToJson. GetProductStorageView
 * checks a permission, then loads storages, their spaces and the product's stock totals into
 * memory, and sums inventory per space and per storage. ProductStorageOutList loads in/out records
 * for one bill and type, and hands the full storage and space lists to the view through ViewBag in
 * the ToJson callback. ProductStorageOtherInList checks either of two permissions, pages a bill's
 * in/out records and resolves each record's storage and space names from lookup lists.
 */
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.LinqToHqlProvider;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 产品库存
    /// </summary>
    public partial class ProductController : BaseController
    {
        #region 查看产品库存情况产品库存

        /// <summary>
        /// 查看产品库存情况产品库存
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        /// <summary>Stand-in for the message table: the message's id as text.</summary>
        private static string T(string id)
        {
            // The id comes back unchanged, so every message passed to ToJson is the message id
            // text itself.
            return id;
        }

        [SysLogFilter("产品详情-查看产品库存情况", 0)]
        public ActionResult GetProductStorageView(ICBCRMQueryFactory factory, MemberShip memberShip, long? productId)
        {
            // Without permission 5080000 the action returns a failure JSON before any query runs.
            if (!memberShip.HasAuthorize(5080000, 0, AuthCheckBehavior.Return))
            {
                return ToJson(false, T("N0801028"), T("N0801009"));
            }
            // All three lists are materialised here, so the matching below runs as in-memory LINQ
            // rather than as further queries.
            List<Storage> ls = factory.Create<Storage>().Where(a => a.InRecycleBin == false).ToList();
            List<StorageSpace> lss = factory.Create<StorageSpace>().Where(a => a.InRecycleBin == false).ToList();
            List<StorageTotal> lst = factory.Create<StorageTotal>().Where(a => a.ProductId == productId).ToList();
            List<StorageList> lstor = new List<StorageList>();
            foreach (var item in ls)
            {
                // Accumulates inventory across every space of the current storage, giving the
                // storage-level total.
                int numder = 0;
                StorageList storlist = new StorageList();
                storlist.Id = item.Id;
                storlist.Name = item.Name;
                storlist.MultipleSpace = item.MultipleSpace;
                List<SpaceList> sslist = new List<SpaceList>();
                var stor = lss.Where(a => a.StorageId == item.Id).ToList();
                foreach (StorageSpace ss in stor)
                {
                    SpaceList ssl = new SpaceList();
                    ssl.Id = ss.Id;
                    ssl.Name = ss.Name;
                    // Starting at zero means a space with no stock totals still appears in the
                    // list with a count of 0.
                    ssl.Numder = 0;
                    var stori = lst.Where(a => a.SpaceId == ss.Id).ToList();
                    if (stori.Count > 0)
                    {
                        foreach (StorageTotal sto in stori)
                        {
                            // Each total adds to both the storage sum and the space's own count;
                            // for example, two spaces holding 3 and 5 give space counts 3 and 5
                            // and a storage count of 8.
                            numder += Convert.ToInt32(sto.Inventory);
                            ssl.Numder += Convert.ToInt32(sto.Inventory);
                        }
                    }
                    sslist.Add(ssl);
                }
                // The per-space breakdown is attached only for multi-space storages, but the
                // storage total at the next step includes every space either way.
                if (storlist.MultipleSpace)
                {
                    storlist.SpaceLists = sslist;
                }
                storlist.Numder = numder;
                lstor.Add(storlist);
            }
            // The callback is empty, so this action sets no ViewBag values.
            return ToJson(true, "", T("N0801009"), lstor,
                rd => { });
        }

        #endregion 查看产品库存情况产品库存

        #region 出入库明细

        /// <summary>
        /// 出入库明细
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult ProductStorageOutList(ICBCRMQueryFactory factory, MemberShip memberShip, long billId, string type)
        {
            // Records must match both the bill id and the type string.
            List<StorageOutAndIn> lst = factory.Create<StorageOutAndIn>(false, null).Where(a => a.BillId == billId && a.Type == type).ToList();

            // Storages and spaces are loaded whole and passed on, so the view can look up names
            // for any record's StorageId or SpaceId.
            List<Storage> ls = factory.Create<Storage>(false, null).ToList();

            List<StorageSpace> lss = factory.Create<StorageSpace>(false, null).ToList();

            // The records are the JSON data, while the bill id, type and lookup lists reach the
            // view only through ViewBag in this callback.
            return ToJson(true, "", T("N0801009"), lst, rd =>
            {
                ViewBag.billId = billId;
                ViewBag.type = type;
                ViewBag.Storages = ls;
                ViewBag.spaces = lss;
            });
        }

        #endregion 出入库明细

        #region 查看其它出入库

        /// <summary>
        /// 查看其它出入库明细
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("查看其它出入库明细", 0)]
        public ActionResult ProductStorageOtherInList(ICBCRMQueryFactory factory, MemberShip memberShip, long? id, int pageSize = 20, int pageIndex = 1)
        {
            // Access needs either permission 5066000 or 5067000; only lacking both returns the
            // failure.
            if (!memberShip.HasAuthorize(5066000, 0, AuthCheckBehavior.Return) && !memberShip.HasAuthorize(5067000, 0, AuthCheckBehavior.Return))
            {
                return ToJson(false, T("N0801028"), T("N0801009"));
            }
            if (id != null)
            {
                id = long.Parse(id.ToString());
                List<Storage> ls = factory.Create<Storage>().Where(a => a.InRecycleBin == false).ToList();
                var l = factory.Create<StorageOutAndIn>().Where(a => a.InRecycleBin == false).Where(a => a.BillId == id);
                // pageIndex starts at 1 and pageSize defaults to 20.
                var pager = l.ToPagers(pageIndex, pageSize);
                List<StorageSpace> lss = new List<StorageSpace>();
                var spaces = factory.Create<StorageSpace>().Where(a => a.InRecycleBin == false);
                // Spaces are loaded only for the storage of the first record on the page; for
                // example, a record from another storage whose space is not in that list gets an
                // empty SpaceName.
                if (pager.Source.Count() > 0)
                {
                    var stid = pager.Source.First().StorageId;
                    lss = spaces.Where(a => a.StorageId == stid).ToList();
                }
                List<object> dyn = new List<object>();
                foreach (var item in pager.Source)
                {
                    // An unmatched StorageId leaves the warehouse name empty rather than failing.
                    string st = "";
                    var s = ls.Find(a => a.Id == item.StorageId);
                    if (s != null)
                    {
                        st = s.Name;
                    }
                    string sp = "";
                    if (lss.Count > 0)
                    {
                        var k = lss.Find(a => a.Id == item.SpaceId);
                        if (k != null) { sp = k.Name; }
                    }
                    dyn.Add(new
                    {
                        BillNo = item.BillNo,
                        //来往单位ID
                        SupplyId = item.SupplyId,
                        //来往单位
                        SupplyName = item.SupplyName,
                        //存放库区
                        SpaceName = sp,
                        //产品名称
                        ProductName = item.ProductName,
                        //产品规格
                        Standard = item.Standard,
                        //产品数量
                        Number = item.Number,
                        //单位
                        Units = item.Units,
                        //售价
                        Price = item.Price,
                        //优惠金额
                        DiscountMoney = item.DiscountMoney,
                        //税额
                        TaxMoney = item.TaxMoney,
                        //金额
                        TotalMony = item.TotalMony,
                        //仓库
                        FullName = st,
                        //操作时间
                        ActionTime = item.ActionTime,
                        //操作人
                        AddBy = item.AddBy.FullName,
                    });
                }
                // total counts every matching record across all pages, while rows holds only the
                // current page.
                var r = new { total = pager.RecordTotal, rows = dyn };
                return ToJson(true, "", T("N0801009"), r);
            }
            else
            {
                // With no id the action still reports success, but sends no data.
                return ToJson(true, "", T("N0801009"));
            }
        }

        #endregion 查看其它出入库
    }
}
