/*
 * Turns each row of a DataTable into a new T, copying every cell whose column name matches a
 * public property of T, and returns the objects in row order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using Spring.Context.Support;
using MELVABEX.Utility;
using NHibernate;
using NHibernate.Criterion;
 
namespace MELVABEX.Controllers
{
    public partial class ProductController : BaseController
    {
    }
    /// <summary>
    ///     ListConvert
    /// </summary>
    ///数据表转换成列表
    public class GetIList<T>
        where T : new()
    {
        public static List<T> GetList(DataTable table)
        {
            List<T> items = new List<T>();

            T model;

            model = default(T);

            PropertyInfo[] propertys = null;

            string pn = string.Empty;

            foreach (DataRow item in table.Rows)
            {
                model = new T();

                // Properties are looked up again for each row.
                propertys = model.GetType().GetProperties();

                foreach (PropertyInfo pi in propertys)
                {
                    pn = pi.Name;

                    if (table.Columns.Contains(pn))
                    {
                        object val = item[pn];

                        // DBNull and empty-string cells both print as empty, so they are skipped
                        // and the property keeps its default. Any other cell must be assignable to
                        // the property's type, or SetValue throws.
                        if (!val.ToString().Equals(""))
                            pi.SetValue(model, val, null);
                    }
                }

                items.Add(model);
            }

            // A table with no rows yields null, not an empty list, so callers must check for null.
            if (items.Count != 0)
            {
                return items;
            }
            return null;
        }
    }
}
