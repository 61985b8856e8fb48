using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// The names `.MineAndShared` reads (the lists of the page "my customers", the filter key, the parsed entities' names),
    /// which no piece held.
    /// </summary>
    public partial class CustomerController
    {
        /// <summary>Dictionaries `.MineAndShared` hands to the page: the appellation is `.ContactLoad`'s (100010); the contacts type and
        /// the city no file gives, so their ids are chosen here beside the other dictionary roots (1001xx).</summary>
        private static class Dict
        {
            public const long Appellation = 100010;
            public const long ContactsType = 100162;
            public const long City = 100163;
        }

        /// <summary>The property names of customers and contacts, and the entity names `.MineAndShared`'s handler tells apart
        /// (`ParseEntityEventArgs.EntityId`).</summary>
        private static class Constant
        {
            public const string CITY = "City";
            public const string USER = "User";

            public static class Customer
            {
                public static readonly string[] CustomerProps = typeof(MELVABEX.Models.Entity.Customer).GetProperties().Select(p => p.Name).ToArray();
                public static readonly string[] ContactProps = typeof(Contacts).GetProperties().Select(p => p.Name).ToArray();
            }
        }

        /// <summary>The names of the JSON fields `.DictParsing`'s handler writes: the properties they come from, the owner's and
        /// the appellation's names beside their ids.</summary>
        private const string ManagerElm = "Manager", CustomerElm = "Customer", BelongElm = "Belong", BelongNameElm = "BelongName",
            BelongUserNameElm = "BelongUserName", AppElm = "Appellation", AppNameElm = "AppellationName", UserNameKey = "UserName",
            FullNameKey = "FullName", Id = "Id", Name = "Name";

        /// <summary>The owners `.DictParsing`'s handler names (its closure's captured list; nothing fills it).</summary>
        private List<User> belong;

        /// <summary>The page `.DictParsing`'s handler is built for (the value is chosen here: no file gives it).</summary>
        private static class Consts
        {
            public static class PageType
            {
                public const string GET_MY_MANAGE = "GetMyManage";
            }
        }

        /// <summary>The subordinates of the users of ids: the users of their departments and of the departments below.</summary>
        private static List<User> GetSubord(List<long> ids)
        {
            var users = MELVABEXAppContext.GetQueryFactory().Query<User>().ToList();
            var groups = users.Where(u => u.Group != null && ids != null && ids.Contains(u.Id)).Select(u => u.Group.Id).ToList();
            return users.Where(u => u.Group != null && (groups.Contains(u.Group.Id) || (u.Group.Parents != null && u.Group.Parents.Any(groups.Contains)))).ToList();
        }

        /// <summary>The output handler `.DeskCharts`'s area list hands to ToJson (the split-off closure's cached delegate `cachedAreaParentWriter` of `WriteAreaParentId`).</summary>
        private static Action<SysActionResult> cachedAreaParentWriter;

        /// <summary>Writes an agency area's parent as its id (the area tree's parent), not as the parent's record.</summary>
        private static void WriteAreaParentId(SysActionResult ret)
        {
            ret.OnParseProp += (sender, args) =>
            {
                var area = args.Entity as ChannelArea;
                if (area == null || args.PropName != "Parent") return;
                args.JObject.Add("Parent", area.Parent == null ? null : (Newtonsoft.Json.Linq.JToken)area.Parent.Id);
                args.Handled = true;
            };
        }

        /// <summary>The captured locals of `.DetailParsing`'s split-off closure (the customer detail's host method is in no piece).</summary>
        private sealed partial class CustomerDetailScope
        {
            public bool authEntity;
            public Customer parent;
            public System.Data.DataTable preCustomer;
            public System.Data.DataTable nextCustomer;
            public ICBCRMQueryFactory factory;
            public MemberShip curr;
            public Customer model;
            public List<ChannelArea> careas;
        }

        /// <summary>The start data of the shared-customers page: `.MineAndShared` fills none of it.</summary>
        private class JsonCustomerView
        {
        }

        /// <summary>The enabled entries of each dictionary of ids, by the dictionary's id, in their order.</summary>
        private static Dictionary<long, List<DictionaryData>> GetDicts(MemberShip curr, params long[] ids)
        {
            var list = DictionaryEntries.Enabled(ids);
            return ids.ToDictionary(id => id, id => list.Where(d => d.DictionaryId == id).ToList());
        }
    }

    /// <summary>The kinds of filter conditions `.MineAndShared`'s GetFilterDter picks out of the posted list.</summary>
    public enum QueryByType
    {
        SameColumn
    }

    public static class CustomerNameExtensions
    {
        /// <summary>The key a condition of this kind starts with: the kind's name (no file gives another).</summary>
        public static string Value(this QueryByType type)
        {
            return type.ToString();
        }

        /// <summary>The value as text, empty for none.</summary>
        public static string ToStr(this object value)
        {
            return value == null ? "" : value.ToString();
        }
    }
}
