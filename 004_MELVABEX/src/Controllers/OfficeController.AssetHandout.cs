/*
 * Shapes asset handout data for output and saving. Assets_OnDataBinding writes trimmed JSON
 * objects for the User, AssignBy and Assets properties in place of the full entities. BindAssetUse
 * and CollectAssetId build per-record actions over FixedAssetsUses items. The first saves each
 * record against its loaded asset; the second gathers the asset ids.
 */
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using MELVABEX.Utils;
using Brivenex.QDF.IDAL;
using Brivenex.QDF.LinqToHqlProvider;
using NHibernate;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using System.Data.OleDb;
using Newtonsoft.Json;
using Brivenex.QDF.Core;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    public partial class OfficeController : BaseController
    {
        private static void Assets_OnDataBinding(object sender, MELVABEX.Utils.ParsePropEventArgs args)
        {
            var dto = args.JObject;

            // Each matched name sets Handled even when the value is null or of another type, so
            // such a property is left out of the JSON entirely.
            if (args.PropName.Equals("User"))
            {
                var user = args.Val as User;
                if (user != null)
                {
                    var userObj = new JObject();
                    userObj.Add("FullName", user.FullName);
                    userObj.Add("Id", user.Id);
                    // A user without a group gets an empty string rather than a null Group field.
                    userObj.Add("Group", user.Group != null ? user.Group.Name : "");
                    dto.Add(args.PropName, userObj);
                }
                args.Handled = true;
            }

            if (args.PropName.Equals("AssignBy"))
            {
                var assignBy = args.Val as User;
                if (assignBy != null)
                {
                    var assignObj = new JObject();
                    assignObj.Add("FullName", assignBy.FullName);
                    assignObj.Add("Id", assignBy.Id);
                    dto.Add(args.PropName, assignObj);
                }
                args.Handled = true;
            }

            if (args.PropName.Equals("Assets"))
            {
                var model = args.Val as FixedAssets;
                if (model != null)
                {
                    var assetsObj = new JObject();
                    assetsObj.Add("Name", model.Name);
                    assetsObj.Add("AssetsNo", model.AssetsNo);
                    assetsObj.Add("Specification", model.Specification);

                    var typeObj = new JObject();
                    // Assumes model.Type and model.Type.Parent are both set; either being null
                    // throws here.
                    typeObj.Add("Name", model.Type.Name);
                    var parentObj = new JObject();
                    parentObj.Add("Name", model.Type.Parent.Name);
                    typeObj.Add("Parent", parentObj);
                    assetsObj.Add("Type", typeObj);

                    dto.Add(args.PropName, assetsObj);
                }
                args.Handled = true;
            }
        }

        /// <summary>
        /// The returned closure captures one bill number, time, assigner and form model, so every
        /// record processed in one call shares those values.
        /// </summary>
        private static Action<FixedAssetsUses> BindAssetUse(ICBCRMQueryFactory factory, List<FixedAssets> alist, FixedAssetsUses model, User assignBy, string billNo, DateTime dt, MemberShip user)
        {
            return m =>
            {
                // A record whose asset id is not in alist is skipped: neither the asset nor the
                // record is saved.
                var assets = alist.Find(am => am.Id == m.Assets.Id);
                if (assets == null)
                {
                    return;
                }

                assets.Repository = factory.Repository;
                assets.State = 1;
                assets.Update();

                m.Repository = factory.Repository;
                // Swaps in the loaded asset from alist so the saved record references that entity,
                // not the posted stub.
                m.Assets = assets;
                m.BillNo = billNo;
                // Remark, address and use time come from the shared model, not from each record.
                m.ReMark = model.ReMark;
                m.Address = model.Address;
                m.UsesTime = model.UsesTime;
                m.State = 0;
                m.AssignBy = assignBy;
                m.AddTime = dt;
                m.AddBy = user.Current;
                m.Save(null);
            };
        }

        private static Action<FixedAssetsUses> CollectAssetId(List<long> aids)
        {
            // Adds every record's asset id, duplicates included; m.Assets must not be null.
            return m => aids.Add(m.Assets.Id);
        }
    }
}
