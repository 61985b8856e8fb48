using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// The customer query the category lists, the centre-expert list and the pool pieces call
    /// (`ExecCustomerQuery`, `CreateAllCustomerDataAuthQuery`), which no piece held.
    /// </summary>
    public partial class CustomerController
    {
        /// <summary>The customer modules whose data authority decides which customers a member sees.</summary>
        private static readonly List<long> CustomerModules = new List<long> { 1020100, 1020200, 1020300, 1020400, 1020500, 1020600, 1020700, 1020800 };

        /// <summary>
        /// Narrows the HQL in hql (alias after "from Customer") to the customers of the users whose
        /// data the member may see in the customer modules, the customers shared with the member and
        /// the open ones; adds nothing for unlimited authority. With usesql the condition is SQL on
        /// the alias c. The ids go as the parameter P_authUsers when parameters are given.
        /// </summary>
        private static void CreateAllCustomerDataAuthQuery(MemberShip curr, StringBuilder hql, bool usesql, IDictionary<string, object> parameters = null)
        {
            AppendCustomerAuth(curr.GetAuthUsers(CustomerModules), curr, hql, usesql, parameters);
        }

        /// <summary>The same for one module (resourceId); dictId is the category of that module.</summary>
        private static void CreateCustomerQueryWithModule(long resourceId, long dictId, MemberShip curr, StringBuilder hql, IDictionary<string, object> parameters = null)
        {
            AppendCustomerAuth(curr.GetAuthUsers(resourceId), curr, hql, false, parameters);
        }

        private static void AppendCustomerAuth(List<long> users, MemberShip curr, StringBuilder hql, bool usesql, IDictionary<string, object> parameters)
        {
            var text = hql.ToString();
            var alias = usesql ? "c" : System.Text.RegularExpressions.Regex.Match(text, @"from\s+Customer\s+(?:as\s+)?(\w+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Groups[1].Value;
            if (alias == "") alias = "c";
            string condition;
            if (users == null)
            {
                condition = "1 = 1";
            }
            else if (usesql)
            {
                condition = string.Format("({0}.Owner in ({1}) or {0}.IsOpen = 1 or exists (select 1 from ShareTo s where s.customer_key = {0}.Id and s.id = {2}))", alias, string.Join(",", users), curr.Current.Id);
            }
            else if (parameters != null)
            {
                parameters["P_authUsers"] = users;
                parameters["P_authMe"] = curr.Current.Id;
                condition = string.Format("({0}.Owner in (:P_authUsers) or {0}.IsOpen = true or :P_authMe in elements({0}.ShareTo))", alias);
            }
            else
            {
                condition = string.Format("({0}.Owner in ({1}) or {0}.IsOpen = true or {2} in elements({0}.ShareTo))", alias, string.Join(",", users), curr.Current.Id);
            }
            if (usesql || System.Text.RegularExpressions.Regex.IsMatch(text, @"\swhere\s", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                hql.Append(usesql ? " " : " and ").Append(condition);
            }
            else
            {
                hql.Append(" where ").Append(condition);
            }
        }

        /// <summary>
        /// One page of the customers of a list: the category (categoryId) and owner type (0 private,
        /// 2 centre-expert) of the list, narrowed by the member's data authority and the filters
        /// given, in the order asked for (orderName/orderValue, else the newest first). With
        /// exportExcel the whole result goes to the export instead. orderDate, init, listType and the
        /// map's points (pointStart/pointEnd: the customer has no coordinates) filter nothing.
        /// </summary>
        private ActionResult ExecCustomerQuery(string name, int? followUp, int? documentary, ShareType? share, bool? onlyMy,
            IList<long> groups, IList<long> posts, IList<long> users, ICBCRMQueryFactory factory, MemberShip curr,
            int page, int limit, int? orderDate, string orderName, int? orderValue, bool init,
            long resourceId, long? categoryId, int ownerType, int? centerExpertTime = null, string areaId = null, int? nature = null,
            long? subCategory = null, long? businessType = null, long? serviceLabel = null, long? memberGrade = null, int? cState = null,
            long? stage = null, long? supplierLevel = null, long? channelArea = null, bool exportExcel = false,
            string pointStart = null, string pointEnd = null, DateTime? addTime1 = null, DateTime? addTime2 = null, int? type = null,
            CustomerOwnerFrom? ownerFrom = null, int? listType = null)
        {
            if (!curr.HasAuthorize(resourceId, 0L, AuthCheckBehavior.Return))
            {
                return ToJson(false, NOAUTHMESSAGE, "");
            }

            var hql = new StringBuilder("from Customer c where c.InRecycleBin = false and c.OwnerType = :P_ownerType");
            var parameters = new Dictionary<string, object>();
            parameters["P_ownerType"] = ownerType;
            Action<string, string, object> filter = (clause, key, value) =>
            {
                hql.Append(" and ").Append(clause);
                parameters[key] = value;
            };
            if (!string.IsNullOrEmpty(name)) filter("c.Name like :P_name", "P_name", "%" + name + "%");
            if (categoryId != null) filter("c.SuperiorCategoryId = :P_category", "P_category", categoryId.Value);
            if (subCategory != null) filter("c.CategoryId = :P_subCategory", "P_subCategory", subCategory.Value);
            if (memberGrade != null) filter("c.MemberGrade = :P_memberGrade", "P_memberGrade", memberGrade.Value);
            if (cState != null) filter("c.State = :P_state", "P_state", cState.Value);
            if (stage != null) filter("c.StageId = :P_stage", "P_stage", stage.Value);
            if (type != null) filter("c.Type = :P_type", "P_type", type.Value);
            if (nature != null) filter("c.Nature = :P_nature", "P_nature", nature.Value);
            if (businessType != null) filter("c.BusinessType = :P_businessType", "P_businessType", businessType.Value);
            if (serviceLabel != null) filter("c.ServiceLabel = :P_serviceLabel", "P_serviceLabel", serviceLabel.Value);
            if (supplierLevel != null) filter("c.SupplierLevel = :P_supplierLevel", "P_supplierLevel", supplierLevel.Value);
            if (channelArea != null) filter("c.ChannelArea = :P_channelArea", "P_channelArea", channelArea.Value);
            if (ownerFrom != null) filter("c.OwnerFrom = :P_ownerFrom", "P_ownerFrom", ownerFrom.Value);
            if (addTime1 != null) filter("c.AddTime >= :P_addTime1", "P_addTime1", addTime1.Value);
            if (addTime2 != null) filter("c.AddTime <= :P_addTime2", "P_addTime2", addTime2.Value);
            if (followUp != null) filter("(c.LastVisit is null or c.LastVisit <= :P_followUp)", "P_followUp", DateTime.Now.AddDays(-followUp.Value));
            if (centerExpertTime != null) filter("c.OwnerTime <= :P_centerExpertTime", "P_centerExpertTime", DateTime.Now.AddDays(-centerExpertTime.Value));
            if (documentary != null) hql.Append(documentary.Value > 0 ? " and exists" : " and not exists").Append(" (select d.Id from DocumentaryOffer d where d.Customer.Id = c.Id)");
            var areas = (areaId ?? "").Split(',').Select(a => { long v; return long.TryParse(a, out v) ? v : 0; }).Where(a => a > 0).ToList();
            if (areas.Count > 0) filter("(c.CompanyProvinceId in (:P_areas) or c.CompanyCityId in (:P_areas) or c.CompanyAreaId in (:P_areas))", "P_areas", areas);
            if (onlyMy == true) filter("c.Owner = :P_me", "P_me", curr.Current.Id);
            if (share == ShareType.MyShare) filter("c.Owner = :P_sharer and size(c.ShareTo) > 0", "P_sharer", curr.Current.Id);
            if (share == ShareType.ShareToMe) filter(":P_sharedTo in elements(c.ShareTo)", "P_sharedTo", curr.Current.Id);
            var owners = new List<long>(users ?? new List<long>());
            if ((groups != null && groups.Count > 0) || (posts != null && posts.Count > 0))
            {
                var gids = groups ?? new List<long>();
                var pids = posts ?? new List<long>();
                owners.AddRange(factory.Query<User>().ToList()
                    .Where(u => (u.Group != null && gids.Contains(u.Group.Id)) || (u.Posts != null && u.Posts.Any(p => pids.Contains(p.Id))))
                    .Select(u => u.Id));
                if (owners.Count == 0) owners.Add(-1);
            }
            if (owners.Count > 0) filter("c.Owner in (:P_owners)", "P_owners", owners.Distinct().ToList());
            CreateAllCustomerDataAuthQuery(curr, hql, false, parameters);

            if (exportExcel)
            {
                return customerQueryToExcel2(factory, curr, hql.ToString(), parameters);
            }

            var total = Convert.ToInt64(factory.NRepository.Find<object>("select count(c.Id) " + hql, parameters).FirstOrDefault());
            var order = typeof(Customer).GetProperty(orderName ?? "");
            var orderBy = order != null && (order.PropertyType.IsValueType || order.PropertyType == typeof(string))
                ? "c." + order.Name + (orderValue == 1 ? " desc" : " asc")
                : "c.AddTime desc";
            var rows = factory.NRepository.Find<Customer>("select c " + hql + " order by " + orderBy + ", c.Id desc", parameters, Math.Max(page, 1), Math.Max(limit, 1)).ToList();
            return ToJson(true, "", "", new { rows = rows, total = total, page = page, limit = limit }, j => j.OnParseProp += IgnoreCustomerLinks);
        }

        /// <summary>
        /// The departments (outside the recycle bin, with their posts and users) for the picker of a
        /// customer module; refused with the program's exception when the member lacks the module.
        /// </summary>
        private List<Group> GetCurrMemberShipGroupPostUsers(object sender, ICBCRMQueryFactory factory, long resourceId, MemberShip curr)
        {
            if (!curr.HasAuthorize(resourceId, 0L, AuthCheckBehavior.Return))
            {
                throw new MELVABEX.Models.Exceptions.MELVABEXException(NOAUTHMESSAGE);
            }
            return factory.Create<Group>().Where(g => g.InRecycleBin == false).ToList();
        }

        /// <summary>Departments are the same when their ids are.</summary>
        private class GroupDistinct : IEqualityComparer<Group>
        {
            public bool Equals(Group x, Group y)
            {
                return x.Id == y.Id;
            }

            public int GetHashCode(Group obj)
            {
                return obj.Id.GetHashCode();
            }
        }

        /// <summary>Writes departments with their posts and each post's users by id and name only (no way back up).</summary>
        private static void GroupPostUserJsonSetting(SysActionResult result)
        {
            result.OnParseProp += (sender, args) =>
            {
                if ((args.Entity is Group && args.PropName == "Children")
                    || (args.Entity is Post && args.PropName == "Parent")
                    || (args.Entity is User && args.PropName != "Id" && args.PropName != "FullName" && args.PropName != "UserName")
                    || args.PropName == "AddBy")
                {
                    args.Handled = true;
                }
            };
        }

        /// <summary>
        /// The export rows of the customers of one file (page pageIndex of pageSize, the whole result
        /// when both are 0): each customer's fields with its owner, categories, member grade and areas
        /// named from the lists in lists (dictionaryDatalist1, userlist1, membergradelist1, areaList1).
        /// </summary>
        private List<object> HqlCustomeranAllResult(List<Customer> items, int totalCount, int pageIndex, int pageSize, long adminuserId, dynamic lists)
        {
            List<DictionaryData> dicts = lists.dictionaryDatalist1;
            List<User> users = lists.userlist1;
            List<MemberGrade> grades = lists.membergradelist1;
            List<Area> areas = lists.areaList1;
            Func<long?, string> dict = id => dicts.Where(d => d.Id == id).Select(d => d.Data).FirstOrDefault() ?? "";
            Func<long?, string> area = id => areas.Where(d => d.Id == id).Select(d => d.Data).FirstOrDefault() ?? "";
            var rows = new List<object>();
            foreach (var c in items)
            {
                var owner = users.FirstOrDefault(u => u.Id == c.Owner);
                var grade = grades.FirstOrDefault(g => g.Id == c.MemberGrade);
                rows.Add(new
                {
                    c.Id,
                    c.Name,
                    owner = owner == null ? "" : (string.IsNullOrEmpty(owner.FullName) ? owner.UserName : owner.FullName),
                    superiorCategory = dict(c.SuperiorCategoryId),
                    category = dict(c.CategoryId),
                    stage = dict(c.StageId),
                    memberGrade = grade == null ? "" : grade.Title,
                    c.State,
                    c.CompanyTel1,
                    c.CompanyTel2,
                    province = area(c.CompanyProvinceId),
                    city = area(c.CompanyCityId),
                    district = area(c.CompanyAreaId),
                    addTime = c.AddTime == null ? "" : c.AddTime.Value.ToString("yyyy-MM-dd"),
                });
            }
            return rows;
        }

        /// <summary>
        /// The edit form of a customer of any category (c carries its id): the customer and the form's
        /// options (opts: whether the share and open-status fields show).
        /// </summary>
        private ActionResult GetCustomer(Basic<long> c, ICBCRMQueryFactory factory, object opts)
        {
            var id = c == null ? 0 : c.Id;
            var customer = factory.Create<Customer>().Where(x => x.Id == id).FirstOrDefault();
            if (customer == null)
            {
                return ToJson(false, "客户不存在", "");
            }
            return ToJson(true, "", "", new { customer = customer, opts = opts }, j => j.OnParseProp += IgnoreCustomerLinks);
        }

        /// <summary>Stand-in for the program's hidden string table (its strings stay hidden): an entry is answered by its id as text.</summary>
        private static class e
        {
            public static string s(int id)
            {
                return id.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Stand-in for the program's second hidden string table (its strings stay hidden): an entry is answered by its id as text.</summary>
        private static class EncodedStrings
        {
            public static string Get(int id)
            {
                return e.s(id);
            }
        }

        /// <summary>A member without limit on the customers of every customer module.</summary>
        private static bool HasUnrestrictedAccess(MemberShip memberShip)
        {
            return memberShip.IsSuperAdmin || memberShip.GetAuthUsers(CustomerModules) == null;
        }

        private static void AppendText(StringBuilder sql, string text)
        {
            sql.Append(text);
        }

        /// <summary>Appends the condition after its joining text; an empty condition adds nothing.</summary>
        private static void AppendCondition(StringBuilder sql, string joint, string condition)
        {
            if (!string.IsNullOrEmpty(condition))
            {
                sql.Append(joint).Append(condition);
            }
        }

        /// <summary>Saves new credentials as data of the given owner, else of their customer's owner.</summary>
        private void UpdateOwner(Credentials model, long? owner)
        {
            var customer = model.CustomerId == null ? null : MELVABEXAppContext.GetQueryFactory().NRepository.FindById(typeof(Customer), model.CustomerId.Value) as Customer;
            model.AuthID = owner ?? (customer == null ? null : customer.Owner);
            model.AddTime = DateTime.Now;
            model.Save();
        }

        /// <summary>Writes the fields the request set on model to its stored record.</summary>
        private void Update<T>(T model) where T : Basic<long>
        {
            var repository = MELVABEXAppContext.GetQueryFactory().NRepository;
            repository.Update(model, (T)repository.FindById(typeof(T), model.Id));
        }

        /// <summary>Moves the stored record of model to the recycle bin.</summary>
        private void DeleteRecycle(Basic<long> model)
        {
            model.MoveToRecycleBin();
        }

        /// <summary>Adds to each credential whether the member may edit and delete it.</summary>
        private void OnCredentialsResult(SysActionResult result, MemberShip curr)
        {
            result.OnParseEntity += (sender, args) =>
            {
                var credentials = args.Entity as Credentials;
                if (credentials == null) return;
                args.JObject["editable"] = curr.HasAuthorize(1050203, credentials.AuthID ?? 0, AuthCheckBehavior.Return);
                args.JObject["deletable"] = curr.HasAuthorize(1050204, credentials.AuthID ?? 0, AuthCheckBehavior.Return);
            };
        }

        /// <summary>Writes a contact's customer by id and name only (the customer lists its contacts again).</summary>
        private void OnContactsResult(SysActionResult result)
        {
            result.OnParseProp += (sender, args) =>
            {
                if (args.Entity is Contacts && args.PropName == "Customer")
                {
                    var customer = args.Val as Customer;
                    args.JObject["Customer"] = customer == null ? null : new Newtonsoft.Json.Linq.JObject { { "Id", customer.Id }, { "Name", customer.Name } };
                    args.Handled = true;
                }
            };
        }

        /// <summary>The split-off closure of ExpandoParseScope.ParsePropHandler (.ExpandoParsing): whether a dictionary item is one of the ids.</summary>
        private sealed class DictItemScope
        {
            public object outerScope;
            public object s;

            public bool HasId(long id)
            {
                return (long)((dynamic)s).Id == id;
            }
        }

        /// <summary>A node of the customer tree (.PropsAndTree): its id, text, parent's id and kind ("category", "contacts").</summary>
        private sealed class TreeItem<TId, TText, TParent, TType>
        {
            public TId Id { get; set; }
            public TText Text { get; set; }
            public TParent ParentId { get; set; }
            public TType Type { get; set; }

            public TreeItem(TId id, TText text, TParent parentId, TType type)
            {
                Id = id;
                Text = text;
                ParentId = parentId;
                Type = type;
            }
        }

        /// <summary>The lists the split-off parser of .PropsAndTree names its values from.</summary>
        private sealed partial class CustomerPropParser
        {
            public List<MemberGrade> gradelist;
            public List<DictionaryData> dicts;
            public List<User> users;
            public List<Area> areas;
        }

        /// <summary>Leaves out a customer's contacts and sharing list (the contacts point back to the customer).</summary>
        private static void IgnoreCustomerLinks(object sender, ParsePropEventArgs args)
        {
            if (args.Entity is Customer && (args.PropName == "Contacts" || args.PropName == "ShareTo"))
            {
                args.Handled = true;
            }
        }

        /// <summary>The posted address of contact cid (.ContactEdit): an edited contact (cid) gets it on its stored record; a new one (cid 0)
        /// is saved with it.</summary>
        private void contactAddress(ICBCRMQueryFactory factory, Contacts model, MemberShip curr, long cid)
        {
            if (cid <= 0) return;
            var address = model.Address;
            factory.Repository.Update<Contacts>(c => new Contacts { Address = address }, c => c.Id == cid);
        }
    }
}
