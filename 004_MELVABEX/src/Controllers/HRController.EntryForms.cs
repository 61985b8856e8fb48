/*
 * Two MVC actions build SysActionResult payloads for HR forms: the entry form loads users and
 * groups not in the recycle bin, and the post form loads posts and users the same way. Each action
 * then registers handlers that the result raises while serializing. The property handler replaces
 * stored id values with display names looked up in the lists loaded up front. The entity handler
 * appends extra flags to the JSON object.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using Spring.Data.NHibernate;
using Newtonsoft.Json;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;
namespace MELVABEX.Controllers
{
    public partial class HRController : BaseController
    {
        /// <summary>
        /// 显示入职表单
        /// </summary>
        /// <returns></returns>
        public ActionResult showFormEntry(ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            SysActionResult ret = new SysActionResult();
            // ToList runs the query once. The handlers below capture these lists, so each id
            // lookup filters in memory and issues no further query per property.
            var user = factory.Create<User>().Where(u => u.InRecycleBin == false).ToList();
            var depart = factory.Create<Group>().Where(g => g.InRecycleBin == false).ToList();
            ret.Data = new
            {
                success = true,
                user = user,
                depart = depart
            };
            // Each matched case adds its own value to the JSON object and returns. Only "hidden"
            // sets Handled instead. Any other property name falls through and nothing is added.
            ret.OnParseProp += (sender, args) =>
            {
                switch (args.PropName)
                {
                    case "userhander":  //客户上级
                        {
                            string fullName = "";
                            // A null or empty value skips parsing and yields an empty name. Any
                            // other value must be numeric text, or long.Parse throws.
                            if (args.Val != null && args.Val.ToString() != "")
                            {
                                // For example, Val "15" gives the FullName of the user with Id 15.
                                // An id that is not in the list leaves fullName as "".
                                var userqd = user.Where(w => w.Id == long.Parse(args.Val.ToString())).FirstOrDefault();
                                if (userqd != null)
                                    fullName = userqd.FullName;
                            }
                            // The name is written under the same key as the source property, so
                            // the client receives text in place of the id.
                            args.JObject.Add("userhander", (JToken)fullName);
                        }
                        return;
                    case "depart":  //归属部门
                        {
                            string departName = "";
                            if (args.Val != null && args.Val.ToString() != "")
                            {
                                var qudaoD = depart.Where(w => w.Id == long.Parse(args.Val.ToString())).FirstOrDefault();
                                if (qudaoD != null)
                                    departName = qudaoD.Name;
                            }
                            args.JObject.Add("depart", (JToken)departName);
                        }
                        return;
                    case "hidden":
                        args.Handled = true;
                        break;
                }
            };
            // Flags are added only when the entity property is "employ" or "salary". Both branches
            // include "salary-manager", checked against SalaryManage.
            ret.OnParseEntity += (sender, args) =>
            {
                if (args.PropName.Equals("employ"))
                {
                    // Each flag comes from HasAuthorize with target 0L and
                    // AuthCheckBehavior.Return.
                    args.JObject.Add("basic-employ", (JToken)memberShip.HasAuthorize((long)AuthorizationCode.EmployConfig, 0L,
                        AuthCheckBehavior.Return));  //入职表单权限
                    args.JObject.Add("salary-manager", (JToken)memberShip.HasAuthorize((long)AuthorizationCode.SalaryManage, 0L,
                        AuthCheckBehavior.Return));  //薪酬方案权限
                }
                if (args.PropName.Equals("salary"))
                {
                    args.JObject.Add("salary-admin", (JToken)memberShip.HasAuthorize((long)AuthorizationCode.SalaryAdmin, 0L,
                        AuthCheckBehavior.Return));  //薪酬方案权限
                    args.JObject.Add("salary-manager", (JToken)memberShip.HasAuthorize((long)AuthorizationCode.SalaryManage, 0L,
                        AuthCheckBehavior.Return));  //薪酬方案权限
                }
            };
            return ret;
        }

        /// <summary>
        /// 展示添加职位表单
        /// </summary>
        /// <returns></returns>
        public ActionResult showFormPostFill(ICBCRMQueryFactory factory)
        {
            SysActionResult ret = new SysActionResult();
            // These posts are the lookup source for the "positionId" names below.
            var post = factory.Create<Post>().Where(p => p.InRecycleBin == false).ToList();
            var users = factory.Create<User>().Where(u => u.InRecycleBin == false).ToList();
            ret.Data = new
            {
                success = true,
                posts = post,
                used = users
            };
            // "positionId" maps a post id to that post's Name. An empty value or an unknown id
            // gives "".
            ret.OnParseProp += (sender, args) =>
            {
                switch (args.PropName)
                {
                    case "positionId":   //归属
                        {
                            string postName = "";
                            if (args.Val != null && args.Val.ToString() != "")
                            {
                                var depart = post.Where(w => w.Id == long.Parse(args.Val.ToString())).FirstOrDefault();
                                if (depart != null)
                                    postName = depart.Name;
                            }
                            args.JObject.Add("positionId", (JToken)postName);
                        }
                        return;
                    case "hidden":
                        args.Handled = true;
                        break;
                }
            };
            // This handler checks no name, so every entity parsed receives "success": true.
            ret.OnParseEntity += (sender, args) =>
            {
                args.JObject.Add("success", (JToken)true);
            };
            return ret;
        }
    }
}
