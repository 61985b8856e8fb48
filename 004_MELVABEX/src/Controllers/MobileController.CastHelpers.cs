/*
 * Gives callers in MobileController typed access through untyped object arguments. Each helper
 * casts its arguments to a concrete model, event-args or Json.NET type and does one property read
 * or write, comparison, conversion or math call. The helpers share no state, so they can be called
 * in any order. A wrong runtime type raises InvalidCastException at the cast, and a null target
 * object raises NullReferenceException on member access before anything is assigned. Null strings
 * pass through the string casts unchanged, so the setters can store null.
 */
#region 

using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


#endregion

namespace MELVABEX.Controllers
{
    public partial class MobileController : BaseController
    {
        /// <summary>
        /// NoInlining stops the JIT from folding this helper into its caller, so it stays a
        /// separate call; a null b clears Category.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetCalendarCategory(object a, object b)
        {
            ((Calendars)a).Category = ((string)b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetCategoryColor(object a)
        {
            return ((CalCategory)a).CategoryColor;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetCalendarColor(object a, object b)
        {
            ((Calendars)a).Color = ((string)b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetCalendarCompletion(object a, object b)
        {
            ((Calendars)a).Completion = ((string)b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetCalendarPriorityType(object a, object b)
        {
            ((Calendars)a).PriorityType = ((string)b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetCalendarAttendees(object a, object b)
        {
            ((Calendars)a).Attendees = ((string)b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetCalendarAttendeeNames(object a, object b)
        {
            ((Calendars)a).AttendeeNames = ((string)b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float GetTrackLng(object a)
        {
            return ((UserTrack)a).Lng;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float GetTrackLat(object a)
        {
            return ((UserTrack)a).Lat;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetTrackIp(object a, object b)
        {
            ((UserTrack)a).IP = ((string)b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double Cos(double a)
        {
            return System.Math.Cos(a);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double Sin(double a)
        {
            return System.Math.Sin(a);
        }

        /// <summary>
        /// Math.Acos returns NaN for inputs outside -1 to 1, so a value that rounding pushes to,
        /// for example, 1.0000000001 yields NaN rather than 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double Acos(double a)
        {
            return System.Math.Acos(a);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetPropName(object a)
        {
            return ((ParseEventArgs)a).PropName;
        }

        /// <summary>
        /// Uses the string == operator, which tolerates null: two nulls compare equal and a single
        /// null compares unequal, unlike StringEqualsTo below.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool StringEquals(object a, object b)
        {
            return ((string)a) == ((string)b);
        }

        /// <summary>
        /// Writes the supplied value as given, so passing false overrides an earlier true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetHandled(object a, bool value)
        {
            ((ParseEventArgs)a).Handled = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsDefaultData(object a)
        {
            return ((DictionaryData)a).IsDefault;
        }

        /// <summary>
        /// Calls Equals on a, so a null a throws NullReferenceException, while a null b just
        /// returns false; the comparison is ordinal, like StringEquals.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool StringEqualsTo(object a, object b)
        {
            return ((string)a).Equals((string)b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetPropVal(object a)
        {
            return ((ParsePropEventArgs)a).Val;
        }

        /// <summary>
        /// Relies on Json.NET's implicit string-to-JToken conversion, which wraps the text as a
        /// string JValue rather than parsing it, so "{}" becomes a string token, not an object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object StringToToken(object a)
        {
            return ((JToken)((string)a));
        }

        /// <summary>
        /// JObject.Add throws ArgumentException if the object already has a property named b, so
        /// the same key must not be added twice.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddJProperty(object a, object b, object c)
        {
            ((JObject)a).Add((string)b, (JToken)c);
        }

        /// <summary>
        /// The long is wrapped as an integer JValue by the implicit conversion; the result can go
        /// straight into AddJProperty, which casts c back to JToken.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object LongToToken(long a)
        {
            return ((JToken)a);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetEntityJObject(object a)
        {
            return ((ParseEntityEventArgs)a).JObject;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetEntity(object a)
        {
            return ((ParseEntityEventArgs)a).Entity;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetGroupName(object a)
        {
            return ((Group)a).Name;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetRoleName(object a)
        {
            return ((Role)a).Name;
        }

        /// <summary>
        /// A null b clears the parent link; otherwise only b's Id is copied, so a parent with Id 7
        /// sets ParentId to 7 without keeping a reference to the parent object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetGroupParent(object a, object b)
        {
            ((Group)a).ParentId = b == null ? (long?)null : ((Group)b).Id;
        }

        /// <summary>
        /// Returns decimal, so money arithmetic with this value and GetSaleItemAmount avoids binary
        /// floating-point rounding.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static decimal GetRoyaltyMoney(object a)
        {
            return ((RoyaltyModel)a).royaltyMoney;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetRoyaltyMonth(object a)
        {
            return ((RoyaltyModel)a).month;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static decimal GetSaleItemAmount(object a)
        {
            return ((SaleItemModel)a).amount;
        }
    }
}
