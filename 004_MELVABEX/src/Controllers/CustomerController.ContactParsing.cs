/*
 * Prepares entities for display through one static callback that branches on the runtime type of
 * args.Entity. A Customer has its owner cleared and its contacts loaded. A Contacts record gets
 * lookup names, customer fields, an owner name and two permission flags added to args.JObject. A
 * User has its password and related fields cleared. curr is cast to MemberShip, and dicts must
 * expose ContactRoles and IdCardTypes items that carry RoleId and Name.
 */
using System.Web.Mvc;
using System.Web.Security;
using MELVABEX.Utils;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 客户管理
    /// </summary>
    public partial class CustomerController : BaseController
    {

        /// <summary>
        /// Runs per record being prepared for display; args.Entity may be a Customer, Contacts or
        /// User, and any other type passes through unchanged.
        /// </summary>
        static void OnParseContacts(dynamic curr,dynamic dicts, ParseEntityEventArgs args)
        {
            MELVABEX.Models.Entity.Customer customer = args.Entity as MELVABEX.Models.Entity.Customer;
            if (customer != null)
            {                     
                customer.Owner = null;
                // Makes NHibernate load the Contacts collection now instead of leaving it lazy.
                NHibernate.NHibernateUtil.Initialize(customer.Contacts);
                return;
            }
            MELVABEX.Models.Entity.Contacts contacts = args.Entity as MELVABEX.Models.Entity.Contacts;
            if (contacts != null)
            {
                if (contacts.ContactRoleId != null){ 
                     // This is a linear scan where the first matching role wins. If nothing
                     // matches, the "contacts" key is simply not added.
                     foreach (dynamic d in dicts.ContactRoles)
                     {
                         if (d.RoleId == contacts.ContactRoleId.Value) {
                             args.JObject.Add("contacts", d.Name);
                             break;
                         }
                         
                     }
                }
                if (contacts.IdCardType != null)
                {
                    // ID card types are matched on their RoleId member as well.
                    foreach (dynamic d in dicts.IdCardTypes)
                    {
                        if (contacts.IdCardType.Value == d.RoleId)
                        {
                            args.JObject.Add("IdCardTypeName", d.Name);
                            break;
                        }
                    }
                }
                if (contacts.Customer != null)
                {
                    args.JObject.Add("CustomerName", contacts.Customer.Name);
                    args.JObject.Add("CustomerId", contacts.Customer.Id);
                }
                if (contacts.Belong != null)
                {
                    // If no User has this id, the null-conditional leaves OwnerName null.
                    args.JObject.Add("OwnerName", (MELVABEXAppContext.GetQueryFactory().NRepository.FindById(typeof(MELVABEX.Models.Entity.User), contacts.Belong.Value) as MELVABEX.Models.Entity.User)?.FullName);
                }
                // Both flags default to true, so a record with no Belong gets IsEdit true and
                // IsAuthentication true.
                bool canEdit = true;
                bool hasAuthentication = true;
                if (contacts.Belong != null)
                {
                    MELVABEX.Utils.MemberShip cur = (MELVABEX.Utils.MemberShip)curr;
                    // The record is editable with permission 1030003 over the owner, or when the
                    // linked customer is open.
                    canEdit = cur.HasAuthorize(1030003L, contacts.Belong.Value, MELVABEX.Utils.AuthCheckBehavior.Return)
                        || (contacts.Customer != null && contacts.Customer.IsOpen);
                    hasAuthentication = cur.HasAuthorize(1030004L, contacts.Belong.Value, MELVABEX.Utils.AuthCheckBehavior.Return);
                }
                args.JObject.Add("IsEdit", canEdit);
                args.JObject.Add("IsAuthentication", hasAuthentication);
            }

            // A Contacts entity also reaches this point, because its branch has no return; the
            // cast then gives null and nothing changes.
            MELVABEX.Models.Entity.User user = args.Entity as MELVABEX.Models.Entity.User;
            if (user != null)
            {
                user.Password = "";
                user.Group = null;
                user.AddBy = null;
                user.Roles = null;
                return;
            }
        }


    }
}
