/*
 * Builds and removes repair bills for fixed assets. SaveRepairs loads the chosen assets, sets each
 * one to state 4, saves one repair record and one flow record per asset, and commits them all in a
 * single SubmitChange. DeleteRepairs deletes repair records and sets their assets back to state 0.
 * GetRepairs returns one repair together with a flat summary of its asset. Save_OnPropChange turns
 * the InCharge and Equipment properties into nested JSON objects. The nested E class supplies a
 * name/value pair as a binary expression.
 */
using System.Web.Mvc;
using Brivenex.QDF.IDAL;
using System;
using System.Collections.Generic;
using MELVABEX.Models.Entity;
using System.Linq;
using System.Data.SqlClient;
using Brivenex.QDF.LinqToHqlProvider;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using NHibernate;
using NHibernate.Context;
using MELVABEX.Utils;
using MELVABEX.Controllers;
using System.Runtime.Serialization.Json;
using System.Net.Http;
using System.Net.Http.Headers;
namespace MELVABEX.Controllers
{
    public partial class OfficeController : BaseController
    {
        /// <summary>
        /// Writes only the chosen fields of a related entity instead of the whole object graph.
        /// Handled is set even when the value is null or of the wrong type, so that property then
        /// adds nothing to the JSON.
        /// </summary>
        private void Save_OnPropChange(object sender, ParsePropEventArgs args)
        {
            if (args.PropName.Equals("InCharge"))
            {
                var user = args.Val as User;

                if (user != null)
                {
                    var jobj = new JObject();

                    jobj.Add("Contact", user.FullName);
                    jobj.Add("ContractId", user.Id);
                    jobj.Add("INChargeDept", user.Group != null ? user.Group.Name : "");

                    args.JObject.Add(args.PropName, jobj);
                }

                args.Handled = true;
            }

            if (args.PropName.Equals("Equipment"))
            {
                var fixedassets = args.Val as FixedAssets;

                if (fixedassets != null)
                {
                    var jobj = new JObject();

                    jobj.Add("Name", fixedassets.Name);
                    jobj.Add("AssetsNo", fixedassets.AssetsNo);
                    jobj.Add("Specification", fixedassets.Specification);

                    var type = new JObject();

                    // Needs both Type and Type.Parent to be non-null, because both are read here
                    // without a check.
                    type.Add("Name", fixedassets.Type.Name);

                    var parent = new JObject();
                    parent.Add("Name", fixedassets.Type.Parent.Name);

                    type.Add("Parent", parent);
                    jobj.Add("Type", type);

                    args.JObject.Add(args.PropName, jobj);
                }

                args.Handled = true;
            }
        }

        /// <summary>
        /// When aids is null or matches nothing, no record is written, but a bill number is still
        /// returned.
        /// </summary>
        public ActionResult SaveRepairs(MemberShip memberShip, ICBCRMQueryFactory queryFactory, FixedAssetsRepairs model, List<long> aids = null)
        {
            var user = memberShip;

            var factory = queryFactory;

            var alist = new List<FixedAssets>();
            if (aids != null)
            {
                alist = factory.Query<FixedAssets>().Where(a => a.Id.In(aids)).ToList();
            }

            var AddTime = DateTime.Now;
            // The bill number is "FARC" followed by 14 digits running from year to second. Two
            // saves in the same second therefore share one bill number.
            var BillNo = "FARC" + AddTime.ToString("yyyyMMddHHmmss");

            var list = new List<FixedAssetsRepairs>();
            foreach (var assets in alist)
            {
                list.Add(new FixedAssetsRepairs { Assets = assets });
            }

            // Every record in list is built from alist, so the lookup gets back the loaded asset
            // that the record points at.
            list.ForEach(m =>
            {
                var a = alist.Find(am => am.Id == m.Assets.Id);

                if (a == null)
                {
                    return;
                }

                // Each entity must be given the factory's repository before Update or Save. The
                // changes only queue there until SubmitChange runs after the loop.
                a.Repository = factory.Repository;
                // State 4 marks the asset while it has an open repair, and DeleteRepairs sets it
                // back to 0.
                a.State = 4;
                a.Update();

                m.Repository = factory.Repository;
                m.Assets = a;
                m.BillNo = BillNo;
                m.InCharge = model.InCharge;
                m.Tel = model.Tel;
                m.Description = model.Description;
                m.ReMark = model.ReMark;
                m.EndTime = model.EndTime;
                m.State = 0;
                m.AddTime = AddTime;
                m.AddBy = user.Current;
                m.Save();

                var flow = new FixedAssetsFlow();

                flow.Repository = factory.Repository;
                flow.Assets = a;
                flow.AddBy = m.AddBy;
                // This takes its own timestamp, so it can differ slightly from the repair's
                // AddTime.
                flow.AddTime = DateTime.Now;
                // The flow entry is tagged with the repair business type, which gives the asset a
                // history line for each repair.
                flow.BusinessType = "维修";
                flow.Save();
            });
            // This one commit writes all asset updates, repairs and flows together.
            factory.Repository.SubmitChange();

            return Json(new { billno = BillNo }, JsonRequestBehavior.AllowGet);
        }

        public ActionResult GetRepairs(ICBCRMQueryFactory queryFactory, long id)
        {
            var factory = queryFactory;
            // If the id matches no row, indexing with [0] throws.
            var model = factory.Query<FixedAssetsRepairs>().Where(a => a.Id == id).ToList()[0];

            var aids = new List<long>();

            if (model.Assets != null)
            {
                aids.Add(model.Assets.Id);
            }

            // At most one asset id is queried here, so the list holds zero or one entries.
            var list = factory.Query<FixedAssets>().Where(e => e.Id.In(aids)).ToList();
            
            var data = new JArray();

            foreach (var assets in list)
            {
                var jobj = new JObject();
                
                jobj.Add("Id", assets.Id);
                jobj.Add("AssetsNo", assets.AssetsNo);
                jobj.Add("Name", assets.Name);
                jobj.Add("Specification", assets.Specification);
                jobj.Add("Contact", assets.UsesBy == null ? "" : assets.UsesBy.FullName);
                // Empty strings stand in for a missing user or group, so the client always gets
                // both keys.
                jobj.Add("INChargeDept", assets.UsesBy == null || assets.UsesBy.Group == null ? "" : assets.UsesBy.Group.Name);

                data.Add(jobj);
            }

            // The JArray is converted to dictionaries, so the MVC Json serializer outputs plain
            // key/value objects.
            return Json(new { m = model, assets = data.ToObject<List<Dictionary<string, object>>>() }, JsonRequestBehavior.AllowGet);
        }

        public ActionResult DeleteRepairs(ICBCRMQueryFactory queryFactory, List<long> ids)
        {
            var factory = queryFactory;
            var list = factory.Query<FixedAssetsRepairs>().Where(d => d.Id.In(ids)).ToList();

            var aids = new List<long>();
            // This reads Assets.Id for every record, so each repair must have an asset.
            list.ForEach(m => aids.Add(m.Assets.Id));

            var alist = factory.Query<FixedAssets>().Where(a => a.Id.In(aids)).ToList();

            // Deletes and state resets are queued first and then committed together by
            // SubmitChange.
            foreach (var m in list)
            {
                m.Repository = factory.Repository;
                m.Delete();
            }

            alist.ForEach(assets =>
            {
                assets.Repository = factory.Repository;
                assets.State = 0;
                assets.Update();
            });
            factory.Repository.SubmitChange();

            return Json(new { }, JsonRequestBehavior.AllowGet);
        }


        /// <summary>
        /// Holds a name and a value so they can be used wherever an IBinaryExpression is expected,
        /// with Name as Operand1 and Value as Operand2.
        /// </summary>
        class E : IBinaryExpression
        {
            /// <summary>
            /// OP is a public field, so callers can change the operator that Op reports. The
            /// default is equality.
            /// </summary>
            public string OP = "=";

            private string n;
            public string Name
            {
                get { return n; }
                set { n = value; }
            }

            private string v;
            public string Value
            {
                get { return v; }
                set { v = value; }
            }

            #region IBinaryExpression 成员

            public string Op
            {
                get { return OP; }
            }

            public object Operand1
            {
                get { return n; }
            }

            public object Operand2
            {
                get { return v; }
            }
            #endregion
        }


    }
}
