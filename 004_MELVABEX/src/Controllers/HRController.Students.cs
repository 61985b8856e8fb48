// What HRController.StudentStaffData (students, competitions, awards, staff) calls: its business objects over the application's session, query conditions and helpers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.IDAL;
using NHibernate;
using NHibernate.Criterion;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    public partial class HRController
    {
        private readonly Hashtable objectStore = new Hashtable();
        private string filter, args;
        private readonly StaffBO _staffBO = new StaffBO();
        private readonly DepartmentBO _departmentBO = new DepartmentBO();
        private readonly BusinessObject<GameType> _gameBO = new BusinessObject<GameType>();
        private readonly BusinessObject<Event> _eventBO = new BusinessObject<Event>();
        private readonly StudentBO _studentBO = new StudentBO(), _stuBO = new StudentBO();
        private readonly BusinessObject<VSTUDENT_T> _studentJTBO = new BusinessObject<VSTUDENT_T>();
        private readonly BusinessObject<VStaffReward> _vstaffrewardBO = new BusinessObject<VStaffReward>();
        private readonly BusinessObject<VEvent> _veventBO = new BusinessObject<VEvent>();
        private readonly BusinessObject<IndividualPrizeEvent> _individualPrizeEventBO = new BusinessObject<IndividualPrizeEvent>();
        private readonly BusinessObject<TeamPrizeEvent> _teamPrizeEventBO = new BusinessObject<TeamPrizeEvent>();
        private readonly BusinessObject<PostStaff> _poststaffBO = new BusinessObject<PostStaff>();
        private readonly BusinessObject<Post> _postBo = new BusinessObject<Post>();
        private readonly AnnualPersonBO _annualpersonBO = new AnnualPersonBO();
        private readonly BusinessObject<User> _userBO = new BusinessObject<User>();

        private User GetCurrentUser()
        {
            return MELVABEXSessionManager.Identity().Current;
        }

        protected void DealDepartmentTreecb(Ext_Tree parant, IList<SectDepartment> children, string actionname)
        {
            DealDepartmentTree(parant, children);
        }

        private static string Dispose(string name)
        {
            return Encoding.UTF8.GetString(Encoding.Default.GetBytes(name));
        }
    }

    public class BusinessObject<T> where T : class
    {
        protected static Repository Repo
        {
            get { return (Repository)MELVABEXAppContext.GetQueryFactory().NRepository; }
        }

        protected static ISession Session
        {
            get { return Repo.SessionFactory.GetCurrentSession(); }
        }

        protected static bool Store(Func<ISession, object> work)
        {
            try
            {
                Repo.Write(work);
                return true;
            }
            catch (HibernateException)
            {
                Session.Clear();
                return false;
            }
        }

        public T Get(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;
            var idType = Session.SessionFactory.GetClassMetadata(typeof(T)).IdentifierType.ReturnedClass;
            return Session.Get<T>(Convert.ChangeType(id, idType));
        }

        public bool Save(T entity)
        {
            return Store(s => s.Save(entity));
        }

        public bool SaveOrUpdate(T entity)
        {
            return Store(s => { s.SaveOrUpdate(entity); return entity; });
        }

        public bool Delete(T entity)
        {
            return entity != null && Store(s => { s.Delete(entity); return entity; });
        }

        public void SaveUpdate<TE>(ref TE entity)
        {
            var record = entity;
            entity = (TE)Repo.Write(s => s.Merge((object)record));
        }

        public IList<T> FindAll(QueryCondition qc)
        {
            return FindAll<T>(qc);
        }

        public IList<TE> FindAll<TE>(QueryCondition qc)
        {
            var criteria = Session.CreateCriteria(typeof(TE));
            foreach (var criterion in qc.Criterions)
                criteria.Add(criterion);
            foreach (var sort in qc.QueryOption.Sorts)
                criteria.AddOrder(new Order(sort.Key, sort.Value));
            if (qc.QueryOption.PagingInfo.PageSize > 0)
                criteria.SetMaxResults(qc.QueryOption.PagingInfo.PageSize);
            return criteria.List<TE>();
        }

        public IList<TE> FindAll<TE>(Expression<Func<TE, bool>> predicate) where TE : class
        {
            return Session.QueryOver<TE>().Where(predicate).List();
        }

        public IList<T> FindByCondition(string condition, params object[] values)
        {
            return FindByCondition<T>(condition, values);
        }

        public IList<TE> FindByCondition<TE>(string condition, params object[] values)
        {
            var qc = values.OfType<QueryCondition>().FirstOrDefault() ?? new QueryCondition();
            var parameters = values.Where(v => !(v is QueryCondition)).ToList();
            var where = Regex.Replace(condition, @"\[?\b" + typeof(TE).Name + @"\]?\.", "x.");
            where = Regex.Replace(where, @"Like\(([\w.]+)\)", "$1 like ?").Replace(",", " and ");
            var index = 0;
            where = Regex.Replace(where, @"\?", m => ":p" + index++);
            var order = string.Join(", ", qc.QueryOption.Sorts.Select(s => "x." + s.Key + (s.Value ? " asc" : " desc")));
            var query = Session.CreateQuery("from " + typeof(TE).Name + " x where " + where + (order.Length > 0 ? " order by " + order : ""));
            for (int i = 0; i < index; i++)
                query.SetParameter("p" + i, parameters[i]);
            if (qc.QueryOption.PagingInfo.PageSize > 0)
                query.SetMaxResults(qc.QueryOption.PagingInfo.PageSize);
            return query.List<TE>();
        }
    }

    public class StaffBO : BusinessObject<Staff>
    {
        public bool SaveAdd(Staff staff)
        {
            return Save(staff);
        }

        public bool SaveUpdate(Staff staff)
        {
            return Store(s => s.Merge(staff));
        }

        public bool AddStaffByGrid(List<GridSubmitData> rows)
        {
            throw new NotSupportedException();
        }

        public User UpdateUserWithStaffInfo(string staffId)
        {
            throw new NotSupportedException();
        }

        public DataTable GetStaffInfo(SqlCommand sql)
        {
            return MELVABEXAppContext.GetQueryFactory().NRepository.Find(sql.Text).Tables[0];
        }

        public int getCount(SqlCommand sql)
        {
            return Convert.ToInt32(GetStaffInfo(sql).Rows[0][0]);
        }

        public int UpdateStaffInfo(Staff staff)
        {
            return Get(staff.Id) != null && SaveUpdate(staff) ? 1 : 0;
        }
    }

    public class DepartmentBO : BusinessObject<SectDepartment>
    {
        public SectDepartment GetSectDepar()
        {
            return Session.QueryOver<SectDepartment>().List().OrderBy(d => d.OrderIndex)
                .FirstOrDefault(d => string.IsNullOrEmpty(d.ParentId) || d.ParentId == "-1");
        }
    }

    public class StudentBO : BusinessObject<Student>
    {
        public Student GetStudent(string id)
        {
            return Get(id);
        }

        public int UpdateStudent(VStudent student)
        {
            return Session.Get<VStudent>(student.Id) != null && Store(s => s.Merge(student)) ? 1 : 0;
        }
    }

    public class AnnualPersonBO : BusinessObject<AnnualPerson>
    {
        public AnnualPerson Get(Student student)
        {
            return Session.QueryOver<AnnualPerson>().Where(a => a.Stu.Id == student.Id).List().FirstOrDefault();
        }

        public Hashtable ExcelInportByDaXueShenDaXingRenWuShenQing(string args)
        {
            throw new NotSupportedException();
        }

        public Hashtable ExcelInportByDaXueShenDaXingRenWuPingXuanShenBao(string args)
        {
            throw new NotSupportedException();
        }
    }

    public class QueryCondition
    {
        public const string EQ = "=", IN = "in", GE = ">=", LE = "<=";
        public IList<ICriterion> Criterions { get; } = new List<ICriterion>();
        public QueryOption QueryOption { get; } = new QueryOption();
    }

    public class QueryOption
    {
        public QueryMode QueryMode { get; set; }
        public PagingInfo PagingInfo { get; } = new PagingInfo();
        public List<KeyValuePair<string, bool>> Sorts { get; } = new List<KeyValuePair<string, bool>>();

        public void AddSortProperty(string name, bool ascending)
        {
            Sorts.Add(new KeyValuePair<string, bool>(name, ascending));
        }
    }

    public class PagingInfo
    {
        public int PageSize { get; set; }
    }

    public enum QueryMode
    {
        Normal,
        Hierarchical
    }

    public class FilterItem
    {
        public string Field;
        public Type Type;
        public string Value;
    }

    public static class QueryConditionBuilder
    {
        public static List<FilterItem> ReSetFilter(string filters, Type[] types, string[] names)
        {
            return Parse(filters, field => Array.IndexOf(names, field) < 0 ? null : types[Array.IndexOf(names, field)]);
        }

        public static List<FilterItem> ReSetFilter(string filters, Type dto)
        {
            return Parse(filters, field => dto.GetProperty(field) == null ? null : dto.GetProperty(field).PropertyType);
        }

        private static List<FilterItem> Parse(string filters, Func<string, Type> typeOf)
        {
            var items = new List<FilterItem>();
            if (string.IsNullOrWhiteSpace(filters))
                return items;
            foreach (var token in JArray.Parse(filters))
            {
                var field = (string)(token["field"] ?? token["property"]);
                var type = field == null ? null : typeOf(field);
                if (type != null)
                    items.Add(new FilterItem { Field = field, Type = type, Value = (string)token["value"] });
            }
            return items;
        }

        public static string Build(List<FilterItem> items)
        {
            return string.Join(" AND ", items.Select(f => f.Type == typeof(string)
                ? "[" + f.Field + "] LIKE '*" + Regex.Replace(f.Value ?? "", @"[\*%\[\]]", "[$0]").Replace("'", "''") + "*'"
                : "[" + f.Field + "] = " + Convert.ChangeType(f.Value, f.Type, System.Globalization.CultureInfo.InvariantCulture)));
        }

        public static QueryCondition Build<TDto>(List<FilterItem> items)
        {
            var qc = new QueryCondition();
            foreach (var f in items)
                qc.Criterions.Add(f.Type == typeof(string) ? Restrictions.Like(f.Field, f.Value, MatchMode.Anywhere)
                    : Restrictions.Eq(f.Field, Convert.ChangeType(f.Value, Nullable.GetUnderlyingType(f.Type) ?? f.Type)));
            return qc;
        }

        public static QueryCondition Build(string filter)
        {
            throw new NotSupportedException();
        }

        public static string AddFilterString(string value, string key, string template)
        {
            throw new NotSupportedException();
        }
    }

    public class SqlCommand
    {
        public readonly string Text;

        public SqlCommand(string text)
        {
            Text = text;
        }

        public static string GenerateWhereCondition(List<FilterItem> filters)
        {
            if (filters.Count > 0)
                throw new NotSupportedException();
            return "";
        }
    }

    public interface ICurrentSessionFactory
    {
        ISession GetCurrentSession();
    }

    public class CurrentSessionFactory : ICurrentSessionFactory
    {
        public ISession GetCurrentSession()
        {
            return ((Repository)MELVABEXAppContext.GetQueryFactory().NRepository).SessionFactory.GetCurrentSession();
        }
    }

    public static class SpringContext
    {
        public static T GetObject<T>()
        {
            return (T)(object)new CurrentSessionFactory();
        }
    }

    public class Mapper
    {
        private readonly ICurrentSessionFactory factory;

        public Mapper(ICurrentSessionFactory factory)
        {
            this.factory = factory;
        }

        public DataTable RunProcedure(string name, out IDbDataParameter[] parameters, params object[] values)
        {
            var session = factory.GetCurrentSession();
            var command = session.Connection.CreateCommand();
            session.Transaction.Enlist(command);
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = name;
            parameters = new IDbDataParameter[values.Length + 1];
            for (int i = 0; i <= values.Length; i++)
            {
                parameters[i] = command.CreateParameter();
                parameters[i].ParameterName = "p" + i;
                parameters[i].Direction = i < values.Length ? ParameterDirection.Input : ParameterDirection.Output;
                parameters[i].Value = i < values.Length ? values[i] : null;
                command.Parameters.Add(parameters[i]);
            }
            var table = new DataTable();
            using (var reader = command.ExecuteReader())
                table.Load(reader);
            return table;
        }
    }

    public class ResultInfo
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    public class Ext_Tree
    {
        public string id { get; set; }
        public string text { get; set; }
        public string cls { get; set; }
        public List<Ext_Tree> children { get; set; }
    }

    public class GridSubmitData
    {
    }

    public class TaggleString
    {
        public string stringvalue;
        public string[] keyvalue;

        public TaggleString(string text)
        {
            throw new NotSupportedException();
        }
    }

    public class StirngBuilder
    {
        private readonly JObject fields;

        public StirngBuilder(string json)
        {
            fields = string.IsNullOrWhiteSpace(json) ? new JObject() : JObject.Parse(json);
        }

        public bool Contains(string key)
        {
            return fields[key] != null;
        }

        public string GetValue(string key)
        {
            return (string)fields[key];
        }
    }

    public class CustomException : Exception
    {
        public const string EXCEPTION1 = "EXCEPTION1";

        public CustomException(string message)
            : base(message)
        {
        }
    }

    public class ExcelProcessThread
    {
        private int readRecord, totalRecord;
        private string errMsg, allMessage;

        public int getReadRecord() { return readRecord; }
        public int getTotalRecord() { return totalRecord; }
        public string getErrMsg() { return errMsg; }
        public string getAllMessage() { return allMessage; }
    }

    public static class Consts
    {
        public const string KEY_CURRENT_USER = "KEY_CURRENT_USER", EXCELPROCESSTHREAD = "EXCELPROCESSTHREAD",
            EXCEL_PARSER_FINISHED = "EXCEL_PARSER_FINISHED", EXCEL_PARSER_UNFINISHED = "EXCEL_PARSER_UNFINISHED";
    }

    public class StaffDTO : Staff { }
    public class VStaffRewardDTO : VStaffReward { }
    public class PostDTO : Post { }
    public class PostStaffDTO : PostStaff { }
    public class GameTypeDTO : GameType { }
    public class VEventDTO : VEvent { }
    public class EventDTO : Event { }
}

namespace MELVABEX.Models.Entity.View
{
    public class StudentSummarizeInfo
    {
        public string StudentID, StudentCode, StudentName, StudentSect, StudentDepartment, GameTypeID, GameTypeName, GameTypeName_One,
            StudyYear, RankName, Name, Code, CommentName, PrizeLevelName, TsName, Gender;
        public int CtsZName, PrizeLevelNum, SortNum, TsSort;
    }

    public class StudentIndividualInfo
    {
        public string StudentID, StudentCode, StudentName, StudentSect, StudentDepartment, GameTypeID, GameTypeName, GameTypeName_One,
            GameTypeName_Two, StudyYear, RankName, Name, Code, RegistRemark, PrizeLevelName, EvDepar, GameName;
        public int CtsZName, PrizeLevelNum;
    }

    public class StudentTeamInfo
    {
        public string StudentID, StudentCode, State, StudentName, StudentSect, StudentDepartment, GameTypeID, GameTypeName, GameTypeName_One,
            GameTypeName_Two, StudyYear, RankName, Name, Code, RegistRemark, PrizeLevelName, EvDepar, GameName, TsName;
        public int CtsZName, PrizeLevelNum;
    }
}

namespace Brivenex.QDF.Core.Serialization.Json
{
    public static class JsonSerializer
    {
        public static string Serialize(object value)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(value);
        }
    }
}
