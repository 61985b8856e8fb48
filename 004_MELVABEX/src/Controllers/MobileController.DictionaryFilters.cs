/*
 * Static helpers that select dictionary rows by one fixed DictionaryId, read their sort key and
 * project them into a slim item. There are ten id values, each with three helpers: a predicate, a
 * sort-key getter and a projection. The three helpers for an id differ from those of every other
 * id only in the constant they compare against. The sort and projection bodies are identical
 * across all ten ids.
 */
using MELVABEX.Models.Entity;

namespace MELVABEX.Controllers
{
    public partial class MobileController : BaseController
    {
        #region 字典数据筛选
        /// <summary>
        /// Exact equality on DictionaryId, so a row passes only when it carries this one id; there
        /// is no range or parent matching.
        /// </summary>
        private static bool IsDictionary100009(DictionaryData d)
        {
            return d.DictionaryId == 100009L;
        }

        /// <summary>
        /// Returns Sort as is, so a row with no Sort yields null rather than a default; ordered
        /// with the default nullable comparer, such rows come before every numbered row.
        /// </summary>
        private static int? GetSort100009(DictionaryData d)
        {
            return d.Sort;
        }

        /// <summary>
        /// Keeps only Id, Data and DictionaryId and drops Sort, so any ordering by Sort has to
        /// happen before this projection. In one assembly, anonymous objects with the same property
        /// names, types and order share one type, so items from all ten projections have the same
        /// shape.
        /// </summary>
        private static object ToDictionaryItem100009(DictionaryData d)
        {
            return new { d.Id, d.Data, d.DictionaryId };
        }

        private static bool IsDictionary100017(DictionaryData d)
        {
            return d.DictionaryId == 100017L;
        }

        private static int? GetSort100017(DictionaryData d)
        {
            return d.Sort;
        }

        private static object ToDictionaryItem100017(DictionaryData d)
        {
            return new { d.Id, d.Data, d.DictionaryId };
        }

        private static bool IsDictionary100025(DictionaryData d)
        {
            return d.DictionaryId == 100025L;
        }

        private static int? GetSort100025(DictionaryData d)
        {
            return d.Sort;
        }

        private static object ToDictionaryItem100025(DictionaryData d)
        {
            return new { d.Id, d.Data, d.DictionaryId };
        }

        /// <summary>
        /// The id constants do not follow numeric order in this file, so do not expect the triples
        /// to be sorted by id when adding or finding one.
        /// </summary>
        private static bool IsDictionary100103(DictionaryData d)
        {
            return d.DictionaryId == 100103L;
        }

        private static int? GetSort100103(DictionaryData d)
        {
            return d.Sort;
        }

        private static object ToDictionaryItem100103(DictionaryData d)
        {
            return new { d.Id, d.Data, d.DictionaryId };
        }

        private static bool IsDictionary100010(DictionaryData d)
        {
            return d.DictionaryId == 100010L;
        }

        private static int? GetSort100010(DictionaryData d)
        {
            return d.Sort;
        }

        private static object ToDictionaryItem100010(DictionaryData d)
        {
            return new { d.Id, d.Data, d.DictionaryId };
        }

        private static bool IsDictionary100075(DictionaryData d)
        {
            return d.DictionaryId == 100075L;
        }

        private static int? GetSort100075(DictionaryData d)
        {
            return d.Sort;
        }

        private static object ToDictionaryItem100075(DictionaryData d)
        {
            return new { d.Id, d.Data, d.DictionaryId };
        }

        private static bool IsDictionary100090(DictionaryData d)
        {
            return d.DictionaryId == 100090L;
        }

        private static int? GetSort100090(DictionaryData d)
        {
            return d.Sort;
        }

        private static object ToDictionaryItem100090(DictionaryData d)
        {
            return new { d.Id, d.Data, d.DictionaryId };
        }

        private static bool IsDictionary100076(DictionaryData d)
        {
            return d.DictionaryId == 100076L;
        }

        private static int? GetSort100076(DictionaryData d)
        {
            return d.Sort;
        }

        private static object ToDictionaryItem100076(DictionaryData d)
        {
            return new { d.Id, d.Data, d.DictionaryId };
        }

        private static bool IsDictionary100102(DictionaryData d)
        {
            return d.DictionaryId == 100102L;
        }

        private static int? GetSort100102(DictionaryData d)
        {
            return d.Sort;
        }

        private static object ToDictionaryItem100102(DictionaryData d)
        {
            return new { d.Id, d.Data, d.DictionaryId };
        }

        /// <summary>
        /// Same pattern as the other triples; a new id needs all three helpers, with only the
        /// constant changed.
        /// </summary>
        private static bool IsDictionary100008(DictionaryData d)
        {
            return d.DictionaryId == 100008L;
        }

        private static int? GetSort100008(DictionaryData d)
        {
            return d.Sort;
        }

        private static object ToDictionaryItem100008(DictionaryData d)
        {
            return new { d.Id, d.Data, d.DictionaryId };
        }
        #endregion
    }
}
