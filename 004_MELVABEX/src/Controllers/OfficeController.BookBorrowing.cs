/*
 * Serves the book-borrowing actions of the office controller: a filtered, paged listing, a
 * validator for borrow records, and two update actions. Each public action first checks a
 * permission code and returns a failed JSON result when it is missing. The listing builds its
 * query step by step, adding one condition for each optional filter that was supplied. It then
 * orders by Id descending, pages the rows and serializes them, with the borrower and creator
 * fields expanded through callbacks. Both update actions hand the bound model to InitUpdate, and
 * the bad-bill action first sets State to 3.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web;

using System.IO;
using Brivenex.QDF.LinqToHqlProvider;
using System.Linq.Expressions;
using System.Data;
using Brivenex.QDF.Core.Collections;


namespace MELVABEX.Controllers
{
    using System.Web.Mvc;
    using MELVABEX.Utils;
    using MELVABEX.Models.Entity;

    public partial class OfficeController : BaseController
    {

        #region 书籍借阅


        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("查看书籍借阅列表")]
        public ActionResult BooksBorrow(MemberShip user,ICBCRMQueryFactory factory, string name, string borrowCount, string borrowMoney, string returnTime, int? state, int page = 1, int limit = 20)
        {
            if (!user.HasAuthorize(4054000L, 0L, AuthCheckBehavior.Return))
                return this.ToJson(false, "无权访问:需求：4054000", "", null, null);

            // The query carries data-authority metadata built from the same permission code and
            // the entity name.
            var query = factory.Create<BooksBorrow>(true,new DataAuthAdapterMetaData(4054000, "BooksBorrow", ""));
            // Records flagged as in the recycle bin are left out of every listing.
            query = query.Where(x => x.InRecycleBin == false);
            if (!string.IsNullOrEmpty(name))
            {
                // One keyword matches either the bill number or the borrower's full name.
                query = query.Where(x => x.BillNo.Contains(name) || x.BorrowBy.FullName.Contains(name));
            }

            int param = 0;
            if(!string.IsNullOrEmpty(borrowCount))
            {
                // borrowCount is "min,max", and each part applies only if it parses, so "5" sets
                // only an inclusive lower bound and ",10" or "x,10" sets only an inclusive upper
                // bound of 10.
                var borrowCounts = borrowCount.Split(',');
                int borrowCount1;
                if (int.TryParse(borrowCounts[0], out borrowCount1))
                {
                    query = query.Where(x => x.BorrowTotalCount >= borrowCount1);
                }
                int borrowCount2;
                if(borrowCounts.Length > 1 && int.TryParse(borrowCounts[1], out borrowCount2))
                {
                    query = query.Where(x => x.BorrowTotalCount <= borrowCount2);
                }
            }
            string[] arr = null;
            if (!string.IsNullOrEmpty(borrowMoney))
            {
                // Uses the same "min,max" convention as the count filter, parsed as decimals.
                arr = borrowMoney.Split(',');

                decimal borrowMoney1;
                if (decimal.TryParse(arr[0], out borrowMoney1))
                {
                    query = query.Where(x => x.BorrowTotalMoney >= borrowMoney1);
                }
                decimal borrowMoney2;
                if (arr.Length > 1 && decimal.TryParse(arr[1], out borrowMoney2))
                {
                    query = query.Where(x => x.BorrowTotalMoney <= borrowMoney2);
                }
            }
            DateTime now = DateTime.Now;
            DateTime bt = DateTime.Now; DateTime int_param = DateTime.Now;
            if (!string.IsNullOrEmpty(returnTime))
            {
                var arr1 = returnTime.Split(',');
                if (int.TryParse(arr1[0], out param))//最近几天要归还
                {
                    // The first part, N, sets an upper bound at 23:59:59 of the day N days before
                    // today, so "0" keeps records due back by the end of today.
                    bt = now.Date.AddHours(23).AddMinutes(59).AddSeconds(59).AddDays(-1 * param);
                    query = query.Where(x => x.PlanReturnTime<=bt);
                }
                if (arr1.Length > 1 && int.TryParse(arr1[1], out param))//从最近几天开始
                {
                    // The second part, M, sets a lower bound at midnight M days before today, so
                    // "3,10" keeps plans from midnight ten days ago through 23:59:59 three days
                    // ago.
                    int_param = now.Date.AddDays(-1 * param);
                    query = query.Where(x => x.PlanReturnTime >= int_param);
                }
            }
            if (state!=null)
            {
                // This filter is applied only when a state is given.
                query = query.Where(x => x.State == state);
            }

            // Rows come newest first by Id, and page and limit default to 1 and 20.
            var queryResult = query.OrderByDescending(x => x.Id).ToPagers<BooksBorrow>(page, limit);
            return this.ToJson(true, "", "", queryResult, (actionResult) =>
            {
                // Expands the BorrowBy user and the creator fields when the paged result is
                // serialized.
                actionResult.OnParseProp += OnParseUser("BorrowBy");
                ParseAddByAction(actionResult);
            });
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string validBooksBorrow(BooksBorrow model)
        {
            // Collects every error and joins them with spaces, so an empty string means the model
            // is valid.
            var message = "";
            List<string> messageList = new List<string>();
            List<BooksList> books = model.Bookslist;
            if (model.BorrowBy == null || model.BorrowBy.Id == 0)
            {
                messageList.Add("没有指定借阅人");
            }
            if (model.BorrowTime == null)
            {
                messageList.Add("没有填写借阅日期");
            }
            // The loop stops at the first book line that has no BooksId or a BorrowCount of zero
            // or less, so it reports at most one book-line error. Lines that pass before that
            // point get Direction reset to 0.
            foreach (BooksList b in books)
            {
                long? t1 = b.BooksId;
                if (t1 == null)
                {
                    messageList.Add("没有选定书籍");
                    break;
                }
                else
                {
                    if (b.BorrowCount <= 0)
                    {
                        messageList.Add("借阅数量必须大于0");
                        break;
                    }
                    b.Direction = 0;//为0时等同未选择
                }
            }
            if (messageList.Count > 0)
            {
                message = String.Join(" ", messageList);
            }
            return message;
            
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        [SysLogFilter("编辑书籍借阅")]
        public ActionResult BooksBorrowUpdate(MemberShip user, ICBCRMQueryFactory factory, BooksBorrow model, long id)
        {
            if (!user.HasAuthorize(4053003L, 0L, AuthCheckBehavior.Return))
                return this.ToJson(false, "无权访问:需求：4053003", "", null, null);
            InitUpdate(model);
            return this.ToJson(true, "提交成功", "");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        [SysLogFilter("设置图书借阅坏单")]
        public ActionResult BooksBorrowBad(MemberShip user, ICBCRMQueryFactory factory, BooksBorrow model, long id)
        {
            if (!user.HasAuthorize(4053003L, 0L, AuthCheckBehavior.Return))
                return this.ToJson(false, "无权访问:需求：4053003", "", null, null);
            // State 3 marks the record as a bad bill, and it is set before InitUpdate so the
            // update carries it.
            model.State = 3;
            InitUpdate(model);
            return this.ToJson(true, "提交成功", "");
        }

       
        #endregion


    }
}
