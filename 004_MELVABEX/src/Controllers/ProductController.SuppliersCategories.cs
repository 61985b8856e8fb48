/*
 * Two controller actions load one entity each, a Product or a Category, by the "id" request value
 * and return it in a SysActionResult. Before the data is set, each action registers handlers on
 * that result that add the current member's permission flags to the JSON and replace the creator
 * and updater users with small objects. The helpers around them reset a Category's parent, move it
 * to the recycle bin or split a comma list, and each of those Category helpers submits its change
 * at once.
 */
using Brivenex.QDF.Core;
using Brivenex.QDF.LinqToHqlProvider;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    public partial class ProductController : BaseController
    {
        #region 供应商
        [HttpPost]
        public ActionResult GetSupplier()
        {
            SysActionResult ret = new SysActionResult();
            // The identity is captured once here, and both handlers use it for every permission
            // check on this request.
            MemberShip memberShip = MELVABEXSessionManager.Identity(null);
            ret.OnParseEntity += new EventHandler<ParseEntityEventArgs>(delegate(object sender, ParseEntityEventArgs args)
            {
                if (args.PropName == "Id")
                {
                    args.JObject.Add("view", memberShip.HasAuthorize(5061002, 0, AuthCheckBehavior.Return));
                }
                else if (args.PropName == "Edit")
                {
                    Storage storage = args.Entity as Storage;
                    // The edit and see flags are added only when the parsed entity is a Storage;
                    // other entities get no flags from this branch.
                    if (storage != null)
                    {
                        args.JObject.Add("edit", memberShip.HasAuthorize(5061003, 0, AuthCheckBehavior.Return));
                        args.JObject.Add("see", memberShip.HasAuthorize(5061004, 0, AuthCheckBehavior.Return));
                    }
                }
            });
            ret.OnParseProp += new EventHandler<ParsePropEventArgs>(delegate(object sender, ParsePropEventArgs args)
            {
                if (args.PropName == "CreateBy")
                {
                    User member = args.Val as User;
                    JObject jo = new JObject();
                    // A null user still produces an object, with Id and Name set to null, so the
                    // JSON keeps the same shape.
                    jo.Add("Id", member == null ? null : (JToken)(member.Id));
                    jo.Add("Name", member == null ? null : (JToken)(member.FullName));
                    args.JObject.Add("CreateBy", jo);
                    // Handled is set so the custom object stands in for the user.
                    args.Handled = true;
                }
                else if (args.PropName == "UpdateBy")
                {
                    User member = args.Val as User;
                    JObject jo = new JObject();
                    jo.Add("Id", member == null ? null : (JToken)(member.Id));
                    jo.Add("Name", member == null ? null : (JToken)(member.FullName));
                    args.JObject.Add("UpdateBy", jo);
                    args.Handled = true;
                }
            });
            ret.Result = true;
            // Convert.ToInt64 turns a missing id into 0 and throws FormatException on text that is
            // not a number. FirstOrDefault leaves Data null when no Product matches.
            ret.Data = this.GetProductById(Convert.ToInt64(Request["id"]));
            return ret;
        }

        void SetInRecycle(MELVABEX.Utils.ICBCRMQueryFactory factory, Category m)
        {
            m.InRecycleBin = true;
            factory.Repository.Update(m);
            // Submitting here commits each Category on its own, so a caller looping over several
            // gets one commit per item.
            factory.Repository.SubmitChange();
        }

        public void Dbable(MELVABEX.Utils.ICBCRMQueryFactory factory, Category m, Category cmodel, long targetId)
        {
            m.ParentId = targetId;
            // Both the ParentId and the Parent reference are set so that the key and the
            // navigation agree; the caller must pass a cmodel whose Id equals targetId.
            m.Parent = cmodel;
            factory.Repository.Update(m);
            factory.Repository.SubmitChange();
        }

        void AddSuplier(List<string> arrSuplier, string m)
        {
            // No trimming or filtering is done, so "a,,b" adds three entries, one of them empty,
            // and a null m throws.
            arrSuplier.AddRange(m.Split(','));
        }

        private Product GetProductById(long id)
        {
            return MELVABEXAppContext.GetQueryFactory().Query<Product>().Where(p => p.Id == id).FirstOrDefault();
        }

        private Category GetCateById(long id)
        {
            return MELVABEXAppContext.GetQueryFactory().Query<Category>().Where(c => c.Id == id).FirstOrDefault();
        }

        #endregion
        #region 产品管理
        public ActionResult GetCategory()
        {
            SysActionResult ret = new SysActionResult();
            MemberShip curr = MELVABEXSessionManager.Identity(null);
            ret.OnParseEntity += new EventHandler<ParseEntityEventArgs>(delegate(object sender, ParseEntityEventArgs args)
            {
                if (args.PropName == "Id")
                {
                    args.JObject.Add("view", curr.HasAuthorize(5020002, 0, AuthCheckBehavior.Return));
                    args.JObject.Add("see", curr.HasAuthorize(5020004, 0, AuthCheckBehavior.Return));
                }
                else if (args.PropName == "Edit")
                {
                    args.JObject.Add("edit", curr.HasAuthorize(5020003, 0, AuthCheckBehavior.Return));
                    args.JObject.Add("see", curr.HasAuthorize(5020004, 0, AuthCheckBehavior.Return));
                }
            });
            ret.OnParseProp += new EventHandler<ParsePropEventArgs>(delegate(object sender, ParsePropEventArgs args)
            {
                if (args.PropName == "CreateBy")
                {
                    User member = args.Val as User;
                    // Unlike GetSupplier, a null creator adds nothing, but Handled is still set,
                    // so CreateBy is left out of the JSON.
                    if (member != null)
                    {
                        JObject jo = new JObject();
                        jo.Add("UserName", member.UserName);
                        jo.Add("Name", member.FullName);
                        jo.Add("Id", member.Id);
                        args.JObject.Add(args.PropName, jo);
                    }
                    args.Handled = true;
                }
            });
            ret.Result = true;
            ret.Data = this.GetCateById(Convert.ToInt64(Request["id"]));
            return ret;
        }

        #endregion
    }
}
