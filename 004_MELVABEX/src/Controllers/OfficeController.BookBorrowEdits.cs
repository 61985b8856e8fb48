/*
 * Edits and deletes book borrow records and books, keeping each book's BorrowCount and
 * InventoryQuantity in step with the borrow's detail lines. Each action takes the factory's
 * transactional repository and attaches it to every entity before Update, Delete or Save. It
 * commits all changes with one SubmitChange at the end. The two update actions write only on PUT
 * requests.
 */
using MELVABEX.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using Brivenex.QDF.IDAL;
using NHibernate.Linq;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Type;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Dynamic;
namespace MELVABEX.Controllers
{
	public partial class OfficeController : BaseController
	{
		public ActionResult UpdateBooksBorrow(ICBCRMQueryFactory factory, BooksBorrow model)
		{
			if (Request.HttpMethod == "PUT")
			{
				ITranRepository repository = factory.Repository;
				{
					List<Books> books = model.Details.QueryFrom<Books>(factory, b => model.Details.Select(d => d.BooksId.Value).Contains(b.Id)).ToList();
					List<long> bids = new List<long>();
					if(model.Details != null)
						model.Details.ForEach(mm=>bids.Add(mm.BooksId.Value));
					
					// The new detail quantities are applied first: each line moves its Number from
					// inventory into the borrowed count of the matching book.
					model.Details.ForEach(m =>
						{
							foreach (var b in books)
							{
								if (m.BooksId.Value == b.Id)
								{
									b.BorrowCount += m.Number;
									b.InventoryQuantity -= m.Number;
									break;
								}
							}
						});
					model.Repository = factory.Repository;
					model.Update();
					books.ForEach(b =>
						{
							b.Repository = factory.Repository;
							b.Update();
						});
					// The previously stored lines of this borrow are then undone, restoring
					// inventory by their returned plus unreturned counts. Example: an old line
					// with Number 3, ReturnNumber 1 and NotReturnNumber 2, and a new Number of 5,
					// give BorrowCount +5-3 = +2 and InventoryQuantity -5+3 = -2.
					var olds = new BooksList().QueryFrom<BooksList>(factory, l => l.BelongId.Value == model.Id);
					if(olds.Count()>0)
					{
						foreach(var list in olds)
						{
							// Only books loaded for the new details can be matched here.
							var temp = books.Where(bo => list.BooksId == bo.Id).SingleOrDefault();
							if(temp!=null)
							{
								temp.BorrowCount -= list.Number;
								temp.InventoryQuantity += list.ReturnNumber;
								temp.InventoryQuantity += list.NotReturnNumber;
							}	
						}
					}

					books.ForEach(b =>
					{
						b.Repository = factory.Repository;
						b.Update();
					});


					// The old lines are deleted and replaced by the posted details, not merged
					// with them.
					olds.ForEach(l => 
					{ 
						l.Repository=factory.Repository; 
						l.Delete(); 
					});
					// New lines start fully unreturned, with ReturnNumber 0 and NotReturnNumber
					// equal to Number, and are stamped with the borrower and the borrow time.
					model.Details.ForEach(m =>
					{
						m.Repository = factory.Repository;
						m.Direction = 0;
						m.BelongId = model.Id;
						m.ReturnNumber = 0;
						m.NotReturnNumber = m.Number;
						m.AddBy = model.BorrowBy;
						m.AddTime = model.BorrowTime;
						m.Save(null);
					});
					repository.SubmitChange();
				}
			}
			return ToJson(true, "", "", model, ret => ret.OnParseProp += OnParseUser("AddBy,BorrowBy"));
		}
		public ActionResult DeleteBooksBorrow(ICBCRMQueryFactory factory, long id)
		{
			ITranRepository repository = factory.Repository;
			{
				List<Books> books = new Books().QueryFrom<Books>(factory);
				List<long> bids = new List<long>();
				new BooksList().QueryFrom<BooksList>(factory, l => l.BelongId.Value == id).ForEach(e =>
					{
						bids.Add(e.BooksId.Value);
					});
				// Each stored line is reversed against the full book list, adding its whole Number
				// back to inventory.
				new BooksList().QueryFrom<BooksList>(factory, l => l.BelongId.Value == id).ForEach(m =>
					{
						foreach (var b in books)
						{
							if (m.BooksId.Value == b.Id)
							{
								b.BorrowCount -= m.Number;
								b.InventoryQuantity += m.Number;
								break;
							}
						}
					});
				books.ForEach(b =>
					{
						b.Repository = factory.Repository;
						b.Update();
					});
				// BelongId is cleared before each line is deleted, and the lines are removed
				// before the parent borrow record.
				new BooksList().QueryFrom<BooksList>(factory, l => l.BelongId.Value == id)
					 .ForEach(l => { l.BelongId = null; l.Repository = factory.Repository; l.Delete(); });
				new BooksBorrow().QueryFrom<BooksBorrow>(factory, id).Delete();
				repository.SubmitChange();
			}
			return ToJson(true);
		}
		public ActionResult UpdateBooks(ICBCRMQueryFactory factory, Books m)
		{
			if (Request.HttpMethod == "PUT")
			{
				ITranRepository repository = factory.Repository;
				{
					m.Repository = factory.Repository;
					m.Update();
					repository.SubmitChange();
				}
			}
			return ToJson(true, "", "", m, ParseAddByAction);
		}
		public ActionResult DeleteBooks(ICBCRMQueryFactory factory, long id)
		{
			ITranRepository repository = factory.Repository;
			{
				// The delete goes through an Id query, so an unknown id deletes nothing and still
				// returns success.
				new Books().QueryFrom<Books>(factory, d => d.Id == id).ForEach(d => { d.Repository = factory.Repository; d.Delete(); });
				repository.SubmitChange();
			}
			return ToJson(true);
		}
	}
}
