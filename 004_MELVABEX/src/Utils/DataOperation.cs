using System;
using System.Linq;
using System.Linq.Expressions;
using Brivenex.QDF.IDAL;
using MELVABEX.Models.Entity;

namespace MELVABEX.Utils
{
    /// <summary>What an operation's handlers (SysActionResult.OnOperation / OnCompleted) are handed; a handler that takes the record up sets Handled.</summary>
    public class OperationEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    /// <summary>
    /// The operation protocol the document library's deletes and restores run through (KnowledgeController.DocumentApi):
    /// Execute runs a body for a result, the records the body deletes (del) or moves to the recycle bin
    /// (Documents.DelAll) are first handed to the result's OnOperation handlers, the body reports the end
    /// with NotifyCompleted; an error ends the operation with the result's message.
    /// </summary>
    public static class DataOperation
    {
        [ThreadStatic]
        private static SysActionResult current;

        public static void Execute(this IRepository repository, SysActionResult ret, Action<SysActionResult> body)
        {
            var outer = current;
            current = ret;
            try
            {
                body(ret);
                var tran = repository as ITranRepository;
                if (tran != null) tran.SubmitChange();
            }
            catch (Exception e)
            {
                ret.Result = false;
                ret.Message = e.Message;
            }
            finally
            {
                current = outer;
            }
        }

        /// <summary>Hands the record to the running operation's OnOperation handlers (none outside an operation).</summary>
        public static bool Assemble(object model)
        {
            return current != null && current.RaiseOperation(model);
        }

        /// <summary>Deletes the record, within the running operation.</summary>
        public static void del<T>(this Basic<T> entity)
        {
            Assemble(entity);
            entity.Delete();
        }

        /// <summary>The query filtered by the predicate when the condition holds for it, else the query itself.</summary>
        public static IQueryable<T> WhereIf<T>(this IQueryable<T> query, Func<IQueryable<T>, bool> condition, Expression<Func<T, bool>> predicate)
        {
            return condition(query) ? query.Where(predicate) : query;
        }

        /// <summary>Whether the category has sub-categories among these.</summary>
        public static bool HasChild(this IQueryable<DocCategory> categories, DocCategory category)
        {
            return categories.Where(c => c.Parent.Id == category.Id).Count() > 0;
        }
    }
}
