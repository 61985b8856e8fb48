/*
 * Serves customer contact data as JSON. InitContacts returns three dictionary-based lookup lists,
 * plus the bound contact when an id is given and the current user passes authorization check
 * 1030001 for the contact's owner. GetContacts returns the contacts of one customer. Both send
 * their payload through ToJson with OnContactsResult.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using Newtonsoft.Json;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using Newtonsoft.Json.Linq;
using System.IO;
using Newtonsoft.Json.Converters;

namespace MELVABEX.Controllers
{
    public partial class CustomerController : BaseController
    {
        /// <param name="curr">当前登录用户</param>
        [IgnoreValidateFilter]
        [SysLogFilter("查看联系人", 0)]
        public ActionResult InitContacts(Contacts model, long? id, ICBCRMQueryFactory factory, MemberShip curr)
        {
            // Loads the entries of dictionaries 100008, 100009 and 100010 in one query, so the
            // three lookup lists below are built in memory from this single list.
            var list = factory.Create<DictionaryData>(false).Where(p => p.DictionaryId == 100010 || p.DictionaryId == 100009 || p.DictionaryId == 100008).ToList();
            // Each list keeps only top-level entries (ParentId null or 0). The later
            // OrderByDescending makes Enable the primary key, so enabled entries come first.
            // Because in-memory LINQ sorting is stable, entries with equal Enable stay in Sort
            // order.
            var dicts = new
            {
                Appellation = list.Where(p => (p.ParentId == null || p.ParentId == 0)).OrderBy(p => p.Sort).OrderByDescending(p => p.Enable).ToList(),
                Interest = list.Where(p => (p.ParentId == null || p.ParentId == 0)).OrderBy(p => p.Sort).OrderByDescending(p => p.Enable).ToList(),
                NotContacted = list.Where(p => (p.ParentId == null || p.ParentId == 0)).OrderBy(p => p.Sort).OrderByDescending(p => p.Enable).ToList()
            };

            // Stays false when no id is passed, so a new form gets the lookup lists and a null
            // contact.
            var visable = false;
            if (id.HasValue)
            {
                // A contact without an owner is checked against owner 0.
                if (model.Belong != null)
                    visable = curr.HasAuthorize(1030001L, model.Belong.Value, AuthCheckBehavior.Return);
                else
                    visable = curr.HasAuthorize(1030001L, 0L, AuthCheckBehavior.Return);
            }

            return ToJson(true, "", "init", new
            {
                dicts = dicts,
                Contacts = visable ? model : null
            }, OnContactsResult);
        }

        /// <param name="factory">注入数据查询类</param>
        /// <param name="curr">当前登录用户</param>
        [SysLogFilter("查看客户联系人列表", 0)]
        [IgnoreValidateFilter]
        public ActionResult GetContacts(long? id, ICBCRMQueryFactory factory, MemberShip curr)
        {

            // Loads every contact whose customer Id equals id before it is serialized.
            var q = factory.Create<Contacts>()
                           .Where(p => p.Customer.Id == id).ToList();
            return ToJson(true, "", "init", q, OnContactsResult);
        }
    }
}
