/*
 * Adds a fixed condition on t.userid to the caller's JSON filter list and returns it; authFilter
 * and memberShip are not read here.
 */
using Newtonsoft.Json.Linq;
using MELVABEX.Models;
using System.Collections.Generic;

namespace MELVABEX.Utils
{
    /// <summary>
    /// 联系人的数据认证适配器
    /// </summary>
    public class ContactsQueryableDataAuthAdapter : IQueryableDataAuthAdapter
    {
        public JArray Build(IList<long> memberIds, DataAuthAdapterMetaData authFilter, string dynamicQuery, MemberShip memberShip, bool hasAuth = false)
        {
            JArray jarray = new JArray();
            if (!string.IsNullOrEmpty(dynamicQuery))
            {
                jarray = JArray.Parse(dynamicQuery);
            }
            var expression = new JObject();
            expression["name"] = "t.userid";
            // Without auth the condition is IN with value 0; with auth it is EXISTS, holding the
            // ids, or 0 when the list is empty.
            expression["oparate"] = !hasAuth ? "IN" : "EXISTS";
            // Short-circuiting keeps memberIds unread when hasAuth is false, so it may then be
            // null.
            if (hasAuth && memberIds.Count > 0)
            {
                expression["value"] = new JArray(memberIds);
                jarray.Add(expression);
            }
            else
            {
                expression["value"] = 0;
                jarray.Add(expression);
            }

            return jarray;
        }
    }
}
