/*
 * Shapes JSON output for office actions by subscribing static handlers to a SysActionResult's
 * OnParseProp event: one replaces the user member with a JObject of name, availability, group name
 * and id, another only marks it handled, and a third subscribes whatever delegate booksPropHandler
 * holds. The remaining helpers are small predicates, selectors and a list accumulator over
 * comments, daily reports and book lists.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using System.Linq.Expressions;
using System.Transactions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ionic.Zip;


namespace MELVABEX.Controllers
{
    /// <summary>
    /// 办公控制类
    /// </summary>
    public partial class OfficeController :  BaseController
    {
        private const string UserMemberName = "UNREADABLE_STRING_1";
        private const string UserNameKey = "UNREADABLE_STRING_2";
        private const string UserStatusKey = "UNREADABLE_STRING_3";
        private const string UserDeptKey = "UNREADABLE_STRING_4";
        private const string UserIdKey = "UNREADABLE_STRING_5";

        /// <summary>
        /// 注册把用户成员展开为用户基本信息的处理
        /// </summary>
        private static void AddExpandUserHandler(SysActionResult result)
        {
            // Every call adds another subscription, so registering twice on one result runs the
            // handler twice.
            result.OnParseProp += ExpandUserMember;
        }

        /// <summary>
        /// 注册跳过用户成员的处理
        /// </summary>
        private static void AddSkipUserHandler(SysActionResult result)
        {
            result.OnParseProp += SkipUserMember;
        }

        private static System.EventHandler<ParsePropEventArgs> booksPropHandler;

        private static void AddBooksParseHandler(SysActionResult result)
        {
            // If booksPropHandler is still null, += leaves the event's subscriptions unchanged.
            result.OnParseProp += booksPropHandler;
        }

        /// <summary>
        /// 把用户成员替换为包含用户基本信息的对象
        /// </summary>
        private static void ExpandUserMember(object sender, ParsePropEventArgs args)
        {
            if (args.PropName != UserMemberName)
                return;
            // A null or non-User value leaves the JObject untouched, yet the property is still
            // marked handled below.
            User user = args.Val as User;
            if (user != null)
            {
                JObject data = new JObject();
                data[UserNameKey] = user.FullName;
                data[UserStatusKey] = user.IsAvailable;
                // A user without a group gets an empty string instead of a null dereference.
                data[UserDeptKey] = user.Group != null ? user.Group.Name : "";
                data[UserIdKey] = user.Id;
                args.JObject[args.PropName] = data;
            }
            args.Handled = true;
        }

        /// <summary>
        /// 不输出用户成员
        /// </summary>
        private static void SkipUserMember(object sender, ParsePropEventArgs args)
        {
            if (args.PropName == UserMemberName)
            {
                args.Handled = true;
            }
        }

        private static bool HasCommentEmp(ArticlesComment m)
        {
            // The lifted comparison is false for null, so null, zero and negative ids are all
            // excluded.
            return m.EmpId > 0;
        }

        private static long GetCommentEmpId(ArticlesComment m)
        {
            // Value throws InvalidOperationException when EmpId is null, so filter with
            // HasCommentEmp first.
            return m.EmpId.Value;
        }

        private static bool HasCommentArticle(ArticlesComment m)
        {
            return m.ArticlesId > 0;
        }

        private static long GetCommentArticleId(ArticlesComment m)
        {
            return m.ArticlesId.Value;
        }

        private static bool HasArticlesId(ArticlesComment m)
        {
            // Unlike HasCommentArticle, this accepts zero or negative ids as long as one is
            // present.
            return m.ArticlesId.HasValue;
        }

        /// <summary>
        /// 收集日报明细的添加人
        /// </summary>
        private static List<long> CollectAddEmpIds(List<long> ids, DailReportDetail item)
        {
            if (item.AddEmpId.HasValue)
            {
                // Mutates and returns the same list, so it can seed an accumulating fold;
                // duplicates are kept.
                ids.Add(item.AddEmpId.Value);
            }
            return ids;
        }

        private static bool HasDailyReportComments(DailyReport m)
        {
            return m.CommentTotal > 0;
        }

        private static object ToBooksListItem(BooksList m)
        {
            return new { m.Id, m.BooksName, m.AddTime };
        }

    }
}
