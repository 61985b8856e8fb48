/*
 * Records the return of textbook lines and undoes such a return by keeping three sets of counters
 * in step: each line's parent issue line (returned and not-returned quantities) and each book's
 * inventory quantity. Saving a return persists every line, then moves its quantity from
 * not-returned to returned on the matching parent, then adds it back to stock. Deleting applies
 * the opposite adjustments. A separate property handler serializes a user as a small JSON object
 * with name and id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.IDAL;
using Brivenex.QDF.LinqToHqlProvider;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    public partial class OfficeController : BaseController
    {
        #region 教材退还
        #region  _Books_return_add_list
        /// <summary>
        /// Every line in the list must carry a ParentId and a BooksId; parents and books are
        /// fetched in one query each, using the collected ids.
        /// </summary>
        private void SaveBooksReturnList(MELVABEX.Models.Entity.BooksReturn model, ICBCRMQueryFactory factory, List<BooksList> list)
        {
            List<long> ids = new List<long>();
            list.ForEach(m => ids.Add(m.ParentId));

            IQueryable<BooksList> blist2 = factory.Repository.Queryable<BooksList>().Where(m => ids.Contains(m.Id));

            list.ForEach(m =>
            {
                // Each line is saved with this return's id, returner and time before its parent's
                // totals are changed.
                m.Repository = factory.Repository;
                m.Direction = 1;
                m.BelongId = model.Id;
                m.AddBy = model.ReturnBy;
                m.AddTime = model.ReturnTime;
                m.Save(null);
                foreach (BooksList a in blist2)
                {
                    if (a.Id == m.ParentId)
                    {
                        a.Repository = factory.Repository;
                        // Example: a parent with ReturnNumber 0 and NotReturnNumber 10 and a line
                        // of Number 3 ends at 3 and 7; two lines with the same parent both adjust
                        // it.
                        a.ReturnNumber = a.ReturnNumber + m.Number;
                        a.NotReturnNumber = a.NotReturnNumber - m.Number;
                        a.Update();
                        break;
                    }
                }
            });
            List<long> bids = new List<long>();
            // BooksId.Value throws when a line has no book, so a line without a book stops the
            // method partway, after the line saves have run.
            list.ForEach(m => bids.Add(m.BooksId.Value));
            var books = (factory.Repository.Queryable<Books>().Where(m => bids.Contains(m.Id))).ToList();
            list.ForEach(m =>
            {
                foreach (Books b in books)
                {
                    if (m.BooksId.Value == b.Id)
                    {
                        // Several lines for the same book each add their quantity; e.g. stock 20
                        // plus lines of 3 and 2 gives 25.
                        b.InventoryQuantity = b.InventoryQuantity + m.Number;
                        break;
                    }
                }
            });
            // Each book is written once, after all of its additions.
            books.ForEach(n => { n.Repository = factory.Repository; n.Update(); });
        }
        #endregion
        #region  教材 退还/删除
        /// <summary>
        /// Reverses the counter changes of SaveBooksReturnList for the given lines; it does not
        /// remove the line records themselves.
        /// </summary>
        private void DeleteBooksReturnList(ICBCRMQueryFactory factory, List<BooksList> list)
        {
            List<long> bids = new List<long>();
            List<long> pids = new List<long>();
            list.ForEach(m =>
            {
                bids.Add(m.BooksId.Value);
                pids.Add(m.ParentId);
            });
            var books = factory.Repository.Queryable<Books>().Where(m => bids.Contains(m.Id)).ToList();
            var pblist = factory.Repository.Queryable<BooksList>().Where(m => pids.Contains(m.Id)).ToList();
            list.ForEach(m =>
            {
                foreach (Books b in books)
                {
                    if (m.BooksId.Value == b.Id)
                    {
                        // Example: stock 25 less a line of 3 gives 22, and that line's parent
                        // moves 3 from returned back to not-returned.
                        b.InventoryQuantity = b.InventoryQuantity - m.Number;
                        break;
                    }
                }
                foreach (BooksList p in pblist)
                {
                    if (p.Id == m.ParentId)
                    {
                        p.NotReturnNumber = p.NotReturnNumber + m.Number;
                        p.ReturnNumber = p.ReturnNumber - m.Number;
                    }
                }
            });
            // Books and parents are written only after every line has been applied in memory.
            books.ForEach(n => { n.Repository = factory.Repository; n.Update(); });
            pblist.ForEach(n => { n.Repository = factory.Repository; n.Update(); });
        }
        #endregion
        #endregion

        /// <summary>
        /// Handles two property names the same way, writing the user as an object with full name
        /// and id under the property's own name.
        /// </summary>
        private static void ParseUserProp(object sender, ParsePropEventArgs args)
        {
            if (args.PropName.Equals(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2854)))
            {
                var model = args.Val as MELVABEX.Models.Entity.User;
                if (model != null)
                {
                    JObject jn = new JObject();
                    jn.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2728), model.FullName);
                    jn.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2658), model.Id);
                    args.JObject.Add(args.PropName, jn);
                }
                // Handled is set even when the value is not a User, so nothing is written for that
                // property in that case.
                args.Handled = true;
            }
            if (args.PropName.Equals(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(308572)))
            {
                var model = args.Val as MELVABEX.Models.Entity.User;
                if (model != null)
                {
                    JObject jo = new JObject();
                    jo.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2728), model.FullName);
                    jo.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2658), model.Id);
                    args.JObject.Add(args.PropName, jo);
                }
                args.Handled = true;
            }
        }
    }
}
