// The vocabulary of the student-payment piece (FinancialAffairsController.StudentFees) over the project's query factory and member.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Web;
using Brivenex.QDF.LinqToHqlProvider;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    public partial class FinancialAffairsController
    {
        private static readonly global::Common.Logging.ILog log = global::Common.Logging.LogManager.GetLogger(typeof(FinancialAffairsController));

        private List<PlanOfPay> GetPlansOfPayForArrearageStudent(long which)
        {
            var studentId = Convert.ToInt64(Session[Constant.SESSION_KEY_STUDENT_ID]);
            var plans = StudentFactory.Query<PlanOfPay>().Where(p => p.StudentId == studentId);
            if (which != -1) plans = plans.Where(p => p.Which == which);
            return plans.ToList().Where(p => p.DelFlag != true).ToList();
        }

        private void SavePeroidReflect(ParsePropEventArgs args)
        {
            throw new NotSupportedException();
        }

        private static ICBCRMQueryFactory StudentFactory { get { return MELVABEXAppContext.GetQueryFactory(); } }

        protected StaffSession CurrentSession { get { return new StaffSession(MELVABEXSessionManager.Identity()); } }

        protected IQueryable<Receipt> Receipts { get { return StudentFactory.Query<Receipt>(); } }
        protected IQueryable<ARAP> ARAPs { get { return StudentFactory.Query<ARAP>(); } }
        protected IQueryable<ARAPWriteOff> ARAPWriteOffs { get { return StudentFactory.Query<ARAPWriteOff>(); } }
        protected IQueryable<Admission> Admission { get { return StudentFactory.Query<Admission>(); } }
        protected IQueryable<Attachmet> Files { get { return StudentFactory.Query<Attachmet>(); } }

        private static class QDF
        {
            public static readonly SysEngService Service = new SysEngService();
        }

        protected object CreateEntityFromJson(string json, Action<SysActionResult> dct = null)
        {
            var jobject = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(json, new Newtonsoft.Json.JsonSerializerSettings { DateParseHandling = Newtonsoft.Json.DateParseHandling.None });
            var type = typeof(Basic<long>).Assembly.GetType((string)jobject["_type"] ?? "");
            if (type == null || type.Namespace != typeof(Basic<long>).Namespace || type.IsAbstract || !typeof(Basic<long>).IsAssignableFrom(type))
            {
                return null;
            }
            var entity = Activator.CreateInstance(type);
            var ret = new SysActionResult();
            if (dct != null) dct(ret);
            foreach (var prop in jobject.Properties().Where(p => p.Name != "_type").ToList())
            {
                var info = type.GetProperty(prop.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                var val = prop.Value is JValue ? ((JValue)prop.Value).Value ?? "" : prop.Value.ToString();
                var args = new ParsePropEventArgs(entity, jobject, val, prop.Name, info);
                ret.ParseRequestProp(args);
                if (!args.Handled) SetPropVal(entity, prop.Name, val);
            }
            return entity;
        }

        protected void SetPropVal(object entity, string prop, object val)
        {
            var info = entity.GetType().GetProperty(prop, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (info == null || !info.CanWrite) return;
            var type = Nullable.GetUnderlyingType(info.PropertyType) ?? info.PropertyType;
            if (val == null || val as string == "" && type != typeof(string))
            {
                if (!info.PropertyType.IsValueType || type != info.PropertyType) info.SetValue(entity, null);
                return;
            }
            if (type.IsInstanceOfType(val)) info.SetValue(entity, val);
            else if (type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)) info.SetValue(entity, Convert.ChangeType(val.ToString(), type));
        }

        protected void SetOptime(Basic<long> entity, DateTime time, string site)
        {
            entity.AddTime = time;
        }

        protected void FlushSession()
        {
            StudentFactory.Repository.SubmitChange();
        }

        protected void Copy<T>(T source, T target)
        {
            foreach (var info in typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite && p.Name != "Id" && p.GetIndexParameters().Length == 0))
            {
                var val = info.GetValue(source);
                if (val != null && !(val is ICollection) && !(info.PropertyType.IsValueType && val.Equals(Activator.CreateInstance(info.PropertyType)))) info.SetValue(target, val);
            }
        }

        protected string ToDbgString(object entity)
        {
            return string.Join(", ", EntityInfo(entity, new EntityInfoOptions()).Select(p => p.Key + "=" + p.Value));
        }

        protected object IXDERAEntityInfo(object entity, Action<EntityInfoOptions> options = null)
        {
            var opts = new EntityInfoOptions();
            if (options != null) options(opts);
            if (entity is IEnumerable) return ((IEnumerable)entity).Cast<object>().Select(e => EntityInfo(e, opts)).ToList();
            return entity == null ? null : EntityInfo(entity, opts);
        }

        protected object IXDERAEntityWithPage<T>(IQueryable<T> query, QueryParam param)
        {
            var list = query.ToList().AsEnumerable();
            var sort = param.Sort == null ? null : typeof(T).GetProperty(param.Sort, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (sort != null) list = param.Ascending ? list.OrderBy(e => sort.GetValue(e)) : list.OrderByDescending(e => sort.GetValue(e));
            var items = list.ToList();
            var limit = param.Limit > 0 ? param.Limit : items.Count;
            return new { Total = items.Count, Items = IXDERAEntityInfo(items.Skip(Math.Max(param.Page - 1, 0) * limit).Take(limit).ToList()) };
        }

        private static Dictionary<string, object> EntityInfo(object entity, EntityInfoOptions opts)
        {
            var info = new Dictionary<string, object>();
            foreach (var prop in NHibernate.NHibernateUtil.GetClass(entity).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var type = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                if (prop.GetIndexParameters().Length > 0 || !(type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime))) continue;
                if (!opts.Includes(prop.Name)) continue;
                info[prop.Name] = prop.GetValue(entity);
            }
            return info;
        }
    }

    public class EntityInfoOptions
    {
        private readonly Dictionary<string, bool> parts = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        private bool this[string part] { set { parts[part] = value; } }
        public bool Includes(string prop)
        {
            bool has;
            return !(parts.TryGetValue(prop, out has) || parts.TryGetValue(prop + "s", out has)) || has;
        }
        public bool HasAuthority { set { this["Authority"] = value; } }
        public bool HasStaff { set { this["Staff"] = value; } }
        public bool HasExtensions { set { this["Extensions"] = value; } }
        public bool HasLabel { set { this["Label"] = value; } }
        public bool HasOrgUnit { set { this["OrgUnit"] = value; } }
        public bool HasStudent { set { this["Student"] = value; } }
        public bool HasTechPost { set { this["TechPost"] = value; } }
        public bool HasType { set { this["Type"] = value; } }
        public bool HasFlowState { set { this["FlowState"] = value; } }
        public bool HasCreateStaff { set { this["AddBy"] = value; } }
        public bool HasStatus { set { this["State"] = value; this["Status"] = value; } }
        public bool HasDelFlags { set { this["DelFlag"] = value; } }
        public bool HasNotes { set { this["Notes"] = value; } }
        public bool HasTechLevel { set { this["TechLevel"] = value; } }
    }

    public class StaffSession
    {
        private readonly User user;
        public StaffSession(MemberShip memberShip) { user = memberShip.Current; }
        public long StaffId { get { return user.Id; } }
        public long OperatorId { get { return user.Id; } }
        public string StaffName { get { return user.FullName; } }
        public string StaffNo { get { return user.UserName; } }
        public string UserName { get { return user.UserName; } }
        public string StaffType { get { return user.PositionName ?? ""; } }
        public string OrgUnitNN { get { return user.Group == null ? "" : user.Group.Name; } }
        public int YearFlag { get { return DateTime.Now.Year; } }
    }

    public class SysEngService
    {
        public AutoCode CreateSysEngNo(string category)
        {
            var factory = MELVABEXAppContext.GetQueryFactory();
            var code = factory.Query<AutoCode>().FirstOrDefault(a => a.Category == category) ?? new AutoCode { Category = category };
            code.Code++;
            code.AddTime = DateTime.Now;
            factory.Repository.SaveOrUpdate(code);
            factory.Repository.SubmitChange();
            return code;
        }

        public string BelongToSite { get { return HttpContext.Current.Request.Url.Host; } }
    }
}

namespace MELVABEX.Utils
{
    public static class Constant
    {
        public const string SESSION_KEY_STUDENT_ID = "StudentId";
        public const string SESSION_KEY_IF_TEMPSAVE = "IfTempSave";
        public const string REQUEST_ARGS_KEY_REF_BY_ID = "Id";
        public const string CREDITDISCHANGE_RETURN_MODEL = "CreditDischangeReturn";
    }

    public static class DateTimeUtils
    {
        public static DateTime Now { get { return DateTime.Now; } }
    }

    public static class EH
    {
        public static string GetDescription(Enum value)
        {
            var attr = value.GetType().GetField(value.ToString()).GetCustomAttribute<DescriptionAttribute>();
            return attr == null ? value.ToString() : attr.Description;
        }
    }

    public static class WebUtils
    {
        public static T CreateMgr<T>(HttpSessionStateBase session) where T : new()
        {
            return new T();
        }
    }

    public class Mgr<T> where T : class
    {
        protected ICBCRMQueryFactory Factory { get { return MELVABEXAppContext.GetQueryFactory(); } }
        public T Get(object id) { return Factory.NRepository.FindById(typeof(T), id) as T; }
        public void SaveNew(T entity) { Factory.NRepository.Save(entity); }
        public void SaveUpdate(T entity) { Factory.NRepository.Update(entity); }
        public void SaveUpdateAll(IEnumerable<T> entities) { foreach (var e in entities.ToList()) SaveUpdate(e); }
        public IEnumerable<T> FindAll() { return Factory.Query<T>().ToList(); }
        public IEnumerable<T> FindBy(string prop, object value)
        {
            var info = typeof(T).GetProperty(prop);
            if (info == null) throw new ArgumentException(prop);
            return Factory.NRepository.Find<T>("from " + typeof(T).Name + " e where e." + info.Name + " = :v", new Dictionary<string, object> { { "v", value } });
        }
        public IEnumerable<T> FindBy<TV>(Expression<Func<T, TV>> prop, TV value)
        {
            var where = Expression.Lambda<Func<T, bool>>(Expression.Equal(prop.Body, Expression.Constant(value, typeof(TV))), prop.Parameters);
            return Factory.Query<T>().Where(where).ToList();
        }
        public IEnumerable<T> FindById(string key, long id) { return FindBy(key, id); }
    }

    public class PlanOfPayMgr : Mgr<PlanOfPay> { }
    public class ReceiptMgr : Mgr<Receipt> { }
    public class AbnormalNotesMgr : Mgr<AbnormalNotes> { }
    public class AbNormalQuestionTypeMgr : Mgr<AbNormalQuestionType> { }
    public class NotesStateMgr : Mgr<NotesState> { }
    public class PayNoticeMgr : Mgr<PayNotice> { }
    public class PayNoticeTemplateMgr : Mgr<PayNoticeTemplate> { }
    public class BlobMgr : Mgr<Blob> { }
    public class StudentInfoConfirmMgr : Mgr<StudentInfoConfirm> { }

    public class StudentMgr : Mgr<Student>
    {
        public Student DoIsExitStudent(long studentId) { return Get(studentId.ToString()); }
    }

    public class ARAPWerteOffMgr : Mgr<ARAPWriteOff>
    {
        public ARAPWriteOff GetWriteOffById(long id) { return Get(id); }
        public IEnumerable<ARAPWriteOff> GetWriteOffsByIds(long[] ids) { return Factory.Query<ARAPWriteOff>().Where(w => w.Id.In(ids.ToList())).ToList(); }
        /// <summary>Stores the write-offs in one transaction, a new one with its new applications.</summary>
        public new void SaveUpdateAll(IEnumerable<ARAPWriteOff> entities)
        {
            ((Brivenex.QDF.IDAL.Repository)Factory.NRepository).Write(s =>
            {
                foreach (var e in entities.ToList())
                {
                    foreach (var apply in e.Apply.Where(a => a.Id == 0)) Factory.NRepository.Save(apply);
                    Factory.NRepository.SaveOrUpdate(e);
                }
                return null;
            });
        }
        public void SaveUpdateAll(ARAPWriteOff model, IEnumerable<ARAPWriteOff> others)
        {
            SaveUpdateAll(new[] { model }.Concat(others.Where(o => o != model)));
        }
    }

    public class WorkFlowMgr : Mgr<WorkFlow>
    {
        public string GetFLowState(WorkFlow flow) { return flow.FlowState; }
        public string GetExamName(WorkFlow flow) { return flow.ExamName; }
        public void GenerateBusinessData(ARAPWriteOff model, string staffName) { throw new NotSupportedException(); }
    }

    public class QueryParam
    {
        public int Page { get; set; }
        public int Limit { get; set; }
        public string Sort { get; private set; }
        public bool Ascending { get; private set; }
        public RequestArgs Args { get { return new RequestArgs(HttpContext.Current.Request); } }
        public void SortWith(string field, bool ascending) { Sort = field; Ascending = ascending; }
    }

    public class RequestArgs
    {
        private readonly HttpRequest request;
        public RequestArgs(HttpRequest request) { this.request = request; }
        public T GetValue<T>(string key)
        {
            var text = request[key];
            if (string.IsNullOrEmpty(text)) return default(T);
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)Convert.ChangeType(text, type);
        }
    }

    public abstract class ArgsExtracter
    {
        public virtual string GetCardNo() { throw new NotSupportedException(); }
    }
    public class DBOArgsExtracter : ArgsExtracter { }
    public class SAPArgsExtracter : ArgsExtracter { }
}

namespace MELVABEX.Models.Entity
{
    public enum ARAPType { Receiveable = 1, Payable = 2 }
    public enum ARAPState { UnPaid }
    public enum ApplyState { Appliable, Applied, Cancled }
    public enum SignState { RegisTempSave, Submited }
    public enum NotesTackleState { HasUpdated }
}
