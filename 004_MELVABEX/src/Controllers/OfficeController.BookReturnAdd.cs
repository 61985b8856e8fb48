/*
 * Records returns of borrowed books from a JSON request: it saves the return rows, adds returned
 * quantities back to book stock, moves them from not-returned to returned on each parent borrow
 * line, and lowers the outstanding count and money of the matching borrow bill. The request is
 * walked several times through JsonHelper.JsonForeach, once per entity shape, so one payload feeds
 * id collection, the stock arithmetic and the saving. Books and parent lines are loaded once,
 * changed in memory, then given the shared repository and updated. SubmitChange is reached only on
 * the success path. The helper fills a borrow line's number, name, price and total from a loaded
 * book.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.Core;
using Brivenex.QDF.LinqToHqlProvider;
using FluentValidation;

namespace MELVABEX.Controllers
{
    public partial class OfficeController : BaseController
    {
        #region 归还备份

        /// <summary>
        /// 添加归还记录
        /// </summary>
        public ActionResult AddEquipReturn(ICBCRMQueryFactory queryFactory)
        {
            var user = MELVABEXSessionManager.Identity();
            var listNo = new List<string>();
            var borrows = new List<BooksBorrow>();
            var bids = new List<long>();
            var pids = new List<long>();
            var books = new List<Books>();
            var pblist = new List<BooksList>();
            var billNo = "";
            // Gathers the borrow bill number of every BookReturnCase entry; these numbers are only
            // used for the duplicate check below.
            JsonHelper.JsonForeach(Request, (BooksReturn m) =>
            {
                listNo.Add(m.BorrowBillNo);
            }, new
            {
                BookReturnCase = new BooksReturn(),
            });
            // Every BooksList entry must carry a BooksId, because reading Value on an empty
            // nullable throws.
            JsonHelper.JsonForeach(Request, (BooksList m) =>
            {
                bids.Add(m.BooksId.Value);
                pids.Add(m.ParentId);
            }, new
            {
                BooksList = new BooksList(),
            });
            // The distinct count differs from the full count when any bill number repeats; for
            // example, three entries with two distinct numbers are rejected before anything is
            // loaded or saved.
            if (listNo.Distinct().Count().CompareTo(listNo.Count) != 0)
            {
                return Json(new
                {
                    isSucc = false,
                    retMessage = "操作失败！添加记录数据中有相同的借阅单号！"
                });
            }
            if (bids.Count > 0)
            {
                // Each book and each parent line is loaded once by id, so several request lines
                // that point at the same record all add to one in-memory object.
                books = queryFactory.Query<Books>().Where(m => m.Id.In(bids)).ToList();
                pblist = queryFactory.Query<BooksList>().Where(m => m.Id.In(pids)).ToList();
                JsonHelper.JsonForeach(Request, (BooksList m) =>
                {
                    foreach (var item in books)
                    {
                        if (item.Id == m.BooksId.Value)
                        {
                            var count = item.InventoryQuantity;
                            // Stock grows by the returned number; for example, inventory 5 with a
                            // line Number of 2 becomes 7.
                            item.InventoryQuantity = count + m.Number;
                            break;
                        }
                    }
                    foreach (var item in pblist)
                    {
                        if (item.Id == m.ParentId)
                        {
                            // A line Number of 2 turns NotReturnNumber 3 and ReturnNumber 1 into 1
                            // and 3. This loop has no break, so every loaded parent with that id
                            // is changed.
                            item.NotReturnNumber = item.NotReturnNumber - m.Number;
                            item.ReturnNumber = item.ReturnNumber + m.Number;
                        }
                    }
                },
                new
                {
                    BooksList = new BooksList(),
                });
            }

            ICBCRMQueryFactory factory = queryFactory;

            // Each BookReturnCase entry is saved as it is read, and l collects the saved objects
            // for the check and bill update below.
            var l = JsonHelper.JsonForeach(Request, m =>
                {
                    factory.NRepository.Save(m);
                    return m;
                },
                new
                {
                    BookReturnCase = new BooksReturn(),
                });
            books.ForEach(m =>
            {
                m.Repository = factory.Repository;
                m.Update();
            });
            pblist.ForEach(m =>
            {
                m.Repository = factory.Repository;
                m.Update();
            });

            // If no return row was saved, the method returns failure here and does not reach
            // SubmitChange.
            if (l == null || l.Count == 0)
            {
                return Json(new
                {
                    isSucc = false,
                    retMessage = "添加记录失败！原因：图书记录表中未寻找到教学器材"
                });
            }

            // Only the first saved return record is applied to a borrow bill, even when the
            // request holds several.
            var model = l[0] as BooksReturn;
            billNo = model.BorrowBillNo;
            borrows = factory.Query<BooksBorrow>().Where(m => m.BillNo == billNo).ToList();
            new List<BooksReturn> { model }
                .ForEach(m =>
                {
                    billNo = m.BorrowBillNo;
                    foreach (var b in borrows)
                    {
                        if (b.BillNo != billNo)
                        {
                            continue;
                        }
                        b.Repository = factory.Repository;
                        // The bill's outstanding count and money drop by the amounts on this
                        // return.
                        b.NotReturnCount -= model.ReturnCount;
                        b.NotReturnMoney -= model.ReturnMoney;
                        // The borrow state is recomputed only after both outstanding figures have
                        // been reduced.
                        setBorrowState(b);
                        b.Update();
                        break;
                    }

                    model.InRecycleBin = false;
                    model.Update();
                });
            factory.Repository.SubmitChange();
            return Json(new
            {
                isSucc = true,
                retMessage = "添加归还记录成功"
            });
        }

        /// <summary>
        /// 根据器材信息填写书目编号、名称、单价和总价
        /// </summary>
        private void SetBooksListFromBooks(BooksList m, List<Books> blist)
        {
            // Lines without a book id, or whose book is not in blist, are left unchanged.
            if (!m.BooksId.HasValue)
            {
                return;
            }
            var book = blist.Find(m2 => m2.Id == m.BooksId);
            if (book == null)
            {
                return;
            }
            m.BookNo = book.BookNo;
            m.BooksName = book.Name;
            m.Price = book.BuyPrice.Value;
            // The total is the book's purchase price times the line quantity; for example, price
            // 12.5 and Number 4 give 50.
            m.TotalMoney = book.BuyPrice.Value * m.Number;
        }
        #endregion
    }
}
