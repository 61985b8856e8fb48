/*
 * Saves a book and its BooksList rows through CommServiceT.Op.Save, which is given the posted
 * JSON, a group string and two callbacks. The first callback gets the book being saved. When
 * CloaeBorrowICRE is false and the user holds authorization 4053003, it deletes the book's BooksIC
 * and BooksList rows and ends there. Otherwise it writes a BooksIC link, gives new books a BookNo,
 * and keeps a single BooksList row in step when IsSync is 1. The second callback deletes a book's
 * list rows and logs it. BooksListSave passes list data to the same helper without callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models;
using Brivenex.QDF.IDAL;
using Brivenex.QDF.Core;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using Newtonsoft.Json;
using Spring.Context.Support;
using Spring.Context;
using Common.Logging;
using Common.Logging.Configuration;
using NHibernate.Linq;
using NPOI.HSSF.UserModel;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    public partial class OfficeController : BaseController
    {
        #region 图书
        /// <summary>
        /// 保存图书
        /// </summary>
        /// <param name="jOfficePropParent"></param>
        /// <param name="jGroupProp"></param>
        /// <returns></returns>
        [HttpPost, Posted("jOfficePropParent")]
        public JsonResult Save(JObject jOfficePropParent, string jGroupProp)
        {
            // ret.Data takes whatever Save returns. The first callback sets Code and Result on
            // this ret directly, not on its own result parameter.
            SysActionResult ret = new SysActionResult();
            
            // A null jGroupProp is passed on as an empty string.
            ret.Data = CommServiceT.Op.Save<Books,BooksList>(user, "Office", jOfficePropParent, jGroupProp ?? "",
                 delegate(SysActionResult result, Books books, ref bool handled)
                 {
                     // The authorization check runs only when CloaeBorrowICRE is false.
                     if (!CloaeBorrowICRE && user.HasAuthorize(4053003L))
                     {
                         // EnableIgnoreVersion is switched on before the removals and is not
                         // switched back off inside this callback.
                         IBooksService.EnableIgnoreVersion = true;
                         IList<BooksList> old = IBookListService.GetByHQL("from BooksList f where f.BooksId = ? ", books.Id);
                         IList<BooksIC> oc = IBooksICService.GetByHQL("from BooksIC where BId = ?", books.Id);
                         // Link rows go first, then list rows. Setting handled and returning skips
                         // the create and modify logic below, so no new BooksIC link is written on
                         // this path.
                         IBooksICService.Remove(oc);                        
                         IBookListService.Remove(old);                        
                         handled = true;
                         return;
                     }
                     else
                     {

                         #region 填充父字段，子字段数据
                         // Every save that reaches this branch writes a BooksIC row pairing
                         // books.Id with ICID, and it does so before the create or modify switch
                         // runs.
                         BooksIC bic = new BooksIC();
                         bic.BId = books.Id;
                         bic.ICID = ICID;
                         IBooksICService.SaveOrUpdate(bic);
                         // An Id of 0 picks Create and any other Id picks Modify. For example, a
                         // posted book with Id 0 gets a new BookNo.
                         switch (books.Id == 0 ? ConstVal.OprState.Create : ConstVal.OprState.Modify)
                         {
                             case ConstVal.OprState.Create:
                                 // GetCode gets a selector that reads BookNo from another Books
                                 // instance.
                                 books.BookNo = GetCode<Books>(delegate(Books other)
                                 {
                                     return other.BookNo;
                                 });
                                 // For synced books, the book is saved first and then its Id,
                                 // Number and TotalMoney are copied into a new BooksList row.
                                 if (books.IsSync == 1)
                                 {
                                     IBooksService.SaveOrUpdate(books);
                                     BooksList bt = new BooksList();
                                     bt.Number = books.Number;
                                     bt.BooksId = books.Id;
                                     bt.TotalMoney = books.TotalMoney;
                                     IBookListService.SaveOrUpdate(bt);
                                     handled = true;
                                     return;
                                 }
                                 else
                                 {
                                     // The DetailList size is checked: 0 entries sets code 30037,
                                     // 21 or more sets 30039, and 5 entries sets no code. In every
                                     // case the book is still saved below and handled stays false.
                                     var bl = from t in jOfficePropParent["DetailList"] select t;
                                     int count = bl.Count();
                                     if (count == 0)
                                     {
                                         ret.Code = "30037";
                                         ret.Result = false;
                                     }
                                     else if (count > 20)
                                     {
                                         ret.Code = "30039";
                                         ret.Result = false;
                                     }
                                 }
                                 IBooksService.SaveOrUpdate(books);
                                 break;
                             case ConstVal.OprState.Modify:
                                 if (books.IsSync == 1)
                                 {
                                     IBooksService.SaveOrUpdate(books);
                                     // Only the first matching list row is updated, even if the
                                     // query returns several.
                                     IList<BooksList> old = IBookListService.GetByHQL("from BooksList f where f.BooksId = ? ", books.Id);
                                     BooksList list;
                                     decimal? totalMoney;
                                     // A synced book with no list row yet gets a new one built
                                     // from the same fields.
                                     if (old.Count == 0)
                                     {
                                         list = new BooksList();
                                         list.BooksId = books.Id;
                                         list.TotalMoney = books.TotalMoney;
                                         list.Number = books.Number;
                                         IBookListService.SaveOrUpdate(list);
                                     }
                                     else
                                     {
                                         list = old[0];
                                         // The stored row takes the book's Number and TotalMoney,
                                         // as on the create path.
                                         totalMoney = books.TotalMoney;
                                         list.TotalMoney = totalMoney;
                                         list.Number = books.Number;
                                         IBookListService.SaveOrUpdate(list);
                                     }
                                     

                                     handled = true;
                                     return;
                                 }
                                 else
                                 {
                                     // Same size rules as on create. On this path the callback
                                     // does not save the book itself, and handled stays false.
                                     var bl = from t in jOfficePropParent["DetailList"] select t;
                                     int count = bl.Count();
                                     if (count == 0)
                                     {
                                         ret.Code = "30037";
                                         ret.Result = false;
                                     }
                                     else if (count > 20)
                                     {
                                         ret.Code = "30039";
                                         ret.Result = false;
                                     }
                                 }
                                 break;
                             default: break;
                         }
                     }
                     #endregion

                 }, delegate(SysActionResult result, Books obooks, ref bool handled)
                 {
                     // Every BooksList row whose BooksId matches is removed one at a time, and
                     // then a log entry with the book's name is written.
                     var q = from d in DbService.GetQueryableEntities<BooksList>() where d.BooksId == obooks.Id select d;
                     foreach (BooksList booklist in q)
                     {
                         IBookListService.Remove(booklist);
                     }
                     SaveLog<Books>("删除图书列表(" + obooks.Name + ")", obooks);
                 });
            
            // The collected ret is serialized as the JSON response.
            return Json(ret);
        }
        #endregion

        #region 图书列表
        /// <summary>
        /// 保存图书列表
        /// </summary>
        /// <param name="jGroupPropParent"></param>
        /// <param name="jGroupProp"></param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult BooksListSave(JObject jGroupPropParent, string jGroupProp)
        {
            SysActionResult ret = new SysActionResult();
            // No callbacks are supplied, and a null jGroupProp again becomes an empty string.
            ret.Data = CommServiceT.Op.Save<BooksList,BookType>(user, "OfficeList", jGroupPropParent, jGroupProp ?? "" );
            return Json(ret);
        }
        #endregion


    }
}
