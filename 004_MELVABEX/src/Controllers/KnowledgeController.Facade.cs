using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MELVABEX.Models;
using MELVABEX.Utils;
using NHibernate;

namespace MELVABEX.Controllers
{
    /// <summary>The names `.FormJson` reads that no piece of the controller held: its rights, its session helpers, its search condition and its log.</summary>
    public partial class KnowledgeController
    {
        /// <summary>The knowledge base's rights as resource ids: the module 8020000 and its operations, as `.Categories` checks them (8020003 edit, 8020004 delete).</summary>
        private enum Function : long
        {
            知识库维护 = 8020000,
            KnowledgeEditKnowledgeCategory = 8020003,
            KnowledgeDeleteKnowledgeCategory = 8020004,
        }

        private static class Operation
        {
            public const int 编辑 = 3;
            public const int 删除 = 4;
        }

        private static class SessionManager
        {
            public static IQuery CreateQuery(string hql)
            {
                return DataFacade.CurrentSession.CreateQuery(hql);
            }

            public static T UsingHibernateSession<T>(Func<ISession, T> body)
            {
                return body(DataFacade.CurrentSession);
            }
        }

        /// <summary>A search condition: HQL with positional parameters, the values in the order of the dictionary.</summary>
        private class SearchCondition
        {
            public string ParameterizedSql;
        }

        private static class CmHelper
        {
            /// <summary>
            /// The condition of a search written as `field:value` pairs separated by ';' (each field like its value);
            /// none for an empty search or "0".
            /// </summary>
            public static SearchCondition ParseSearchCondition(string search, out Dictionary<string, string> values)
            {
                values = new Dictionary<string, string>();
                foreach (var pair in search.Split(';').Select(p => p.Split(new[] { ':' }, 2)).Where(p => p.Length == 2 && Regex.IsMatch(p[0], @"^[A-Za-z_][A-Za-z0-9_.]*$")))
                {
                    values[pair[0]] = "%" + pair[1] + "%";
                }
                if (values.Count == 0) return null;
                return new SearchCondition { ParameterizedSql = "(" + string.Join(" and ", values.Keys.Select(k => k + " like ?")) + ")" };
            }

            /// <summary>Runs the body for the request's member.</summary>
            public static object DoInCmEnvir(Func<MemberShip, object> body)
            {
                return body(MELVABEXSessionManager.Identity());
            }
        }

        private static class WindowsHelper
        {
            /// <summary>Whether the search names the range; the range leaves the search's values.</summary>
            public static bool FindRangeParmas(ref Dictionary<string, string> values, string range)
            {
                return values != null && values.Remove("range");
            }
        }

        private void TransactionDoInSession(ISession session, Action<ITransaction> body)
        {
            using (var transaction = session.BeginTransaction())
            {
                body(transaction);
            }
        }

        private void AppendLogSuccess(string action, string text)
        {
            LogHelper.ActionInfo(action, text);
        }
    }
}
