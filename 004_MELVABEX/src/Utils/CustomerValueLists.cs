using System.Collections.Generic;
using System.Linq;
using Brivenex.QDF.LinqToHqlProvider;
using MELVABEX.Models.Entity;

namespace MELVABEX.Utils
{
    /// <summary>An entry of a customer value list: the value a customer stores and its text.</summary>
    public class CustomerValueItem<T>
    {
        public T Value { get; set; }
        public string Text { get; set; }
    }

    /// <summary>The enabled entries of the dictionaries of ids, in their order.</summary>
    public static class DictionaryEntries
    {
        public static List<DictionaryData> Enabled(params long[] ids)
        {
            return MELVABEXAppContext.GetQueryFactory().Query<DictionaryData>().Where(d => d.DictionaryId.In(ids) && d.Enable).OrderBy(d => d.Sort).ToList();
        }
    }

    /// <summary>
    /// The reasons a customer goes back to the public pool (its HighSeasStatus): the enabled entries of their
    /// dictionary, value the entry's code, text its data. No script gives the list, so the dictionary id is chosen
    /// here beside the other dictionary roots (1001xx).
    /// </summary>
    public static class ReturnReason
    {
        public const long DictionaryId = 100160;

        public static List<CustomerValueItem<object>> GetReasons()
        {
            return DictionaryEntries.Enabled(DictionaryId)
                .Select(d => new CustomerValueItem<object> { Value = d.Code, Text = d.Data }).ToList();
        }
    }

    /// <summary>
    /// The states of the relation with a customer (its RelationStatus, a number): the enabled entries of their
    /// dictionary whose code is that number, text the entry's data; the dictionary id is chosen as above.
    /// </summary>
    public static class CustomerRelationStatus
    {
        public const long DictionaryId = 100161;

        public static List<CustomerValueItem<int>> GetCustomerRelationStatus()
        {
            var list = new List<CustomerValueItem<int>>();
            int value;
            foreach (var d in DictionaryEntries.Enabled(DictionaryId))
                if (int.TryParse(d.Code, out value))
                    list.Add(new CustomerValueItem<int> { Value = value, Text = d.Data });
            return list;
        }
    }
}
