/*
 * Builds one statistics row per call in a table where column 0 holds the item name and each later
 * column counts one employee's records within a period. FillRow maps column i to the employee id
 * uIds[i - 1] and picks a count query by the item name. It runs that query through the factory and
 * appends the finished row to the table. All four fields must be set before FillRow is called.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Caching;
using System.Runtime.CompilerServices;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using NHibernate.Linq;
using System.Linq.Expressions;
using MELVABEX.Utility;
using Spring.Context;
using Spring.Context.Support;
using Brivenex.QDF.IDAL;
using System.Web.UI;
using Brivenex.QDF.Core;
using Newtonsoft.Json;
using NHibernate;
using NHibernate.Impl;
using NHibernate.Criterion;
using System.Data;
using System.Data.SqlClient;


namespace MELVABEX.Controllers
{
    public partial class HRController : BaseController
    {
        private sealed partial class ArchiveStatistics
        {
            // The host's locals this class was split off with: the table, the employees of its columns, the period, the factory.
            public DataTable Archivedt;
            /// <summary>
            /// Must hold at least Columns.Count - 1 ids, in column order, or the lookup inside
            /// FillRow goes out of range.
            /// </summary>
            public long[] uIds;
            /// <summary>
            /// Both bounds are exclusive in every query, so a record stamped exactly at bTimes or
            /// eTimes is not counted.
            /// </summary>
            public DateTime bTimes, eTimes;
            public MELVABEX.Utils.ICBCRMQueryFactory factory;
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void FillRow(string itemName)
            {
                // The new row has the table's schema but is not part of the table until Rows.Add
                // at the end.
                DataRow row = Archivedt.NewRow();
                row["ItemName"] = itemName;

                // Starts at 1 because column 0 is ItemName; with 4 columns, columns 1, 2 and 3
                // read uIds[0], uIds[1] and uIds[2].
                for (int i = 1; i < Archivedt.Columns.Count; i++)
                {
                    // Count runs its query at once, so each lambda sees the id of the current
                    // column.
                    long id = uIds[i - 1];
                    switch (itemName)
                    {
                        case "未回收公共客户池":
                            row[i] = factory.Query<Customer>().Count(m => m.InRecycleBin == false && m.AddBy.Id == id && m.AddTime > bTimes && m.AddTime < eTimes);
                            break;

                        case "未回收私有客户池":
                            // Same filter as the previous case plus non-null FirstSign and
                            // LastSign, so this count never exceeds that one for the same
                            // employee.
                            row[i] = factory.Query<Customer>().Count(m => m.InRecycleBin == false && m.AddBy.Id == id && m.FirstSign != null && m.LastSign != null && m.AddTime > bTimes && m.AddTime < eTimes);
                            break;

                        case "未回收联系人":
                            // Also queries Customer, but matches on Owner instead of AddBy.
                            row[i] = factory.Query<Customer>().Count(m => m.InRecycleBin == false && m.Owner == id && m.AddTime > bTimes && m.AddTime < eTimes);
                            break;

                        case "未回收销售机会":
                            row[i] = factory.Query<SalesOpportunities>().Count(m => m.InRecycleBin == false && m.OpportunitiesFollow == id && m.DiscoverDate > bTimes && m.DiscoverDate < eTimes);
                            break;

                        case "未回收合同":
                            row[i] = factory.Query<Contract>().Count(m => m.InRecycleBin == false && m.MySignPersion == id && m.SignAContractDate > bTimes && m.SignAContractDate < eTimes);
                            break;

                        case "未回收客户售后":
                            row[i] = factory.Query<DocumentaryOffer>().Count(m => m.InRecycleBin == false && m.DocumentaryEmployee == id && m.OfferDate > bTimes && m.OfferDate < eTimes);
                            break;

                        case "未回收电话":
                            row[i] = factory.Query<Calls>().Count(m => m.InRecycleBin == false && m.EmployeeId == id && m.CallsTime > bTimes && m.CallsTime < eTimes);
                            break;

                        case "未回收跟进":
                            row[i] = factory.Query<FollowUp>().Count(m => m.InRecycleBin == false && m.ReturnExecutor == id && m.ReturnTime > bTimes && m.ReturnTime < eTimes);
                            break;

                        case "未回收收文":
                            row[i] = factory.Query<CusServices>().Count(m => m.InRecycleBin == false && m.AddBy.Id == id && m.ByTime > bTimes && m.ByTime < eTimes);
                            break;

                        case "未回收投诉":
                            row[i] = factory.Query<Complaints>().Count(m => m.InRecycleBin == false && m.ComplainByEmployeeId == id && m.BeginTime > bTimes && m.BeginTime < eTimes);
                            break;

                        // An unknown item name leaves columns 1 and onward unset, yet the row is
                        // still added.
                        default:
                            break;
                    }
                }

                // Each call appends one row, so repeating an item name produces a duplicate row.
                Archivedt.Rows.Add(row);
            }
        }
    }
}
