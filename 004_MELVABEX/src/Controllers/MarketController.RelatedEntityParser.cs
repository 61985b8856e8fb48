/*
 * Turns id-valued properties into readable names while a SysActionResult is serialized to JSON. A
 * parser's lists are filled first, then AttachParser subscribes OnParseProp to the result's
 * OnParseProp event. Each raised event carries a property name, its value and the JSON object
 * being built. The handler writes name fields into that object and can set Handled. The scope
 * classes pair a parser with the data a query works on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using Newtonsoft.Json.Linq;
using System.Data;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    public partial class MarketController : BaseController
    {
        /// <summary>
        /// 把用户、客户、联系人、员工的Id解析为名称
        /// </summary>
        private sealed partial class RelatedEntityParser
        {
            /// <summary>
            /// These lists must be filled before the event fires. Each lookup scans them, and a
            /// null list makes Where throw.
            /// </summary>
            public List<Customer> customers;
            public List<Contacts> customercontacts;
            public List<User> usrs;

            /// <summary>
            /// Attaching twice runs the handler twice per property, so the second JObject.Add of
            /// the same key throws ArgumentException.
            /// </summary>
            public void AttachParser(SysActionResult ret)
            {
                ret.OnParseProp += new EventHandler<ParsePropEventArgs>(OnParseProp);
            }

            public void OnParseProp(object sender, ParsePropEventArgs args)
            {
                // A User value is written as a nested object with UserName, FullName and Id under
                // the same property name.
                if (args.PropName.Equals("UserProp"))
                {
                    var user = args.Val as User;
                    if (user != null)
                    {
                        JObject userJson = new JObject();
                        userJson.Add("UserName", user.UserName);
                        userJson.Add("FullName", user.FullName);
                        userJson.Add("Id", user.Id);
                        args.JObject.Add(args.PropName, userJson);
                    }
                    // Handled is set even when Val is not a User, so in that case no entry is
                    // written for this property.
                    args.Handled = true;
                }
                else if (args.PropName.Equals("CustomerProp"))
                {
                    string customerName = "";
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        // The value is parsed again for each element. For Val "42", the first
                        // customer with Id 42 wins. Text that is not a number throws
                        // FormatException, but only when the list has elements.
                        var customer = customers.Where(c => c.Id == long.Parse(args.Val.ToString())).FirstOrDefault();
                        if (customer != null)
                        {
                            customerName = customer.Name;
                        }
                    }
                    // CustomerName is added next to the property without setting Handled. It holds
                    // an empty string when there is no value or no match.
                    args.JObject.Add("CustomerName", customerName);
                }
                else if (args.PropName.Equals("ContactProp"))
                {
                    string contactName = "";
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        var contact = customercontacts.Where(c => c.Id == long.Parse(args.Val.ToString())).FirstOrDefault();
                        if (contact != null)
                        {
                            contactName = contact.Name;
                        }
                    }
                    args.JObject.Add("ContactName", contactName);
                }
                else if (args.PropName.Equals("EmployeeProp"))
                {
                    string employeeName = "";
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        var employee = usrs.Where(c => c.Id == long.Parse(args.Val.ToString())).FirstOrDefault();
                        if (employee != null)
                        {
                            // Employees are resolved from the user list by FullName rather than
                            // UserName.
                            employeeName = employee.FullName;
                        }
                    }
                    args.JObject.Add("EmployeeName", employeeName);
                }
            }
        }

        private sealed class FollowArrayScope
        {
            public RelatedEntityParser parser;
            public string[] followArray;
        }

        private sealed class RoleUserScope
        {
            public RelatedEntityParser parser;
            public List<long> users;
        }

        /// <summary>
        /// 员工属性解析
        /// </summary>
        private sealed class EmployeeParser
        {
            /// <summary>
            /// Lookup list for EmployeeIdProp values, which are parsed as long ids.
            /// </summary>
            public List<User> users;
            public string employees;
            public DateTime? StartDate;
            public DateTime? EndDate;

            public void AttachParser(SysActionResult ret)
            {
                ret.OnParseProp += new EventHandler<ParsePropEventArgs>(OnParseProp);
            }

            public void OnParseProp(object sender, ParsePropEventArgs args)
            {
                if (args.PropName == "EmployeeIdProp")
                {
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        var user = users.Where(u => u.Id == long.Parse(args.Val.ToString())).FirstOrDefault();
                        if (user != null)
                        {
                            var fullName = user.FullName;
                        }
                    }
                }
                else if (args.PropName == "UserProp")
                {
                    // UserProp is marked handled without writing any JSON, which keeps the user
                    // object out of this parser's output.
                    args.Handled = true;
                }
            }
        }

        private sealed partial class SaleTargetScope
        {
            public SaleTarget saleTarget;
        }
    }
}
