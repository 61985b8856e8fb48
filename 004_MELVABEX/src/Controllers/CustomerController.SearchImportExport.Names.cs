// What CustomerController.SearchImportExport calls (customer search and save, the text import, the moves to another customer, sales protection), over the request's NHibernate session.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using NHibernate;
using NHibernate.Linq;
using NPOI.SS.UserModel;

namespace MELVABEX.Controllers
{
    public partial class CustomerController
    {
        private CustomerService CustomerService { get { return new CustomerService(); } }

        private DictionaryService DictionaryService { get { return new DictionaryService(); } }

        /// <summary>The grid's page (from 0) and page size the request names; the grid's name prefixes the keys.</summary>
        private RequestPage requestPage(string grid = "")
        {
            int page, rows;
            return new RequestPage
            {
                Page = int.TryParse(Request[grid + "page"], out page) ? page : 0,
                PageSize = int.TryParse(Request[grid + "rows"], out rows) && rows > 0 ? rows : 20
            };
        }

        private static bool qualified(Customer c)
        {
            return c.IsDealed == true;
        }

        private static string pad(string value, string missing)
        {
            return string.IsNullOrEmpty(value) ? missing : value;
        }
    }

    public class RequestPage
    {
        public int Page { get; set; }
        public int PageSize { get; set; }
    }

    /// <summary>The records of the request's NHibernate session, each write flushed.</summary>
    public class SessionService
    {
        public ISession CurrentSession { get { return DataFacade.CurrentSession; } }

        public List<E> Find<E>(Expression<Func<E, bool>> where)
        {
            return CurrentSession.Query<E>().Where(where).ToList();
        }

        /// <summary>The HQL's records, its "?" parameters set in order.</summary>
        public IList<E> FindList<E>(string hql, object[] values)
        {
            var query = CurrentSession.CreateQuery(hql);
            for (var i = 0; i < values.Length; i++) query.SetParameter(i, values[i]);
            return query.List<E>();
        }

        public IList<E> FindList<E>(string hql, string[] names, object[] values)
        {
            return CurrentSession.CreateQuery(hql).SetParameters(names, values).List<E>();
        }

        /// <summary>The number of records of "from " + the HQL.</summary>
        public int FindLengthByHql(string hql, string[] names, object[] values)
        {
            return Convert.ToInt32(CurrentSession.CreateQuery("select count(*) from " + hql).SetParameters(names, values).UniqueResult());
        }

        /// <summary>A page (from 0) of the records of "from " + the HQL.</summary>
        public List<E> Find<E>(string hql, int page, int pageSize, string[] names, object[] values)
        {
            return CurrentSession.CreateQuery("from " + hql).SetParameters(names, values)
                .SetFirstResult(page * pageSize).SetMaxResults(pageSize).List<E>().ToList();
        }

        public void Save(object entity)
        {
            CurrentSession.Save(entity);
            CurrentSession.Flush();
        }

        public void Update(object entity)
        {
            CurrentSession.Update(entity);
            CurrentSession.Flush();
        }

        public void SaveOrUpdate(object entity)
        {
            CurrentSession.SaveOrUpdate(entity);
            CurrentSession.Flush();
        }

        public int OperateBySQL(string sql)
        {
            return CurrentSession.CreateSQLQuery(sql).ExecuteUpdate();
        }

        /// <summary>Saves the records the batch gathered.</summary>
        public void OperateSQL(ObjSql os)
        {
            foreach (var record in os.data()) CurrentSession.Save(record);
            CurrentSession.Flush();
        }
    }

    public class SessionService<T> : SessionService
    {
        public T Find(long id)
        {
            return CurrentSession.Get<T>(id);
        }

        public List<T> Find(Expression<Func<T, bool>> where)
        {
            return Find<T>(where);
        }

        public T FindBy(Expression<Func<T, bool>> where)
        {
            return CurrentSession.Query<T>().Where(where).FirstOrDefault();
        }

        /// <summary>The records the condition holds for (read in memory), in the key's order.</summary>
        public List<T> FindListBy<K>(Expression<Func<T, bool>> where, Expression<Func<T, K>> order, bool asc)
        {
            var list = CurrentSession.Query<T>().ToList().Where(where.Compile());
            return (asc ? list.OrderBy(order.Compile()) : list.OrderByDescending(order.Compile())).ToList();
        }
    }

    public partial class CustomerService : SessionService<Customer>
    {
    }

    public partial class UserService : SessionService<User>
    {
    }

    public class DictionaryService : SessionService<DictionaryData>
    {
        /// <summary>Whether the dictionary holds an entry of that text outside the recycle bin.</summary>
        public bool IsExist(string data, long dictionaryId)
        {
            return FindBy(d => d.DictionaryId == dictionaryId && d.Data == data && d.InRecycleBin == false) != null;
        }
    }

    public class MemberGradeHisService : SessionService<MemberGradeHis>
    {
    }

    public static class Kit
    {
        public static DateTime FirstDayOfMonth(DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1);
        }

        public static DateTime LastDayOfMonth(DateTime date)
        {
            return FirstDayOfMonth(date).AddMonths(1).AddTicks(-1);
        }

        public static string Name(Enum value)
        {
            return EnumHelper.GetDescription(value);
        }

        public static string GenerateRandomString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            var random = new Random(Guid.NewGuid().GetHashCode());
            return new string(Enumerable.Range(0, length).Select(i => chars[random.Next(chars.Length)]).ToArray());
        }

        public static int RemainDays(DateTime? protectedFrom, bool isRetail)
        {
            throw new NotSupportedException();
        }

        public static string RemainDays(Func<DateTime?> addProtect, bool? isRetail, bool? isDealed)
        {
            throw new NotSupportedException();
        }
    }

    public enum SaleUnitPosition { Admin, Official, Dealer, Association, CAgent, Firm }

    public enum CompanyType { Company, Personal }

    public enum CustomerType { Affiche, BroadcastingStation, Radio, TVStation, ServiceCompany, News, Press, AdvertisingMedia, TVAdvert, AdvertisingCompany, AdvertisingFirm }

    /// <summary>The dictionaries of the customers' kinds (ids chosen).</summary>
    public static class DTKind
    {
        public const long MemberGrade = 100170;
        public const long IsCompany = 100171;
        public const long CustomerType = 100172;
        public const long Gender = 100173;
        public const long ProfitRatio = 100174;
    }

    public static class MsSessionsCommon
    {
        public const string LOGIN_USER_ORGAN = "LOGIN_USER_ORGAN";
    }

    public class Organ
    {
        public OrganType Type { get; set; }
    }

    public static class Permit
    {
        /// <summary>The end customers' update right (as CustomerController.DetailParsing reads it).</summary>
        public static bool Customer_Info_Modify_Name
        {
            get { return MELVABEXSessionManager.Identity().HasAuthorize(1020103); }
        }
    }

    public static class NClone
    {
        public static string Clone(string value)
        {
            return value == null ? null : string.Copy(value);
        }
    }

    public enum KpKind { M }

    public enum KpAct { CustomerModify }

    public enum KpName { customer_new, customer_modify }

    public static class DataBaseBackup
    {
        public const int Customer = 1;
    }

    /// <summary>A batch of records of one kind and act, saved by SessionService.OperateSQL.</summary>
    public class ObjSql
    {
        private readonly List<object> records = new List<object>();

        public ObjSql(KpKind kind, KpAct act)
        {
            Kind = kind;
            Act = act;
        }

        public KpKind Kind { get; private set; }
        public KpAct Act { get; private set; }
        public KpName Name { get; private set; }

        public void M(KpName name)
        {
            Name = name;
        }

        public void addC(object record)
        {
            records.Add(record);
        }

        public List<object> data()
        {
            return records;
        }
    }

    public static class Chip
    {
        /// <summary>Writes the batch's records of that backup kind into the application's log.</summary>
        public static void saveData(KeyValuePair<int, KpName> kind, List<object> data)
        {
            LogHelper.Info(string.Format("backup {0} {1}: {2} record(s)", kind.Key, kind.Value, data.Count));
        }
    }

    public class SetActiveArgs
    {
        public int[] Cols { get; set; }
    }

    public class ExportCellArgs : EventArgs
    {
        public ISheet Sheet { get; set; }
        public object Member { get; set; }
        public System.Reflection.PropertyInfo MemberInfo { get; set; }
        public object HeadVal { get; set; }
        public int RowIndex { get; set; }
        public int ColIndex { get; set; }
        public ICell Cell { get; set; }
        public object Val { get; set; }
        public string StrVal { get; set; }
        public bool Handled { get; set; }
    }

    public static class NPOIKit
    {
        /// <summary>The records written into the template file's sheet: no file gives the template's form.</summary>
        public static ISheet ExportObjectToExcel<T>(IWorkbook workbook, List<T> list, string template, EventHandler<ExportCellArgs> onSheet, EventHandler<ExportCellArgs> onCell)
        {
            throw new NotSupportedException();
        }

        /// <summary>Makes the sheet the workbook's active one, its first given column's head cell active.</summary>
        public static bool SetActive(this ISheet sheet, SetActiveArgs args)
        {
            sheet.Workbook.SetActiveSheet(sheet.Workbook.GetSheetIndex(sheet));
            if (args.Cols != null && args.Cols.Length > 0) sheet.SetActiveCell(0, args.Cols[0]);
            return true;
        }
    }

    public static class CustomerQueryExtensions
    {
        public static IQuery SetParameters(this IQuery query, string[] names, object[] values)
        {
            for (var i = 0; i < names.Length; i++)
            {
                if (query.NamedParameters.Contains(names[i])) query.SetParameter(names[i], values[i]);
            }
            return query;
        }

        public static IEnumerable<string> ToEnumerableLine(this Stream stream)
        {
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null) yield return line;
            }
        }
    }
}

namespace Million.Models
{
    /// <summary>A row of the customers' text import.</summary>
    public class Customer
    {
        public string Name { get; set; }
        public string AliasName { get; set; }
        public string RefName { get; set; }
        public long IsCompany { get; set; }
        public string MemberGrade { get; set; }
        public long? CustomerType { get; set; }
        public long Sex { get; set; }
        public string Credentials { get; set; }
        public string Phone1 { get; set; }
        public string Phone2 { get; set; }
        public string Email { get; set; }
        public string QQ { get; set; }
        public string Country { get; set; }
        public string Province { get; set; }
        public string City { get; set; }
    }
}
