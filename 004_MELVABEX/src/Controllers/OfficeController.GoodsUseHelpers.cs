/*
 * Records goods usage and adds permission flags to fixed-asset results. SaveGoodsUses stamps a
 * usage record with bill number, remark, time and the current user, saves it, then deducts its
 * Number from the matching Goods in the loaded list. MarkGoodsUsed sets the record's state and use
 * time, then updates it. AttachAssetsParsers hooks a result's parse events so each asset entity
 * gets permission flags for the given user. The small list helpers collect goods numbers and type
 * ids, and test whether a record's goods number is absent from a loaded list.
 */
#region

using System;
using System.Collections.Generic;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.Core;
using Newtonsoft.Json.Linq;
using NHibernate.Criterion;
using FixedAssetsType = MELVABEX.Models.Entity.FixedAssetsType;

#endregion

namespace MELVABEX.Controllers
{
    public partial class OfficeController : BaseController
    {

        private static void AddGoodsNo(List<string> nos, GoodsUses m)
        {
            nos.Add(m.GoodsNo);
        }

        private static bool IsGoodsMissing(List<Goods> glist, GoodsUses m)
        {
            // True when no loaded goods shares the record's GoodsNo, so an empty list makes every
            // record missing.
            return !glist.Exists(gm => gm.GoodsNo == m.GoodsNo);
        }

        private static void SaveGoodsUses(GoodsUses m, List<Goods> glist, string billNo, string reMark,
            DateTime? addTime, MemberShip user, ICBCRMQueryFactory factory)
        {
            m.Repository = factory.Repository;
            m.BillNo = billNo;
            m.ReMark = reMark;
            m.AddTime = addTime;
            m.AddBy = user.Current;
            m.Save(null);
            foreach (var goods in glist)
            {
                if (goods.GoodsNo == m.GoodsNo)
                {
                    goods.Repository = factory.Repository;
                    // Stock drops by the used Number, so 10 in stock with Number 3 leaves 7; the
                    // break limits this to the first matching goods.
                    goods.InventoryQuantity = goods.InventoryQuantity - m.Number;
                    goods.Update();
                    break;
                }
            }
        }

        private static void MarkGoodsUsed(ICBCRMQueryFactory factory, GoodsUses m)
        {
            m.Repository = factory.Repository;
            m.State = 2;
            m.UsesTime = DateTime.Now;
            m.Update();
        }

        private static void AddTypeId(List<long> typeids, FixedAssetsType m)
        {
            typeids.Add(m.Id);
        }

        private void AttachAssetsParsers(SysActionResult ret, MemberShip user)
        {
            // The lambda captures user, letting the static parser check that user's rights for
            // each parsed entity.
            ret.OnParseEntity += (sender, args) => ParseAssetsEntity(user, sender, args);
            ret.OnParseProp += ParseAssetsProp;
        }

        /// <summary>
        /// 资产权限解析
        /// </summary>
        /// <param name="user"></param>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private static void ParseAssetsEntity(MemberShip user, object sender, ParseEntityEventArgs args)
        {
            var entity = args.Entity as FixedAssets;
            // All three flags come from the same check, with zero ids for both arguments.
            if (args.PropName == "Auth")
            {
                args.JObject.Add("canAdd", user.HasAuthorize(0L, 0L, AuthCheckBehavior.Return));
                args.JObject.Add("canEdit", user.HasAuthorize(0L, 0L, AuthCheckBehavior.Return));
                args.JObject.Add("canDelete", user.HasAuthorize(0L, 0L, AuthCheckBehavior.Return));
            }
            // Edit rights are checked against the asset's type id, and this step is skipped when
            // the entity is not a FixedAssets.
            if (args.PropName == "TypeAuth" && entity != null)
            {
                args.JObject.Add("canEdit", user.HasAuthorize(0L, entity.Type.Id, AuthCheckBehavior.Return));
            }
        }
    }
}
