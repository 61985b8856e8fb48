using System;
using System.Collections;
using System.Linq;
using MELVABEX.Models.Entity;

namespace MELVABEX.Utils
{
    /// <summary>
    /// Inserts imported records through the application's repository: a record's new (unsaved)
    /// referenced entities are saved before it.
    /// </summary>
    public class DevPubNhibernateHelper : IDisposable
    {
        public void Insert(IEnumerable items)
        {
            var repository = MELVABEXAppContext.GetQueryFactory().NRepository;
            foreach (var item in items)
            {
                foreach (var prop in item.GetType().GetProperties().Where(p => typeof(Basic<long>).IsAssignableFrom(p.PropertyType) && p.Name != "AddBy"))
                {
                    var related = prop.GetValue(item) as Basic<long>;
                    if (related != null && related.Id == 0)
                        repository.Save(related);
                }
                repository.Save(item);
            }
        }

        public void Dispose()
        {
        }
    }
}
