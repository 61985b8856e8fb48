/*
 * Provides HRController with small static helpers, each of which casts an object argument and does
 * one step. One group filters DictionaryData rows by DictionaryId, by Code or by Enable, and reads
 * Sort or Id values as keys. Another group hooks parse events on a SysActionResult, so that a
 * result can mark one property as handled or add a false-valued field to the entity being parsed.
 * The remaining helpers forward single calls to membership, repository, DataSet, string, date and
 * System.Linq.Expressions APIs. They take and return object, so a caller must pass the exact
 * runtime type or the call throws InvalidCastException. The only state is the two lazily created
 * static handlers, which every controller instance shares.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.IDAL;
using System.Text;
using DictionaryData = MELVABEX.Models.Entity.DictionaryData;
using Common.Logging;

namespace MELVABEX.Controllers
{
    public partial class HRController : BaseController {

        /// <summary>
        /// Like every helper in this class, it is marked NoInlining, so the JIT keeps it as a
        /// separate call. It returns true only when DictionaryId equals 100022, and the HasValue
        /// test cannot fail once that equality holds. An argument that is not DictionaryData throws
        /// InvalidCastException.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  bool IsDictionary100022(object c)
        {
            return ((DictionaryData)c).DictionaryId == 100022L && ((long?)((DictionaryData)c).DictionaryId).HasValue;
        }

        /// <summary>
        /// A key selector that returns Sort unchanged, including null. Under LINQ OrderBy, the
        /// default comparer puts null before any number, so rows with Sort 3, null and 1 come out
        /// as null, 1, 3.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  System.Nullable<int> GetSort1(object c)
        {
            return ((DictionaryData)c).Sort;
        }

        /// <summary>
        /// Works like IsDictionary100022, but for id 100203. A row whose id is 100204 fails this
        /// test and passes the next one.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  bool IsDictionary100203(object c)
        {
            return ((DictionaryData)c).DictionaryId == 100203L && ((long?)((DictionaryData)c).DictionaryId).HasValue;
        }

        /// <summary>
        /// Identical to GetSort1, so the ordering rules and the null-first example there apply here
        /// too.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  System.Nullable<int> GetSort2(object c)
        {
            return ((DictionaryData)c).Sort;
        }

        /// <summary>
        /// The same id test, for dictionary 100204.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  bool IsDictionary100204(object c)
        {
            return ((DictionaryData)c).DictionaryId == 100204L && ((long?)((DictionaryData)c).DictionaryId).HasValue;
        }

        /// <summary>
        /// Identical to GetSort1.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  System.Nullable<int> GetSort3(object c)
        {
            return ((DictionaryData)c).Sort;
        }

        /// <summary>
        /// Matches rows of dictionary 100024. IsDictionary100024Second further down performs
        /// exactly the same test.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  bool IsDictionary100024(object c)
        {
            return ((DictionaryData)c).DictionaryId == 100024L && ((long?)((DictionaryData)c).DictionaryId).HasValue;
        }

        /// <summary>
        /// Identical to GetSort1.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  System.Nullable<int> GetSort4(object c)
        {
            return ((DictionaryData)c).Sort;
        }

        /// <summary>
        /// Matches rows of dictionary 100035. Any other id, including a neighbouring one such as
        /// 100036, returns false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  bool IsDictionary100035(object c)
        {
            return ((DictionaryData)c).DictionaryId == 100035L && ((long?)((DictionaryData)c).DictionaryId).HasValue;
        }

        /// <summary>
        /// Identical to GetSort1.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  System.Nullable<int> GetSort5(object c)
        {
            return ((DictionaryData)c).Sort;
        }

        // The cached handlers of AttachPropParser and AttachEntityParser.
        private static EventHandler<ParsePropEventArgs> parsePropIgnoreHandler;
        private static EventHandler<ParseEntityEventArgs> parseEntityFlagHandler;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  void AttachPropParser(object ret)
        {
            object a = ret;
            // The handler is created on the first call and then reused. Each later call subscribes
            // that same delegate instance to the new result, so no delegate is allocated per
            // request.
            if (parsePropIgnoreHandler == null)
            {
                parsePropIgnoreHandler = new EventHandler<ParsePropEventArgs>(OnParsePropIgnore);
            }
            ((SysActionResult)a).OnParseProp += parsePropIgnoreHandler;
        }

        /// <summary>
        /// Sets Handled on the event args only when PropName equals the string that
        /// e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ returns. The comparison is an ordinal,
        /// case-sensitive string ==. Every other property passes through with its args untouched.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  void OnParsePropIgnore(object sender, object args)
        {
            if (((ParsePropEventArgs)args).PropName == e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2854))
            {
                ((ParsePropEventArgs)args).Handled = true;
            }
        }

        /// <summary>
        /// These id tests take their argument as d, but behave like the ones above that take c.
        /// Each returns true only for its own dictionary id.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  bool IsDictionary100037(object d)
        {
            return ((DictionaryData)d).DictionaryId == 100037L && ((long?)((DictionaryData)d).DictionaryId).HasValue;
        }

        /// <summary>
        /// Matches dictionary 100040 only.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  bool IsDictionary100040(object d)
        {
            return ((DictionaryData)d).DictionaryId == 100040L && ((long?)((DictionaryData)d).DictionaryId).HasValue;
        }

        /// <summary>
        /// Matches dictionary 100038 only.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  bool IsDictionary100038(object d)
        {
            return ((DictionaryData)d).DictionaryId == 100038L && ((long?)((DictionaryData)d).DictionaryId).HasValue;
        }

        /// <summary>
        /// Matches dictionary 100036 only.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  bool IsDictionary100036(object d)
        {
            return ((DictionaryData)d).DictionaryId == 100036L && ((long?)((DictionaryData)d).DictionaryId).HasValue;
        }

        /// <summary>
        /// Matches dictionary 100039 only.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  bool IsDictionary100039(object d)
        {
            return ((DictionaryData)d).DictionaryId == 100039L && ((long?)((DictionaryData)d).DictionaryId).HasValue;
        }

        /// <summary>
        /// Matches dictionary 100041 only.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  bool IsDictionary100041(object d)
        {
            return ((DictionaryData)d).DictionaryId == 100041L && ((long?)((DictionaryData)d).DictionaryId).HasValue;
        }

        /// <summary>
        /// A key selector that returns the long Id of any Basic&lt;long&gt; entity. A null argument
        /// throws NullReferenceException, and an argument of another type throws
        /// InvalidCastException.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  long GetId1(object g)
        {
            return ((Basic<long>)g).Id;
        }

        /// <summary>
        /// Matches dictionary 100018 only. The group that follows covers ids from 100004 to 100024,
        /// and each predicate tests a single id.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  bool IsDictionary100018(object c)
        {
            return ((DictionaryData)c).DictionaryId == 100018L && ((long?)((DictionaryData)c).DictionaryId).HasValue;
        }

        /// <summary>
        /// Matches dictionary 100019 only.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  bool IsDictionary100019(object c)
        {
            return ((DictionaryData)c).DictionaryId == 100019L && ((long?)((DictionaryData)c).DictionaryId).HasValue;
        }

        /// <summary>
        /// Matches dictionary 100020 only.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  bool IsDictionary100020(object c)
        {
            return ((DictionaryData)c).DictionaryId == 100020L && ((long?)((DictionaryData)c).DictionaryId).HasValue;
        }

        /// <summary>
        /// Matches dictionary 100004 only.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  bool IsDictionary100004(object c)
        {
            return ((DictionaryData)c).DictionaryId == 100004L && ((long?)((DictionaryData)c).DictionaryId).HasValue;
        }

        /// <summary>
        /// Matches dictionary 100021 only.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  bool IsDictionary100021(object c)
        {
            return ((DictionaryData)c).DictionaryId == 100021L && ((long?)((DictionaryData)c).DictionaryId).HasValue;
        }

        /// <summary>
        /// Performs the same test as IsDictionary100022, so both predicates select exactly the same
        /// rows.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  bool IsDictionary100022Second(object c)
        {
            return ((DictionaryData)c).DictionaryId == 100022L && ((long?)((DictionaryData)c).DictionaryId).HasValue;
        }

        /// <summary>
        /// Matches dictionary 100023 only.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  bool IsDictionary100023(object c)
        {
            return ((DictionaryData)c).DictionaryId == 100023L && ((long?)((DictionaryData)c).DictionaryId).HasValue;
        }

        /// <summary>
        /// Performs the same test as IsDictionary100024.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  bool IsDictionary100024Second(object c)
        {
            return ((DictionaryData)c).DictionaryId == 100024L && ((long?)((DictionaryData)c).DictionaryId).HasValue;
        }

        /// <summary>
        /// Matches dictionary 100005 only.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  bool IsDictionary100005(object c)
        {
            return ((DictionaryData)c).DictionaryId == 100005L && ((long?)((DictionaryData)c).DictionaryId).HasValue;
        }

        /// <summary>
        /// Matches dictionary 100007 only.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  bool IsDictionary100007(object c)
        {
            return ((DictionaryData)c).DictionaryId == 100007L && ((long?)((DictionaryData)c).DictionaryId).HasValue;
        }

        /// <summary>
        /// Follows the pattern of AttachPropParser, but for OnParseEntity. It lazily creates a
        /// single shared handler and adds it to the given result, so repeated calls on one result
        /// add it again.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  void AttachEntityParser(object ret)
        {
            object a = ret;
            if (parseEntityFlagHandler == null)
            {
                parseEntityFlagHandler = new EventHandler<ParseEntityEventArgs>(OnParseEntityFlag);
            }
            ((SysActionResult)a).OnParseEntity += parseEntityFlagHandler;
        }

        /// <summary>
        /// When PropName equals the string that e3XFFWhjQ returns, it adds a second named entry
        /// with the value false to the args' JObject. For every other property, the JObject is left
        /// as it was.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  void OnParseEntityFlag(object sender, object args)
        {
            if (((ParseEntityEventArgs)args).PropName == e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(91590))
            {
                ((ParseEntityEventArgs)args).JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(91606), false);
            }
        }

        /// <summary>
        /// Same Id selector as GetId1.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  long GetId2(object u)
        {
            return ((Basic<long>)u).Id;
        }

        /// <summary>
        /// Same Id selector as GetId1.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  long GetId3(object g)
        {
            return ((Basic<long>)g).Id;
        }

        /// <summary>
        /// Unlike AttachPropParser and AttachEntityParser, this caches nothing. Each call builds
        /// new delegates for OnParseGroupEntity and OnParseGroupProp and subscribes both to the
        /// given result. A null result throws NullReferenceException before either subscription is
        /// made.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private  void AttachGroupParsers(SysActionResult ret)
        {
            ret.OnParseEntity += OnParseGroupEntity;
            ret.OnParseProp += OnParseGroupProp;
        }

        /// <summary>
        /// Same Id selector as GetId1.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  long GetId4(object u)
        {
            return ((Basic<long>)u).Id;
        }

        /// <summary>
        /// Same Id selector as GetId1.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  long GetId5(object u)
        {
            return ((Basic<long>)u).Id;
        }

        /// <summary>
        /// Matches dictionary 100048 only.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  bool IsDictionary100048(object d)
        {
            return ((DictionaryData)d).DictionaryId == 100048L && ((long?)((DictionaryData)d).DictionaryId).HasValue;
        }

        /// <summary>
        /// Matches dictionary 100049 only.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  bool IsDictionary100049(object d)
        {
            return ((DictionaryData)d).DictionaryId == 100049L && ((long?)((DictionaryData)d).DictionaryId).HasValue;
        }

        /// <summary>
        /// Converts the time of day to whole minutes since midnight and ignores seconds and the
        /// date. For example, 14:35:50 gives 14*60+35 = 875. Results always fall between 0 and
        /// 1439, and a boxed null throws NullReferenceException on unboxing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  int GetTotalMinutes(object m)
        {
            return ((DateTime)m).Hour * 60 + ((DateTime)m).Minute;
        }

        /// <summary>
        /// Compares Code with an ordinal, case-sensitive string ==. A null Code simply returns
        /// false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  bool MatchesFirstCode(object m)
        {
            return ((DictionaryData)m).Code == e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(89604);
        }

        /// <summary>
        /// Compares against the same string as MatchesFirstCode, so both predicates give identical
        /// results.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  bool MatchesFirstCodeAgain(object m)
        {
            return ((DictionaryData)m).Code == e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(89604);
        }

        /// <summary>
        /// Uses the same comparison as MatchesFirstCode, but against a different string returned by
        /// e3XFFWhjQ.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  bool MatchesSecondCode(object m)
        {
            return ((DictionaryData)m).Code == e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(89616);
        }

        /// <summary>
        /// Returns the row's Enable flag. As a Where predicate, it keeps only enabled rows.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static  bool CheckItem(object m)
        {
            return ((DictionaryData)m).Enable;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  bool IsSuperAdmin(object a) { return ((MemberShip)a).IsSuperAdmin; }
        /// <summary>
        /// Passes resourceId through to MemberShip.GetDataAuth and returns that result without
        /// inspecting it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  object GetDataAuth(object a, long resourceId) { return ((MemberShip)a).GetDataAuth(resourceId); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  object GetRoleDataAuth(object a) { return ((RoleAuths)a).RoleDataAuth; }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  DataAuthModal GetDataAuthModal(object a) { return ((RoleDataAuth)a).DataAuthModal; }
        /// <summary>
        /// Works for any ICollection&lt;long&gt;, such as a List&lt;long&gt; or
        /// HashSet&lt;long&gt;. Passing a collection of another element type throws
        /// InvalidCastException.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  int GetCount(object a) { return ((ICollection<long>)a).Count; }
        /// <summary>
        /// Formats with exactly two arguments. A format string that refers to {2} or higher throws
        /// FormatException, and a null b or c renders as empty text.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  object FormatText(object a, object b, object c) { return string.Format((string)a, b, c); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  object GetCurrentUser(object a) { return ((MemberShip)a).Current; }
        /// <summary>
        /// Null strings join as empty, so concatenating "a", null and "c" gives "ac".
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  object ConcatStrings(object a, object b, object c) { return string.Concat((string)a, (string)b, (string)c); }
        /// <summary>
        /// Returns the same StringBuilder it appended to, which lets callers chain further appends.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  object AppendText(object a, object b) { return ((StringBuilder)a).Append((string)b); }
        /// <summary>
        /// Unlike ConcatStrings, this accepts any objects. It joins their ToString() results and
        /// treats null as empty, so 1, "-" and 2 give "1-2".
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  object ConcatObjects(object a, object b, object c) { return string.Concat(a, b, c); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  object GetRepository(object a) { return ((ICBCRMQueryFactory)a).Repository; }
        /// <summary>
        /// The second argument must be a string[]. Any other array type throws InvalidCastException
        /// before Find is called.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  object FindData(object a, object b) { return ((IRepository)a).Find((string[])b); }
        /// <summary>
        /// GetTables, GetTable, GetRows, GetRow and GetCell together walk ds.Tables[t].Rows[r][c].
        /// Any index out of range throws IndexOutOfRangeException, and a database null comes back
        /// as DBNull.Value rather than null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  object GetTables(object a) { return ((System.Data.DataSet)a).Tables; }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  object GetTable(object a, int b) { return ((System.Data.DataTableCollection)a)[b]; }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  object GetRows(object a) { return ((System.Data.DataTable)a).Rows; }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  object GetRow(object a, int b) { return ((System.Data.DataRowCollection)a)[b]; }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  object GetCell(object a, int b) { return ((System.Data.DataRow)a)[b]; }
        /// <summary>
        /// AlwaysTrue and AlwaysFalse return constants and ignore all input.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  bool AlwaysTrue() { return true; }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  bool AlwaysFalse() { return false; }
        /// <summary>
        /// Resolves a metadata token within the module that contains HRController. A token that
        /// names no type in that module throws.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  System.RuntimeTypeHandle ResolveTypeHandle(int token) { return typeof(HRController).Module.ResolveType(token).TypeHandle; }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  Type GetTypeFromHandle(RuntimeTypeHandle a) { return Type.GetTypeFromHandle(a); }
        /// <summary>
        /// Creates a lambda parameter of type a. b becomes its name, and a null name is allowed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  object CreateParameter(Type a, object b) { return Expression.Parameter(a, (string)b); }
        /// <summary>
        /// Passing the declaring type's handle is what lets this resolve methods declared on
        /// generic types.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  object GetMethodFromHandleOfType(System.RuntimeMethodHandle a, System.RuntimeTypeHandle b) { return MethodBase.GetMethodFromHandle(a, b); }
        /// <summary>
        /// Builds a property access from the property's accessor MethodInfo. Chained with
        /// CreateParameter, CreateTypedConstant and CreateEqual, it can produce a body such as
        /// p.Prop == value.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  object CreateProperty(object a, object b) { return Expression.Property((Expression)a, (MethodInfo)b); }
        /// <summary>
        /// The explicit type lets a constant match a nullable member, as in null typed as long?. A
        /// value that cannot be assigned to b throws ArgumentException.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  object CreateTypedConstant(object a, Type b) { return Expression.Constant(a, b); }
        /// <summary>
        /// Both operands must have matching types or an equality operator, otherwise
        /// Expression.Equal throws InvalidOperationException.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  object CreateEqual(object a, object b) { return Expression.Equal((Expression)a, (Expression)b); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  bool IsNullOrEmpty(object a) { return string.IsNullOrEmpty((string)a); }
        /// <summary>
        /// This one-argument form throws ArgumentException for methods declared on generic types.
        /// Those need GetMethodFromHandleOfType.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  object GetMethodFromHandle(System.RuntimeMethodHandle a) { return MethodBase.GetMethodFromHandle(a); }
        /// <summary>
        /// The constant's type is taken from the value's runtime type, and a null value is typed as
        /// object.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  object CreateConstant(object a) { return Expression.Constant(a); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  object GetFieldFromHandle(RuntimeFieldHandle a) { return FieldInfo.GetFieldFromHandle(a); }
        /// <summary>
        /// A null instance expression builds a static field access instead of an instance one.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  object CreateField(object a, object b) { return Expression.Field((Expression)a, (FieldInfo)b); }
        /// <summary>
        /// As with CreateField, a null instance expression produces a static method call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  object CreateCall(object a, object b, object c) { return Expression.Call((Expression)a, (MethodInfo)b, (Expression[])c); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  object CreateConvert(object a, Type b) { return Expression.Convert((Expression)a, b); }
        /// <summary>
        /// Sets AddBy on the entity in memory only. Nothing is written until a save call such as
        /// SaveEntity runs.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  void SetAddBy(object a, object b) { ((Basic<long>)a).AddBy = (User)b; }
        /// <summary>
        /// Passes b straight through to the entity's own Save.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  void SaveEntity(object a, object b) { ((Basic<long>)a).Save(b); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  void UpdateEntity(object a) { ((Basic<long>)a).Update(); }
        /// <summary>
        /// Calls the entity's MoveToRecycleBin, whereas SetInRecycleBin only sets the flag.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  void MoveEntityToRecycleBin(object a) { ((Basic<long>)a).MoveToRecycleBin(); }
        /// <summary>
        /// View() is protected on Controller, so this wrapper only compiles inside HRController.
        /// The view name is taken from the current action.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  object GetView(object a) { return ((HRController)a).View(); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  object GetAuditComment(object a) { return ((RecruitmentApply)a).AuditComment; }
        /// <summary>
        /// An empty or null char array trims trailing whitespace instead. For example, trimming
        /// "a,b," with ',' gives "a,b".
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  object TrimEndChars(object a, object b) { return ((string)a).TrimEnd((char[])b); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  void SetAuditComment(object a, object b) { ((RecruitmentApply)a).AuditComment = (string)b; }
        /// <summary>
        /// An empty or null separator array splits on whitespace. Adjacent separators produce empty
        /// entries, so "a,,b" split on ',' gives "a", "" and "b".
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  object SplitText(object a, object b) { return ((string)a).Split((char[])b); }
        /// <summary>
        /// The fourth argument is cast to string and passed as Save's third parameter.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  object SaveWithRepository(object a, object b, object c, object d) { return ((IRepository)a).Save(b, c, (string)d); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  object SubmitChanges(object a) { return ((ITranRepository)a).SubmitChange(); }
        /// <summary>
        /// c must be a string and d a boxed NHibernate.LockMode. Any other types throw
        /// InvalidCastException.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  void UpdateWithRepository(object a, object b, object c, object d) { ((IRepository)a).Update(b, (string)c, (NHibernate.LockMode)d); }
        /// <summary>
        /// Only changes the InRecycleBin property in memory.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  void SetInRecycleBin(object a, bool b) { ((Basic<long>)a).InRecycleBin = b; }
        /// <summary>
        /// Returns local time, not UTC, so results depend on the server's time zone.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  System.DateTime GetNow() { return System.DateTime.Now; }
        /// <summary>
        /// Parses using the current culture. Unparseable text throws FormatException, and null
        /// throws ArgumentNullException.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  System.DateTime ParseDate(object a) { return System.DateTime.Parse((string)a); }
        /// <summary>
        /// With c true and nullable operands, a null side yields a null bool? result, whereas false
        /// yields plain false. A null d selects the default comparison operator.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static  object CreateGreaterThanOrEqual(object a, object b, bool c, object d) { return Expression.GreaterThanOrEqual((Expression)a, (Expression)b, c, (MethodInfo)d); }
    }
}
