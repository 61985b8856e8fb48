/*
 * Two controller actions pass their work to Deal and attach handlers to the SysActionResult it
 * supplies, so entities and properties can be rewritten or extended as they go into JSON.
 * AddAssEffect turns stored user ids into full names looked up in the users collection.
 * APIListMessageTmplCategory adds permission flags to the raw entity and turns user and category
 * values into small id and name objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

using MELVABEX.Models.Entity;
using Newtonsoft.Json.Linq;
using ActiveUp.Net.Mail;
using Brivenex.QDF.LinqToHqlProvider;
using MELVABEX.Utils;
using MELVABEX.Models;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.HPSF;
using Common.Logging;

namespace MELVABEX.Controllers {
    public partial class ToolsController : BaseController {

        public ActionResult AddAssEffect() {
            return Deal(delegate (SysActionResult ret) {
                ret.OnParseProp += (object sender, ParsePropEventArgs args) => {
                    if (args.PropName.Equals("uids")) {
                        string userList = "";
                        if (args.Val != null && args.Val.ToString() != "") {
                            List<string> uList = new List<string>();
                            // A value containing an apostrophe is passed through unchanged as the
                            // display text, with no lookup.
                            if (args.Val.ToString().IndexOf("'") != -1) {
                                userList = args.Val.ToString();
                            } else if (users != null) {
                                // Ids are separated by semicolons. For "3;7", users with Id 3 and
                                // 7 give "Ann,Bob", joined by commas. The names follow the order
                                // of the users collection, not the order of the ids.
                                string[] ids = args.Val.ToString().Split(';');
                                foreach (User u in users) {
                                    if (System.Array.IndexOf(ids, u.Id.ToString()) > -1) {
                                        uList.Add((string)u.FullName);
                                    }
                                }
                                userList = string.Join(",", uList);
                            }
                        }
                        // The uList key is added whenever the property is uids. It holds an empty
                        // string when the value is null or empty, or when users is null.
                        args.JObject.Add("uList", userList);
                    }
                    if (args.PropName.Equals("uid")) {
                        string uIds = "";
                        if (args.Val != null && args.Val.ToString() != "") {
                            if (args.Val.ToString().IndexOf("'") != -1) {
                                uIds = args.Val.ToString();
                            } else {
                                long _uid;
                                // A numeric value is looked up by Id, and an id with no matching
                                // user leaves the name empty. Non-numeric text is kept as it is.
                                if (long.TryParse(args.Val.ToString(), out _uid)) {
                                    User user = users.Where(m => m.Id.Equals(_uid)).FirstOrDefault();
                                    if (user != null) {
                                        uIds = (string)user.FullName;
                                    }
                                } else {
                                    uIds = args.Val.ToString();
                                }
                            }
                        }
                        // The uName key is added for every uid property, including the
                        // empty-string cases.
                        args.JObject.Add("uName", uIds);
                    }
                };
            });
        }

        /// <summary>
        /// 消息模板类别列表
        /// </summary>
        /// <returns></returns>
        public ActionResult APIListMessageTmplCategory() {
            Dictionary<string, Newtonsoft.Json.Linq.JToken> bizData = GetJObject();
                return Deal(delegate (SysActionResult ret) {
                    ret.OnParseEntity += delegate (object sender, ParseEntityEventArgs args) {
                        if (args.PropName.Equals("raw")) {
                            // These three flags let the client decide which create, remove and
                            // modify controls to show for the list.
                            args.JObject.Add("canCreate", _memberShip.HasAuthorize(9904102L, 0L, AuthCheckBehavior.Return));
                            args.JObject.Add("canRemove", _memberShip.HasAuthorize(9904104L, 0L, AuthCheckBehavior.Return));
                            args.JObject.Add("canModify", _memberShip.HasAuthorize(9904103L, 0L, AuthCheckBehavior.Return));
                        }
                    };
                    ret.OnParseProp += delegate (object sender, ParsePropEventArgs args) {
                        if (args.PropName.Equals("user")) {
                            // If the value is not a User, no author object is added, but
                            // SendResult is still called.
                            User user = args.Val as User;
                            if (user != null) {
                                JObject author = new Newtonsoft.Json.Linq.JObject();
                                author.Add("id", user.Id);
                                author.Add("email", user.UserName);
                                author.Add("fullName", (string)user.FullName);
                                args.JObject.Add(args.PropName, author);
                            }
                            SendResult(args, true);
                        }
                        if (args.PropName.Equals("cat")) {
                            MessageTmplCategory cat;
                            // A null or empty value becomes a placeholder category with Id 0 and
                            // an empty name. This way the output still gets a cat object instead
                            // of none.
                            if (args.Val == null || args.Val.Equals("")) {
                                cat = new MessageTmplCategory();
                                cat.Name = "";
                                cat.Id = 0L;
                            } else {
                                // A value of any other type gives null here, so no cat object is
                                // added for it.
                                cat = args.Val as MessageTmplCategory;
                            }
                            if (cat != null) {
                                JObject meObj = new Newtonsoft.Json.Linq.JObject();
                                meObj.Add("id", cat.Id);
                                meObj.Add("name", cat.Name);
                                args.JObject.Add(args.PropName, meObj);
                            }
                            SendResult(args, true);
                        }
                    };
                });
            
        }

    }
}
