/*
 * Handles fixed-asset use records and the shaping of return-query results. Call3 marks each use
 * record as state 2 and copies its user, use time and address onto the matching asset with state
 * 3. It then logs a "领用" flow entry, and all three writes go through the factory's repository.
 * ParseReturnResult attaches two handlers to a result. They add an authorization flag beside
 * BillNo and replace User and Assets with small JSON objects.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;

namespace MELVABEX.Controllers
{
    //固定资产服务
    public partial class OfficeController : BaseController
    {
        //领用回调
        void Call3(List<FixedAssetsUses> models, List<FixedAssets> alist, ICBCRMQueryFactory factory)
        {
            models.ForEach(m =>
            {
                // The repository is set before Update so the write goes through the factory's
                // repository.
                m.Repository = factory.Repository;
                //设置状态为领用
                m.State = 2;
                m.Update();

                // Find returns the first asset with a matching Id if there are duplicates.
                FixedAssets a = alist.Find(f => f.Id == m.Assets.Id);
                // This return skips only the current record. The use record is already updated,
                // but neither the asset nor a flow entry is written.
                if (a == null) return;
                a.Repository = factory.Repository;

                //更新资产状态
                a.UsesBy = m.AddBy;
                a.UsesTime = m.UsesTime;
                a.State = 3;
                a.Address = m.Address;

                a.Update();

                //插入记录
                FixedAssetsFlow model = new FixedAssetsFlow();
                model.Repository = factory.Repository;
                model.Assets = a;
                model.AddBy = m.AddBy;
                // The flow time is the current clock time, not the record's UsesTime.
                model.AddTime = DateTime.Now;
                //领用
                model.BusinessType = "领用";
                model.Save(null);
            });
        }

        //退库查询：结果转换
        void ParseReturnResult(SysActionResult ret, MemberShip user)
        {
            ret.OnParseEntity += (sender, args) =>
            {
                if (args.PropName == "BillNo")
                {
                    // The flag is added whenever the BillNo property is parsed, using 0L, 0L and
                    // the Return behavior.
                    args.JObject.Add("HasAuthorize", user.HasAuthorize(0L, 0L, AuthCheckBehavior.Return));
                }
            };
            ret.OnParseProp += (sender, args) =>
            {
                if (args.PropName.Equals("User"))
                {
                    User u = args.Val as User;
                    if (u != null)
                    {
                        JObject obj = new JObject();
                        obj.Add("FullName", u.FullName);
                        obj.Add("Id", u.Id);
                        // A user with no group gets an empty GroupName.
                        obj.Add("GroupName", u.Group != null ? u.Group.Name : "");
                        args.JObject.Add(args.PropName, obj);
                    }
                    // Set even when the value is not a User, in which case no User key is added
                    // here.
                    args.Handled = true;
                }
                if (args.PropName.Equals("Assets"))
                {
                    FixedAssets assets = args.Val as FixedAssets;
                    if (assets != null)
                    {
                        JObject obj = new JObject();
                        obj.Add("Name", assets.Name);
                        obj.Add("AssetsNo", assets.AssetsNo);
                        obj.Add("Specification", assets.Specification);
                        JObject type = new JObject();
                        // This requires assets.Type and Type.Parent to be non-null.
                        type.Add("Name", assets.Type.Name);
                        JObject parent = new JObject();
                        parent.Add("Name", assets.Type.Parent.Name);
                        type.Add("Parent", parent);
                        obj.Add("Type", type);
                        args.JObject.Add(args.PropName, obj);
                    }
                    args.Handled = true;
                }
            };
        }
    }
}
