/*
 * Converts a DataTable into a list of HRDestData, one per row in row order, reading the first four
 * columns by position as name, group name, date and id; a DBNull cell leaves that property at its
 * default.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.LinqToHqlProvider;
using System.Data;
using Brivenex.QDF.Core;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// hr控制器
    /// </summary>
    public partial class HRController : BaseController
    {
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected List<HRDestData> DataTableToListForHRDesk(DataTable dt)
        {
            var drdealist = new List<HRDestData>();
            foreach (DataRow row in dt.Rows)
            {
                var hrDateSetEntity = new HRDestData();
                if (row[0] != DBNull.Value)
                {
                    hrDateSetEntity.Name = row[0].ToString();
                }
                if (row[1] != DBNull.Value)
                {
                    hrDateSetEntity.GroupName = row[1].ToString();
                }
                if (row[2] != DBNull.Value)
                {
                    // The cast needs a boxed DateTime; any other non-null type throws
                    // InvalidCastException.
                    hrDateSetEntity.Date = (DateTime)row[2];
                }
                if (row[3] != DBNull.Value)
                {
                    // Unboxing needs an exact Int64, so an Int32 value throws here instead of
                    // widening.
                    hrDateSetEntity.Id = (long)row[3];
                }
                drdealist.Add(hrDateSetEntity);
            }
            // An empty table gives an empty list.
            return drdealist;
        }
    }
}
