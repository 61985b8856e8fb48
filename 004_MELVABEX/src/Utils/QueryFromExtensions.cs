using System;
using System.Collections.Generic;
using System.Linq;
using MELVABEX.Models.Entity;

namespace MELVABEX.Utils
{
    /// <summary>
    /// Reads entities of type T through the query factory from any record or list (the receiver only
    /// names where the call is made): all of them, those the condition keeps, or the one with an id.
    /// The condition runs on the records read, so it may hold what the LINQ provider doesn't translate.
    /// </summary>
    public static class QueryFromExtensions
    {
        public static List<T> QueryFrom<T>(this object source, ICBCRMQueryFactory factory, Func<T, bool> condition = null) where T : Basic<long>
        {
            var all = factory.Query<T>().ToList();
            return condition == null ? all : all.Where(condition).ToList();
        }

        public static T QueryFrom<T>(this object source, ICBCRMQueryFactory factory, long id) where T : Basic<long>
        {
            var record = factory.Query<T>().Where(m => m.Id == id).ToList().FirstOrDefault();
            if (record != null)
            {
                record.Repository = factory.Repository;
            }
            return record;
        }
    }
}
