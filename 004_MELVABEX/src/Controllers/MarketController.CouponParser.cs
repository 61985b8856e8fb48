/*
 * Turns stored ids in serialized coupon records into display names and adds permission flags to
 * each serialized entity, by hooking two events on a SysActionResult. The caller fills the lookup
 * lists and the current member first, then calls Attach, because both handlers read those fields
 * while the result serializes. HandleParseEntity adds boolean flags for two entity kinds, chosen
 * by property name. HandleParseProp either suppresses one property or adds a name found in the
 * matching preloaded list, with an empty string when nothing is found.
 */
using System.Collections.Generic;
using System.Linq;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;


namespace MELVABEX.Controllers
{
    public partial class MarketController : BaseController
    {
        /// <summary>
        /// Holds state for one serialization pass; its lists must be non-null whenever a matching
        /// property is parsed.
        /// </summary>
        private sealed class CouponParseContext
        {
            public List<long> cusIds;
            public List<long> conIds;
            public List<long> usIds;
            public List<long> couIds;
            public List<Customer> customes;

            public List<Contacts> contacts;

            public List<User> users;

            public List<MaterialsCoupon> coupons;
            /// <summary>
            /// Every permission flag is computed from this member, so it must be set before any
            /// entity event fires.
            /// </summary>
            public MemberShip curr;
            public string key;

            /// <summary>
            /// Calling this twice subscribes each handler twice, so the same key is added twice and
            /// JObject.Add throws on the duplicate.
            /// </summary>
            public void Attach(SysActionResult ret)
            {
                ret.OnParseEntity += HandleParseEntity;
                ret.OnParseProp += HandleParseProp;
            }

            public void HandleParseEntity(object sender, ParseEntityEventArgs args)
            {
                JObject json = (JObject)args.JObject;
                string propName = (string)args.PropName;

                if (propName == e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(89878))
                {
                    // These checks pass 0 as the second argument, unlike the use-record branch
                    // below, which passes the record's user id.
                    json.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(20014), curr.HasAuthorize(2050502L, 0L, AuthCheckBehavior.Return));
                    json.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(19944), curr.HasAuthorize(2050504L, 0L, AuthCheckBehavior.Return));
                }

                if (propName == e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(37638))
                {
                    // The cast uses "as", but the result is then read without checks; a record
                    // of another type throws here. A record with no user id passes 0 as the owner id.
                    MaterialsCouponUse use = args.Entity as MaterialsCouponUse;
                    json.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(19932), curr.HasAuthorize(2050503L, use.User_Id.GetValueOrDefault(), AuthCheckBehavior.Return));
                    json.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(19944), curr.HasAuthorize(2050504L, use.User_Id.GetValueOrDefault(), AuthCheckBehavior.Return));
                }
            }

            public void HandleParseProp(object sender, ParsePropEventArgs args)
            {
                string propName = (string)args.PropName;
                if (propName == null)
                {
                    return;
                }

                JObject json = (JObject)args.JObject;

                // Setting Handled and adding nothing means this handler writes no output for that
                // property.
                if (propName == e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2854))
                {
                    args.Handled = true;
                    return;
                }

                if (propName == e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(97792))
                {
                    // For example, a value of "42" parses to 42, the user with Id 42 is found, and
                    // that user's FullName is added; a null or empty value adds "". The value must
                    // parse as a long.
                    string userName = "";
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        long uid = long.Parse(args.Val.ToString());
                        // FirstOrDefault scans the list in order, so if ids repeat, the first
                        // match wins.
                        User user = users.FirstOrDefault(u => u.Id == uid);
                        if (user != null)
                        {
                            userName = user.FullName;
                        }
                    }
                    json.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(302296), userName);
                    return;
                }

                if (propName == e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(19880))
                {
                    string customerName = "";
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        // Same lookup pattern as above, against the customer list, and it adds the
                        // customer's Name.
                        long supliersid = long.Parse(args.Val.ToString());
                        Customer customer = customes.FirstOrDefault(c => c.Id == supliersid);
                        if (customer != null)
                        {
                            customerName = customer.Name;
                        }
                    }
                    json.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(124692), customerName);
                    return;
                }

                if (propName == e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(301934))
                {
                    string contactName = "";
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        // Looks the id up in the contact list and adds the contact's Name, or ""
                        // if no contact has that id.
                        long contractid = long.Parse(args.Val.ToString());
                        Contacts contact = contacts.FirstOrDefault(c => c.Id == contractid);
                        if (contact != null)
                        {
                            contactName = contact.Name;
                        }
                    }
                    json.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(302248), contactName);
                    return;
                }

                if (propName == e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(302894))
                {
                    string couponName = "";
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        // The coupon branch needs no return because it is the last check.
                        long gid = long.Parse(args.Val.ToString());
                        MaterialsCoupon coupon = coupons.FirstOrDefault(c => c.Id == gid);
                        if (coupon != null)
                        {
                            couponName = coupon.CouponName;
                        }
                    }
                    json.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(302914), couponName);
                }
            }
        }
    }
}
