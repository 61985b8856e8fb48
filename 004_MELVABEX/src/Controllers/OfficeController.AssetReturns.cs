/*
 * Helpers for fixed-asset returns. Choosing assets marks each matched asset state 2 and saves its
 * return item, stamped with the bill number, form fields, time and user. Receiving them sets each
 * return item to state 2, frees its asset (state 0, no user, the return's address) and logs a flow
 * record. Items are matched to assets by Id within alist. The examine hook adds the user's
 * return-approval flag to parsed output.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using MELVABEX.Models;
using NPOI.XSSF.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Ionic.Zip;

namespace MELVABEX.Controllers
{
    public partial class OfficeController : BaseController
    {
        /// <summary>
        /// 退库用品
        /// </summary>
        private void AssetsCallBackChooseAsset(string BillNo, FixedAssetsReturn model, List<FixedAssets> alist, List<FixedAssetsReturn> items, DateTime dt, MemberShip user, ICBCRMQueryFactory factory)
        {
            foreach (var m in items)
            {
                // Items whose asset is not in alist are skipped, so no return record is saved for
                // them.
                var a = alist.Find(am => am.Id == m.Assets.Id);

                if (a != null)
                {
                    a.Repository = factory.Repository;
                    a.State = 2;
                    a.Update();

                    m.Repository = factory.Repository;
                    // Swaps the posted asset for the loaded instance from alist.
                    m.Assets = a;
                    m.BillNo = BillNo;
                    m.ReMark = model.ReMark;
                    m.Address = model.Address;
                    m.ReturnTime = model.ReturnTime;
                    m.State = 0;
                    m.AddTime = dt;
                    m.AddBy = user.Current;
                    m.Save();
                }
            }
        }

        /// <summary>
        /// Appends to the caller's list without deduplicating, so two items for asset 7 give [7,
        /// 7].
        /// </summary>
        private void AssetsCallBackCollectAssetIds(List<FixedAssetsReturn> items, List<long> aids)
        {
            foreach (var m in items)
            {
                aids.Add(m.Assets.Id);
            }
        }

        private void AssetsCallBackGetAsset(List<FixedAssetsReturn> items, List<FixedAssets> alist, ICBCRMQueryFactory factory)
        {
            foreach (var m in items)
            {
                // The return item is marked state 2 even if its asset is not found in alist.
                m.Repository = factory.Repository;
                m.State = 2;
                m.Update();

                var a = alist.Find(am => am.Id == m.Assets.Id);

                if (a != null)
                {
                    a.Repository = factory.Repository;
                    a.UsesBy = null;
                    a.UsesTime = null;
                    a.State = 0;
                    a.Address = m.Address;
                    a.Update();

                    FixedAssetsFlow flow = new FixedAssetsFlow();
                    flow.Repository = factory.Repository;
                    flow.Assets = a;
                    flow.AddBy = m.AddBy;
                    // Stamped with the current clock rather than a passed time; AddBy is copied
                    // from the return's creator.
                    flow.AddTime = DateTime.Now;
                    flow.BusinessType = Resource.GetAssetsCallBackGet;
                    flow.Save();
                }
            }
        }

        /// <summary>
        /// 验证审批权限
        /// </summary>
        private void BeforeAssetsCallBackExamine(SysActionResult ret, MemberShip user)
        {
            ret.OnParseEntity += (sender, args) =>
                {
                    // Only the FixedAssetsReturn property is replaced; other properties pass
                    // through unchanged.
                    if ((args.PropName == Resource.FixedAssetsReturn))
                    {
                        args.Entity = new
                        {
                            @checked = user.HasAuthorize(0, 0, AuthCheckBehavior.Return)
                        };
                    }
                };

            ret.OnParseProp += OnParseUser("AddBy");
        }
    }
}
