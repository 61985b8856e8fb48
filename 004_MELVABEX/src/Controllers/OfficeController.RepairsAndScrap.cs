/*
 * Helper contexts for the office controller's fixed-asset repair, listing and scrap actions. The
 * caller fills each context's fields before calling its methods. Those fields include the query
 * factory, whose repository is given to every entity before it is written. They also include a
 * preloaded asset list that incoming records are matched against by id. The listing context hooks
 * two serialization events so that user and asset properties come out as small nested JSON
 * objects.
 */
using NPOI.HSSF.Model;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using System.Text.RegularExpressions;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;
using Brivenex.QDF.Core;

namespace MELVABEX.Controllers
{
    public partial class OfficeController : BaseController
    {
        private sealed partial class RepairsContext
        {
            public ICBCRMQueryFactory factory;
            public List<FixedAssets> alist;

            /// <summary>
            /// 修复
            /// </summary>
            /// <param name="m"></param>
            public void Repairs(FixedAssetsRepairs m)
            {
                // The repair record is marked state 1 and updated before the asset lookup, so it
                // is written even when its asset is not in the preloaded list.
                m.Repository = factory.Repository;
                m.State = 1;
                m.Update();
                FixedAssets a = alist.Find(a1 => a1.Id == m.Assets.Id);
                if (a != null)
                {
                    a.Repository = factory.Repository;
                    // An asset still assigned to a user returns to state 3; an unassigned one
                    // returns to state 0.
                    if (a.UsesBy != null)
                    {
                        a.State = 3;
                    }
                    else
                    {
                        a.State = 0;
                    }
                    a.Update();
                    // Logs a flow entry for the repaired asset, credited to whoever added the
                    // repair record and stamped with the current time.
                    FixedAssetsFlow tflow = new FixedAssetsFlow();
                    tflow.Repository = factory.Repository;
                    tflow.Assets = a;
                    tflow.AddBy = m.AddBy;
                    tflow.AddTime = DateTime.Now;
                    tflow.BusinessType = "str308794";
                    tflow.Save(null);
                }
            }
        }

        private sealed class AssetsListContext
        {
            public List<long> aids;
            public MemberShip user;
            public string billNo;
            public string name;
            public string assetsNo;
            public DateTime? addTime1;
            public DateTime? addTime2;

            /// <summary>
            /// Must be called on a result before it parses entities, otherwise neither handler
            /// below runs for it.
            /// </summary>
            public void AttachParsers(SysActionResult ret)
            {
                ret.OnParseEntity += ParseEntity;
                ret.OnParseProp += ParseProp;
            }

            public void ParseEntity(object sender, ParseEntityEventArgs args)
            {
                // Only for this one property name, the entity's JSON gets an extra flag holding
                // the result of the current user's authorization check.
                if (args.PropName == "str89878")
                {
                    args.JObject.Add("str20014", user.HasAuthorize(0L, 0L, AuthCheckBehavior.Return));
                }
            }

            private static void ParseProp(object sender, ParsePropEventArgs args)
            {
                if (args.PropName.Equals("str2854"))
                {
                    // The property is marked handled even when the value is not a User, in which
                    // case this handler adds nothing for it.
                    User u = args.Val as User;
                    if (u != null)
                    {
                        JObject jo = new JObject();
                        jo.Add("str2728", u.FullName);
                        jo.Add("str2658", u.Id);
                        jo.Add("str2680", u.Group != null ? u.Group.Name : "");
                        args.JObject.Add(args.PropName, jo);
                    }
                    args.Handled = true;
                }
                if (args.PropName.Equals("str115442"))
                {
                    FixedAssets fa = args.Val as FixedAssets;
                    if (fa != null)
                    {
                        // Builds the asset's name, number and specification, plus its type name
                        // with the parent type's name nested one level deeper.
                        JObject jo = new JObject();
                        jo.Add("str2646", fa.Name);
                        jo.Add("str115458", fa.AssetsNo);
                        jo.Add("str115478", fa.Specification);
                        JObject type = new JObject();
                        type.Add("str2646", fa.Type.Name);
                        JObject parent = new JObject();
                        parent.Add("str2646", fa.Type.Parent.Name);
                        type.Add("str2630", parent);
                        jo.Add("str33672", type);
                        args.JObject.Add(args.PropName, jo);
                    }
                    args.Handled = true;
                }
            }
        }

        private sealed partial class ScrapContext
        {
            public List<long> aids;
            public List<FixedAssets> alist;
            public DateTime AddTime;
            public int y;
            public int month;
            public int d;
            public string BillNo;
            public MemberShip user;
            public ICBCRMQueryFactory factory;
            public FixedAssetsScrap model;

            /// <summary>
            /// 报废
            /// </summary>
            /// <param name="m"></param>
            public void Scrap(FixedAssetsScrap m)
            {
                // A scrap record whose asset is not in the preloaded list is skipped without being
                // saved.
                FixedAssets a = alist.Find(a1 => a1.Id == m.Assets.Id);
                if (a == null)
                {
                    return;
                }
                m.Repository = factory.Repository;
                m.Assets = a;
                // Bill number, add time and adder come from the shared context and model, so all
                // records scrapped through one context share them. The department is taken from
                // the current user's group.
                m.BillNo = BillNo;
                m.AddBy = model.AddBy;
                m.State = 0;
                m.AddTime = AddTime;
                m.Dept = user.Current.Group;
                m.Save(null);
            }
        }
    }
}
