/*
 * Shapes how entities are turned into JSON for mobile responses by hooking parse events on result
 * objects, and holds small pass-through helpers used elsewhere in the controller. A helper such as
 * IgnoreCircularReference or SimplifyUserProp takes a result object and adds a handler to its
 * OnParseEntity or OnParseProp event. Each handler is created on first use, stored in a static
 * field and reused after that. Handlers act by writing into args.JObject and setting args.Handled,
 * or by clearing properties on the entity itself. The rest of the file wraps Convert,
 * expression-tree construction, reflection handle lookups and ClientFlage field reads behind
 * object-typed signatures.
 */
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace MELVABEX.Controllers
{
    public partial class MobileController : BaseController
    {
        // The handlers the helpers below subscribe, created once.
        private static EventHandler<ParseEntityEventArgs> ignoreCircularEntityHandler;
        /// <summary>
        /// Each of these delegates stays null until its subscribing helper first runs. After that,
        /// the same instance is added to every later result object.
        /// </summary>
        private static EventHandler<ParsePropEventArgs> ignoreCircularPropHandler, userPropHandler, userPropForQueryHandler, nullAmountPropHandler;
        private static Action<SysActionResult> simplifyUserPropAction, simplifyUserPropForQueryAction;

        // Role and group are returned as small objects with Id and Name only
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnParseRoleAndGroupProp(object sender, ParsePropEventArgs args)
        {
            // Roles is marked handled without anything being written to args.JObject.
            if (args.PropName == "Roles")
            {
                args.Handled = true;
                return;
            }
            // Role is reshaped only on User entities. A null Val, or one whose text is empty,
            // returns without setting Handled, so that property is left unhandled here.
            if (args.PropName == "Role" && args.Entity is User)
            {
                if (args.Val == null)
                {
                    return;
                }
                if (string.IsNullOrEmpty(args.Val.ToString()))
                {
                    return;
                }
                // This is a direct cast, so a non-empty Val that is not a Role throws
                // InvalidCastException.
                var role = (Role)args.Val;
                var role_json = new JObject();
                role_json["Id"] = role.Id;
                role_json["Name"] = role.Name;
                args.JObject["Role"] = role_json;
                args.Handled = true;
                return;
            }
            // Group uses an as-cast instead, so a null or non-Group value is left unhandled. This
            // check applies whatever the entity type is.
            if (args.PropName == "Group")
            {
                var group = args.Val as Group;
                if (group == null)
                {
                    return;
                }
                var group_json = new JObject();
                group_json["Name"] = group.Name;
                group_json["Id"] = group.Id;
                args.JObject["Group"] = group_json;
                args.Handled = true;
                return;
            }
            // Owner and Users are marked handled with nothing written, as Roles is.
            if (args.PropName == "Owner" || args.PropName == "Users")
            {
                args.Handled = true;
            }
        }

        // catch properties that need to be ignored which may cause circular reference problem
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void IgnoreCircularReference(object ret)
        {
            // Both handlers are added to the same result object. If ret is not a SysActionResult,
            // the cast throws InvalidCastException.
            object callee_2 = ret;
            if (ignoreCircularEntityHandler == null)
            {
                ignoreCircularEntityHandler = new EventHandler<ParseEntityEventArgs>(OnParseEntityIgnoreCircular);
            }
            ((SysActionResult)callee_2).OnParseEntity += ignoreCircularEntityHandler;
            object callee_3 = ret;
            if (ignoreCircularPropHandler == null)
            {
                ignoreCircularPropHandler = new EventHandler<ParsePropEventArgs>(OnParsePropIgnoreCircular);
            }
            ((SysActionResult)callee_3).OnParseProp += ignoreCircularPropHandler;
        }

        // handling no circular jsobj
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnParseEntityIgnoreCircular(object sender, ParseEntityEventArgs args)
        {
            // This runs per entity and changes the entity instance itself, not the JSON. Clearing
            // Posts, EnterpriseSms and Parents is therefore seen by any other code holding the
            // same Group.
            if (args.Entity is Group)
            {
                var group = args.Entity as Group;
                if (group != null)
                {
                    group.Posts = null;
                    group.EnterpriseSms = null;
                    group.Parents = null;
                }
                // SmsTemplateSet is always overwritten with a fixed text value for every Group,
                // whatever the entity holds.
                args.JObject["SmsTemplateSet"] = new JValue("移动端暂时不需要模块信息");
            }
            else if (args.Entity is User)
            {
                var user = args.Entity as User;
                if (user != null)
                {
                    // Users lose Picture on the instance itself, the same way Group collections
                    // are cleared above.
                    user.Picture = null;
                }
            }
        }

        /// <summary>
        /// Unlike OnParseRoleAndGroupProp, a non-null Role is dropped for any entity instead of
        /// being replaced by an {Id, Name} object. A null Role stays unhandled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnParsePropIgnoreCircular(object sender, ParsePropEventArgs args)
        {
            if (args.PropName == "Roles")
            {
                args.Handled = true;
                return;
            }
            if (args.PropName == "Role" && args.Val != null)
            {
                args.Handled = true;
                return;
            }
            if (args.PropName == "Owner")
            {
                args.Handled = true;
            }
        }

        // return *user* only with its ID and user name
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SimplifyUserProp(object ret)
        {
            object callee_2 = ret;
            if (userPropHandler == null)
            {
                userPropHandler = new EventHandler<ParsePropEventArgs>(OnParseUserProp);
            }
            ((SysActionResult)callee_2).OnParseProp += userPropHandler;
        }

        /// <summary>
        /// Only Owner is touched here. A User value becomes an object like {"UserName":"u7","Id":7}
        /// for Id 7. A null or non-User value still sets Handled but writes nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnParseUserProp(object sender, ParsePropEventArgs args)
        {
            if (args.PropName != "Owner")
            {
                return;
            }
            var user = args.Val as User;
            if (user != null)
            {
                var user_json = new JObject();
                user_json["UserName"] = user.UserName;
                user_json["Id"] = user.Id;
                args.JObject[args.PropName] = user_json;
            }
            args.Handled = true;
        }

        // return *user* only with its ID and user name
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SimplifyUserPropForQuery(object ret)
        {
            object callee_2 = ret;
            if (userPropForQueryHandler == null)
            {
                userPropForQueryHandler = new EventHandler<ParsePropEventArgs>(OnParseUserPropForQuery);
            }
            ((SysActionResult)callee_2).OnParseProp += userPropForQueryHandler;
        }

        /// <summary>
        /// Uses the same logic as OnParseUserProp, but it is reached through its own helper and
        /// cached delegate, so the two can be subscribed independently.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnParseUserPropForQuery(object sender, ParsePropEventArgs args)
        {
            if (args.PropName != "Owner")
            {
                return;
            }
            var user = args.Val as User;
            if (user != null)
            {
                var user_json = new JObject();
                user_json["UserName"] = user.UserName;
                user_json["Id"] = user.Id;
                args.JObject[args.PropName] = user_json;
            }
            args.Handled = true;
        }

        /// <summary>
        /// Convert.ToDecimal returns 0 for null and throws FormatException or InvalidCastException
        /// for values it cannot convert. Strings are parsed with the current culture.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static decimal ToDecimal(object m)
        {
            return Convert.ToDecimal(m);
        }

        // Gender, Owner
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int ToInt32(object m)
        {
            // Convert.ToInt32 returns 0 for null and rounds fractional values to the nearest even
            // number, so 2.5 gives 2 and 3.5 gives 4.
            return Convert.ToInt32(m);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void IgnoreProps(SysActionResult2 ret)
        {
            ret.OnParseProp += OnParseIgnoreProp(null, null);
        }

        // write unset amounts as explicit nulls
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void KeepNullAmounts(object ret)
        {
            // This helper casts to SysActionResult2, not SysActionResult, so it throws
            // InvalidCastException for any other result type.
            object callee_2 = ret;
            if (nullAmountPropHandler == null)
            {
                nullAmountPropHandler = new EventHandler<ParsePropEventArgs>(OnParseNullAmountProp);
            }
            ((SysActionResult2)callee_2).OnParseProp += nullAmountPropHandler;
        }

        /// <summary>
        /// Only the three listed names with a null Val are written, as keys holding a JSON null,
        /// and marked handled. Non-null values and all other properties fall through unhandled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnParseNullAmountProp(object sender, ParsePropEventArgs args)
        {
            string propName = (string)args.PropName;
            switch (propName)
            {
                case "Content":
                case "CommittedAmount":
                case "RealPayTotal":
                    if (args.Val == null)
                    {
                        args.JObject[propName] = null;
                        args.Handled = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Only a null or empty fullName is replaced. A whitespace-only name is kept, because
        /// IsNullOrEmpty does not trim.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void EnsureFullName<T>(RandModel<T> m)
        {
            if (string.IsNullOrEmpty(m.fullName))
            {
                m.fullName = "Unnamed";
            }
        }

        /// <summary>
        /// Behaves exactly like ToDecimal: null becomes 0 and unconvertible input throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static decimal ParseDecimal(object m)
        {
            return Convert.ToDecimal(m);
        }

        /// <summary>
        /// This helper and the ones below are thin wrappers over reflection and
        /// System.Linq.Expressions. Together they cover parameters, property and field access,
        /// constants, calls, NotEqual and AndAlso. Arguments typed as object are cast inside, so a
        /// wrong type throws InvalidCastException at the cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Type GetTypeFromHandle(RuntimeTypeHandle handle)
        {
            return Type.GetTypeFromHandle(handle);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CreateParameter(Type type, object name)
        {
            // A null name is cast without error and produces a parameter with no name.
            return Expression.Parameter(type, (string)name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetMethodFromHandle(RuntimeMethodHandle handle)
        {
            return MethodBase.GetMethodFromHandle(handle);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CreateProperty(object expr, object minfo)
        {
            // This overload takes the property's accessor method, so a MethodInfo that is not a
            // property accessor makes Expression.Property throw ArgumentException.
            return Expression.Property((Expression)expr, (MethodInfo)minfo);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CreateConstant(object obj, Type type)
        {
            // The explicit type fixes the constant's static type, for example a null typed as
            // string. The one-argument overload below uses obj's runtime type, and gives object
            // for null.
            return Expression.Constant(obj, type);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CreateNotEqual(object left, object right)
        {
            return Expression.NotEqual((Expression)left, (Expression)right);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CreateConstant(object obj)
        {
            return Expression.Constant(obj);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetFieldFromHandle(RuntimeFieldHandle handle)
        {
            return FieldInfo.GetFieldFromHandle(handle);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CreateField(object expr, object finfo)
        {
            return Expression.Field((Expression)expr, (FieldInfo)finfo);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CreateCall(object obj, object minfo, object args)
        {
            // obj may be null only when minfo is a static method. The argument array must match
            // the method's parameters, or Expression.Call throws.
            return Expression.Call((Expression)obj, (MethodInfo)minfo, (Expression[])args);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CreateAndAlso(object left, object right)
        {
            // The resulting expression evaluates right only when left is true.
            return Expression.AndAlso((Expression)left, (Expression)right);
        }

        /// <summary>
        /// The value is returned as object and then passed to the getters below, and each of them
        /// casts it to ClientFlage before reading one member.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetCurFlage()
        {
            return PELVORAAnswerBase.GetCurFlage();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetCertType(object flage)
        {
            return ((ClientFlage)flage).CertType;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetCertVersion(object flage)
        {
            return ((ClientFlage)flage).CertVersion;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetCmyName(object flage)
        {
            return ((ClientFlage)flage).CMYName;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetCmyCode(object flage)
        {
            return ((ClientFlage)flage).CmyCode;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool GetEnableMobileApp(object flage)
        {
            return ((ClientFlage)flage).EnableMobileApp;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool GetLock(object flage)
        {
            return ((ClientFlage)flage).Lock;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetSN(object flage)
        {
            return ((ClientFlage)flage).SN;
        }

        /// <summary>
        /// A non-User argument throws InvalidCastException at the cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetUserName(object user)
        {
            return ((User)user).UserName;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetVersion()
        {
            // Reads the static Version on each call, with no caching here.
            return MELVABEXAppContext.Version;
        }
    }
}
