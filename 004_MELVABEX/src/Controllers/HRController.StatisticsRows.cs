/*
 * Builds the rows of an HR statistics report from state that the caller loads into public fields
 * before any method runs. AddShowData turns dictionary entries into CList states. AddArchiveRow
 * writes one Archivedt row per state, with a customer count for each user column. ContainsEmployee
 * filters employees by Ids. AddUserData works out an employee's length of service and points
 * totals, then appends the result to userList.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Runtime.CompilerServices;
using MELVABEX.Models;
using MELVABEX.Utils;
using Brivenex.QDF.IDAL;
using MELVABEX.Utility;
using FluentValidation.Results;
using System.Data;
using MELVABEX.Models.Entity;
using Spring.Context;
using Spring.Context.Support;
using Common.Logging;
using Newtonsoft.Json;
using NHibernate.Criterion;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;

namespace MELVABEX.Controllers
{
    public partial class HRController : BaseController
    {
        private sealed partial class StatisticsRowScope
        {
            // The host's locals this class was split off with.
            public System.Collections.Generic.List<ShowData> CList;
            public System.Collections.Generic.List<UserData> userList;
            public System.Collections.Generic.List<long> Ids;
            public DataTable Archivedt;
            public DataSet IntegralList, AddIntegralList, DelIntegralList;
            public long[] uIds;
            public DateTime bTimes, eTimes;
            public ICBCRMQueryFactory factory;
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void AddShowData(DictionaryData m)
            {
                ShowData ShowData = null;
                ShowData = new ShowData();
                ShowData.state = m.Id;
                ShowData.Name = m.Data;
                CList.Add(ShowData);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void AddArchiveRow(ShowData c)
            {
                // Column 0 holds the state name, and column j (from 1 on) belongs to the user
                // uIds[j - 1]. So uIds needs at least Columns.Count - 1 entries, in column order.
                DataRow row = Archivedt.NewRow();
                row["PersonStates"] = c.Name;
                for (int j = 1; j < Archivedt.Columns.Count; j++)
                {
                    // These are declared inside the loop so each query's lambda captures this
                    // cell's values.
                    long id = uIds[j - 1];
                    long state = c.state;
                    var q = factory.Query<Customer>(false);
                    // This runs one count query per cell, so a report with 5 states and 8 users
                    // sends 40 queries. Both time bounds are exclusive.
                    row[j] = q.Count(re => re.InRecycleBin == false && re.StageId == state && re.AddBy.Id == id && re.AddTime > bTimes && re.AddTime < eTimes);
                }
                Archivedt.Rows.Add(row);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool ContainsEmployee(EmployeeData p)
            {
                return Ids.Contains(p.Id);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void AddUserData(EmployeeData c)
            {
                var d = new UserData();
                int intYear = 0;
                d.Name = c.Name;
                // Hiredate is nullable, so .Value throws when no hire date is set.
                d.entryTime = c.Hiredate.Value;
                var nowdate = DateTime.Now;
                TimeSpan t1 = new TimeSpan(nowdate.Ticks);
                var p = c.Hiredate.Value;
                TimeSpan t2 = new TimeSpan(p.Ticks);
                // Duration makes the difference positive, so a hire date in the future still gives
                // a positive span.
                TimeSpan t3 = t1.Subtract(t2).Duration();
                // Any whole hours left over count as an extra day, but minutes alone do not. For
                // example, 400 days 5 hours gives 401, while 10 days 30 minutes gives 10.
                if (t3.Hours > 0)
                {
                    intYear = t3.Days + 1;
                }
                else
                {
                    intYear = t3.Days;
                }
                d.SerivceDate = intYear.ToString();
                // This splits the day count on 365-day years. For example, 401 gives year "1" and
                // day "36", and 365 gives year "1" and day "0".
                int years = intYear / 365;
                int j = intYear % 365;
                String year = "0";
                string day = "0";
                if (years > 0)
                {
                    year = years.ToString();
                }
                if (j > 0)
                {
                    day = j.ToString();
                }
                d.SerivceYear = year;
                d.SerivceDay = day;
                int userInt = 0;
                foreach (DataRow row in IntegralList.Tables[0].Rows)
                {
                    // UserId is compared as text. If several rows match, the last one wins, and
                    // with no match the value stays 0.
                    if (row["UserId"].ToString() == c.Id.ToString())
                    {
                        userInt = Convert.ToInt32(row["IntegralValue"]);
                    }
                }
                d.Integral = userInt;
                d.num = Convert.ToString(c.No);
                d.dept = Convert.ToString(c.DepartmentName);
                int addCount = 0;
                int AddInt = 0;
                foreach (DataRow row in AddIntegralList.Tables[0].Rows)
                {
                    if (row["UserId"].ToString() == c.Id.ToString())
                    {
                        addCount = Convert.ToInt32(row["IntegralCount"]);
                        AddInt = Convert.ToInt32(row["IntegralValue"]);
                    }
                }
                d.AddCount = addCount;
                d.AddIntegral = AddInt;
                int delCount = 0;
                int delInt = 0;
                foreach (DataRow row in DelIntegralList.Tables[0].Rows)
                {
                    if (row["UserId"].ToString() == c.Id.ToString())
                    {
                        // The count adds up over all matching rows, while the points value keeps
                        // only the last matching row's value.
                        delCount += Convert.ToInt32(row["IntegralCount"]);
                        delInt = Convert.ToInt32(row["IntegralValue"]);
                    }
                }
                d.DelCount = delCount;
                d.DelIntegral = delInt;
                userList.Add(d);
            }
        }
    }
}
