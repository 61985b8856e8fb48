/*
 * Serves the customer edit and transfer actions. Four GET actions load a customer of a given
 * subtype through GetCustomer, along with two visibility flags taken from the current member's
 * rights. POST actions change a customer's owner, change its category and share customers with
 * members. A category change updates the entity through the query factory's repository. When the
 * customer has no row yet in the subtype matching its new upper category, it also runs an extra
 * statement before submitting. ParseExpando turns posted extension field values into JSON, and
 * extend copies same-named properties between two objects.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using MELVABEX.Utils;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using Newtonsoft.Json.Linq;
using MELVABEX.Models.Exceptions;

namespace MELVABEX.Controllers
{
    public partial class CustomerController : BaseController
    {

        [IgnoreValidateFilter]
        [HttpGet]
        public ActionResult EditSupply(Supply c, long id, ICBCRMQueryFactory factory, MemberShip curr)
        {
            // Each flag is true for a super admin or when HasAuthorize passes for its code. The
            // resulting object is handed to GetCustomer together with the bound entity.
            var returns = new { HiddenShare = curr.IsSuperAdmin || curr.HasAuthorize(1020507L, 0L, AuthCheckBehavior.Return), HiddenOpenStatus = curr.IsSuperAdmin || curr.HasAuthorize(1020505L, 0L, AuthCheckBehavior.Return) };

            return GetCustomer(c, factory,returns);
        }

        /// <summary>
        /// 广告媒体
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="curr"></param>
        /// <param name="id"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        [IgnoreValidateFilter]
        [HttpGet]
        public ActionResult EditAdvertising(MediaResources c, long id, ICBCRMQueryFactory factory, MemberShip curr)
        {
            var returns = new { HiddenShare = curr.IsSuperAdmin || curr.HasAuthorize(1020607L, 0L, AuthCheckBehavior.Return), HiddenOpenStatus = curr.IsSuperAdmin || curr.HasAuthorize(1020605L, 0L, AuthCheckBehavior.Return) };

            return GetCustomer(c, factory, returns);
        }


        /// <summary>
        /// 编辑竞争对手
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="curr"></param>
        /// <param name="id"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        [IgnoreValidateFilter]
        [HttpGet]
        public ActionResult EditCompetitor(Competitor c, long id, ICBCRMQueryFactory factory, MemberShip curr)
        {
            // Competitors skip the rights checks: both flags are fixed at true for any member.
            var returns = new { HiddenShare = true, HiddenOpenStatus = true };
            return GetCustomer(c, factory, returns);
        }

        /// <summary>
        /// 社会组织
        /// </summary>
        /// <param name="c"></param>
        /// <param name="id"></param>
        /// <param name="factory"></param>
        /// <returns></returns>
        [IgnoreValidateFilter]
        [HttpGet]
        public ActionResult EditSociall(Customer c,long id, ICBCRMQueryFactory factory, MemberShip curr)
        {
            var returns = new { HiddenShare = curr.IsSuperAdmin || curr.HasAuthorize(1020807L, 0L, AuthCheckBehavior.Return), HiddenOpenStatus = curr.IsSuperAdmin || curr.HasAuthorize(1020805L, 0L, AuthCheckBehavior.Return) };

            return GetCustomer(c, factory, returns);
        }

        /// <summary>
        /// Only the ExpandoFields_Editor property is rewritten; for any other property the event
        /// arguments are left untouched and Handled is not set.
        /// </summary>
        void ParseExpando(object sender, ParsePropEventArgs e, List<ExpandoFields> metaDatas)
        {
            if (e.PropName.Equals("ExpandoFields_Editor"))
            {

                var dict = e.Val as IDictionary<string, string>;
                var expando = new JObject();
                // Builds one entry per metadata field, e.g. a field named Size with posted value
                // 10 becomes {"Size":{"Value":"10"}}. A field name missing from the posted
                // dictionary makes the indexer throw KeyNotFoundException.
                metaDatas.ForEach(delegate(ExpandoFields it)
                {
                    expando[it.Name] = new JObject
                    {
                        {"Value", dict[it.Name]}
                    };
                });
                e.JObject[e.PropName] = expando;
                e.Handled = true;
            }
        }

        [IgnoreValidateFilter]
        [HttpPost]
        [SysLogFilter("修改客户归属人")]
        public ActionResult ChangeBelongTo(Customer model, IList<long> ids, long belongTo, string remark, MemberShip curr) 
        {
            // The rights check comes first, so a member without it gets a false JSON result and no
            // owner is changed.
            if (!curr.HasAuthorize(1020107L, 0L, AuthCheckBehavior.Return))
                return ToJson(false, "权限不足，请联系管理员分配权限。");

            // A non-empty remark is replaced by a generated line naming the current user's full
            // name. An empty or null remark is passed on unchanged.
            if (!String.IsNullOrEmpty(remark))
            {
                remark = curr.Current.FullName + "对该客户类型做了修改。";
            }

            model.ChangeBelongTo(ids, belongTo, remark, curr.Current.Id);

            return ToJson(true, "修改客户归属人成功");
        }

        [HttpPost]
        [SysLogFilter("变更客户形态")]
        public ActionResult ChangeCategory(ICBCRMQueryFactory factory, MemberShip memberShip, long id, long newSuperiorCategoryId,long newCategoryId)
        {
            // Both category ids are set before the switch, which reads the new upper category.
            var entity = factory.Create<Customer>(false).FirstOrDefault(it => it.Id == id);
            entity.SuperiorCategoryId = newSuperiorCategoryId;
            entity.CategoryId = newCategoryId;

            string sql = "";
            // For each of the four known upper category ids, a statement is built only when the
            // matching subtype has no row with this id. For example, changing to 10133 when no
            // Supply row has the id builds the SUPPLY statement, while an existing row leaves sql
            // empty. Any other id builds nothing.
            switch (entity.SuperiorCategoryId)
            {
                case 10132:
                    if (factory.Create<ChannelAgent>(false).Count(it => it.Id == id) == 0)
                        sql = "CHANNELAGENT_SQL" + id + "SQL_END";
                    break;
                case 10133:
                    if (factory.Create<Supply>(false).Count(it => it.Id == id) == 0)
                        sql = "SUPPLY_SQL" + id + "SQL_END";
                    break;
                case 10134:
                    if (factory.Create<MediaResources>(false).Count(it => it.Id == id) == 0)
                        sql = "MEDIARESOURCES_SQL" + id + "SQL_END";
                    break;
                case 10135:
                    if (factory.Create<Competitor>(false).Count(it => it.Id == id) == 0)
                        sql = "COMPETITOR_SQL" + id + "SQL_END";
                    break;
                default:
                    break;
            }

            // Update runs first, the extra statement runs only when one was built, and
            // SubmitChange comes last, after both.
            factory.Repository.Update(entity, "", null);
            if (sql != "")
            {
                factory.Repository.Execute(sql);
            }
            factory.Repository.SubmitChange();

            return ToJson(true, "变更客户形态成功！");
        }

        /// <summary>
        /// Copies by name: every public property of m2 whose name also exists on m1 is written onto
        /// m1 with m2's value, and names found only on m2 are skipped. For example, m2 {Name, Age}
        /// and m1 {Name} copies Name only. Property types are not compared.
        /// </summary>
        private void extend(object m1, object m2)
        {

            var type1 = m1.GetType();
            var type2 = m2.GetType();
            var props = type2.GetProperties();
            for (int i = 0; i < props.Length; i++)
            {
                string item = props[i].Name;

                var t1 = type1.GetProperty(item);
                if (t1 == null)
                {
                    continue;
                }
                t1.SetValue(m1, props[i].GetValue(m2, null), null);
            }
        }

        [IgnoreValidateFilter]
        [HttpPost]
        [SysLogFilter("共享客户信息")]
        public ActionResult ShareCustomerTo(Customer model, IList<long> customerId, IList<string> shareMemberIds)
        {
            var dic = new Dictionary<long, IList<long>>();
            try
            {
                // customerId and shareMemberIds are paired by position: entry i of one list
                // belongs to entry i of the other.
                for (int i = 0; i < customerId.Count; i++)
                {

                    // Each entry is a comma-separated id list, e.g. "3,7" becomes [3, 7].
                    // long.Parse throws FormatException on any piece that is not a number,
                    // including the empty piece in "3,,7".
                    var idsStr = shareMemberIds[i].Split(',');
                    var memberIdTexts = idsStr as IEnumerable<string>;
                    var memberIds = new List<long>();
                    var agg = memberIdTexts.Aggregate(memberIds, (rt, it) =>
                    {
                        rt.Add(long.Parse(it));
                        return rt;
                    });
                    // Assigning through the indexer means a customer id given twice keeps only its
                    // last member list.
                    dic[customerId[i]] = agg;
                }
                model.ShareCustomerTo(dic);
            }
            catch (IndexOutOfRangeException ex)
            {
                // An IndexOutOfRangeException from the loop or the share call is rethrown as a
                // MELVABEXException asking for the owner input to be re-entered.
                throw new MELVABEXException("输入的归属人格式有误，请重新填写","", ex);
            }

            return ToJson(true, "共享客户信息成功");
        }
    }
}
