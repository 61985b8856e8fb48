/*
 * Serves recently reported user positions as JSON, and supplies static callbacks that shape entity
 * JSON. UserTrack checks permission 6060331, then getTrackList builds a raw SQL string from string
 * table fragments, the permission clause from GetSqlIn and an optional time cutoff, and flattens
 * the first result table. getTStr formats a signed time difference and getDistance gives a
 * great-circle distance in metres. The remaining static methods are handlers hooked onto a
 * SysActionResult's OnParseProp or OnParseEntity events, or predicates and selectors that take
 * object and cast it to Group, DictionaryData or Basic<long>.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using MELVABEX.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NHibernate;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using NPOI.SS.Util;
using System.Text.RegularExpressions;
using Group = MELVABEX.Models.Entity.Group;
using System.Collections.Concurrent;
using System.Management;
using StringTable = e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx;

namespace MELVABEX.Controllers
{
    public partial class HRController : BaseController
    {
        /// <summary>
        /// Builds a label from a prefix chosen by the sign of ts, an infix and a trailing part
        /// chosen by checkInType, and the hours, minutes and seconds.
        /// </summary>
        [NonAction]
        string getTStr(TimeSpan ts, string checkInType)
        {
            // Only a strictly positive span counts, so a zero span takes the same prefix as a
            // negative one.
            bool counted = ts.TotalSeconds > 0;
            string str = counted ? StringTable.e3XFFWhjQ(90286) : StringTable.e3XFFWhjQ(90248);
            string s2 = "", color = "";
            // If checkInType matches neither entry, s2 and color stay empty and the result is just
            // the prefix plus the duration.
            if (checkInType == StringTable.e3XFFWhjQ(89604))
            {
                color = counted ? StringTable.e3XFFWhjQ(89782) : StringTable.e3XFFWhjQ(89774);
                s2 = StringTable.e3XFFWhjQ(90324);
            }
            else if (checkInType == StringTable.e3XFFWhjQ(89616))
            {
                s2 = StringTable.e3XFFWhjQ(90332);
                color = counted ? StringTable.e3XFFWhjQ(89790) : StringTable.e3XFFWhjQ(89782);
            }
            // Negative TimeSpan components are negative, so -01:30:05 gives h=1, m=30, s=5. Only
            // these three components are read, so for 1 day 2 hours h is 2.
            int h = Math.Abs(ts.Hours);
            int m = Math.Abs(ts.Minutes);
            int s = Math.Abs(ts.Seconds);
            string total = "";
            // Each part is appended only when nonzero, so a zero span yields an empty duration.
            if (h > 0)
            {
                total = total + h + StringTable.e3XFFWhjQ(90340);
            }
            if (m > 0)
            {
                total = total + m + StringTable.e3XFFWhjQ(90348);
            }
            if (s > 0)
            {
                total = total + s + StringTable.e3XFFWhjQ(90354);
            }
            return str + s2 + total + color;
        }
        /// <summary>
        /// Spherical law of cosines with longitude before latitude in each pair. Two equator points
        /// one degree of longitude apart give about 6371.004 × 0.017453 km, roughly 111195 metres
        /// after truncation.
        /// </summary>
        [NonAction]
        int getDistance(double lng1, double lat1, double lng2, double lat2)
        {
            double EARTH_RADIUS = 6371.004;//地球半径：6371.004km 
            double radLat1 = lat1 * Math.PI / 180, radLat2 = lat2 * Math.PI / 180, radLng = (lng1 - lng2) * Math.PI / 180;
            // Math.Min caps the cosine at 1.0 so rounding on identical points cannot push Acos to
            // NaN. The int cast truncates the metres toward zero.
            int dist = (int)(EARTH_RADIUS * Math.Acos(Math.Min(1.0, Math.Cos(radLat1) * Math.Cos(radLat2) * Math.Cos(radLng) + Math.Sin(radLat1) * Math.Sin(radLat2))) * 1000);
            return dist;
        }
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [SysLogFilter("查看所有用户位置")]
        public ActionResult UserTrack(ICBCRMQueryFactory factory, MemberShip memberShip, string emyName, int pageIndex = 1, int pageSize = 50)
        {
            // AuthCheckBehavior.Return makes a failed check come back as false, which this method
            // turns into a failure JSON result.
            if (!memberShip.HasAuthorize(6060331, 0, AuthCheckBehavior.Return))
            {
                return ToJson(false, (StringTable.e3XFFWhjQ(19536)), StringTable.e3XFFWhjQ(15648), null, null);
            }
            // 300 limits rows to those newer than five minutes before the current time.
            List<object> list = getTrackList(factory, memberShip, emyName, 300);
            string pro = StringTable.e3XFFWhjQ(90412);
            var m = list;
            return ToJson(true, "", StringTable.e3XFFWhjQ(15648), m, FilterParseProp(pro));
        }
        /// <summary>
        /// The SQL is assembled in a fixed order: the base fragment, then the permission clause for
        /// 6060331, then the optional cutoff, then three closing fragments. Moving a piece changes
        /// the statement.
        /// </summary>
        [NonAction]
        private List<object> getTrackList(ICBCRMQueryFactory factory, MemberShip memberShip, string emyName, int? lastSecond = null)
        {
            StringBuilder strbuid = new StringBuilder();
            strbuid.Append(StringTable.e3XFFWhjQ(90616));
            strbuid.Append(GetSqlIn(memberShip, 6060331, (StringTable.e3XFFWhjQ(2854)), "", false));
            // A null lastSecond adds no time condition, so every permitted row is returned.
            if (lastSecond != null)
            {
                // With lastSecond 300 at 10:05:00 the bound is 10:00:00. AppendFormat writes it
                // into the SQL text using the current culture's date format.
                DateTime downLimit = DateTime.Now.AddSeconds(-lastSecond.Value);
                strbuid.AppendFormat(StringTable.e3XFFWhjQ(90972), downLimit);
            }
            strbuid.Append(StringTable.e3XFFWhjQ(91014));
            strbuid.Append(StringTable.e3XFFWhjQ(91222));
            strbuid.Append(StringTable.e3XFFWhjQ(91330));
            DataSet ds = factory.NRepository.Find(new string[] { strbuid.ToString() });
            // Only the first table of the DataSet is read.
            return ds.Tables[0].ToList<object>();
        }
        public HRController() : base(){}

        /// <summary>
        /// ret must be a SysActionResult. Otherwise the as cast yields null and the subscription
        /// throws NullReferenceException.
        /// </summary>
        [NonAction]
        private static void AttachUserPropParser(object ret)
        {
            (ret as SysActionResult).OnParseProp += ParseUserProp;
        }

        /// <summary>
        /// Acts only for one property name. A User entity is written under that name as an object
        /// with Name, UserName and Id. Handled is set even when the entity is not a User, in which
        /// case nothing is added.
        /// </summary>
        [NonAction]
        private static void ParseUserProp(object sender, object args)
        {
            User u = null;
            if ((args as ParsePropEventArgs).PropName != StringTable.e3XFFWhjQ(2854))
            {
                return;
            }
            u = (args as ParsePropEventArgs).Entity as User;
            if (u != null)
            {
                JObject propJson = new JObject();
                propJson.Add(StringTable.e3XFFWhjQ(2708), u.Name);
                propJson.Add(StringTable.e3XFFWhjQ(2728), u.UserName);
                propJson.Add(StringTable.e3XFFWhjQ(2658), u.Id);
                ((args as ParsePropEventArgs).JObject as JObject).Add((args as ParsePropEventArgs).PropName, propJson);
            }
            (args as ParsePropEventArgs).Handled = true;
        }

        /// <summary>
        /// A ParentId of null and a ParentId of 0 are both treated as having no parent.
        /// </summary>
        [NonAction]
        private static bool IsTopLevelGroup(object g)
        {
            if ((g as Group).ParentId == null || (g as Group).ParentId == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Works for any entity deriving from Basic&lt;long&gt;, not only groups.
        /// </summary>
        [NonAction]
        private static long GetEntityId(object m)
        {
            return (m as Basic<long>).Id;
        }

        /// <summary>
        /// Parents [1, 5] become the two ids joined by the separator entry. A null Parents list
        /// yields a fixed fallback entry instead.
        /// </summary>
        [NonAction]
        private static string JoinParentIds(object m)
        {
            if ((m as Group).Parents != null) { return String.Join<long>(StringTable.e3XFFWhjQ(2114), (m as Group).Parents); } else { return StringTable.e3XFFWhjQ(4934); }
        }

        [NonAction]
        private static bool HasManager(object u)
        {
            return (u as Group).ManagerId != null;
        }

        [NonAction]
        private static long GetManagerId(object u)
        {
            // Only valid after HasManager returns true; Value throws on a null ManagerId.
            return (u as Group).ManagerId.Value;
        }

        [NonAction]
        private static bool HasDeputyManager(object u)
        {
            return (u as Group).DeputyManagerId != null;
        }

        [NonAction]
        private static long GetDeputyManagerId(object u)
        {
            // Only valid after HasDeputyManager returns true; Value throws on a null DeputyManagerId.
            return (u as Group).DeputyManagerId.Value;
        }

        [NonAction]
        private static long GetGroupId(object g)
        {
            return (g as Group).Id;
        }

        /// <summary>
        /// Same test as IsDictionary100004Third.
        /// </summary>
        [NonAction]
        private static bool IsDictionary100004Second(object c)
        {
            return (c as DictionaryData).DictionaryId == 100004;
        }

        [NonAction]
        private static bool IsDictionary100150(object c)
        {
            return (c as DictionaryData).DictionaryId == 100150;
        }

        [NonAction]
        private static bool IsDictionary100151(object c)
        {
            return (c as DictionaryData).DictionaryId == 100151;
        }

        /// <summary>
        /// Both handlers go on the same result, one for whole entities and one for single
        /// properties.
        /// </summary>
        [NonAction]
        private static void AttachRecruitCategoryParsers(object ret)
        {
            (ret as SysActionResult).OnParseEntity += ParseRecruitCategoryEntity;
            (ret as SysActionResult).OnParseProp += ParseRecruitCategoryProp;
        }

        /// <summary>
        /// For the entity under one property name, adds a property that is empty for Id 1 and a
        /// fixed entry otherwise, a second property set to true, and for Id 1 a further true
        /// property.
        /// </summary>
        [NonAction]
        private static void ParseRecruitCategoryEntity(object sender, object args)
        {
            RecruitCategory rc = null;
            if ((args as ParseEntityEventArgs).PropName == (StringTable.e3XFFWhjQ(89878)))
            {
                rc = (args as ParseEntityEventArgs).Entity as RecruitCategory;
                if (rc != null)
                {
                    ((args as ParseEntityEventArgs).JObject as JObject).Add(new JProperty(StringTable.e3XFFWhjQ(91562), rc.Id == 1 ? "" : StringTable.e3XFFWhjQ(4940)));
                    ((args as ParseEntityEventArgs).JObject as JObject).Add(new JProperty(StringTable.e3XFFWhjQ(2596), true));
                    if (rc.Id == 1)
                    {
                        ((args as ParseEntityEventArgs).JObject as JObject).Add(new JProperty(StringTable.e3XFFWhjQ(91572), true));
                    }
                }
            }
        }

        /// <summary>
        /// For one property name it always writes an object with Id and Name, using empty strings
        /// when the entity is not a RecruitCategory, so the keys are present either way. For the
        /// property name ParseUserProp handles, it marks the property handled and adds nothing.
        /// </summary>
        [NonAction]
        private static void ParseRecruitCategoryProp(object sender, object args)
        {
            RecruitCategory u = null; JObject propJson;
            if ((args as ParsePropEventArgs).PropName == StringTable.e3XFFWhjQ(2630))
            {
                u = (args as ParsePropEventArgs).Entity as RecruitCategory;
                propJson = new JObject();
                if (u == null)
                {
                    propJson.Add(new JProperty(StringTable.e3XFFWhjQ(2658), ""));
                    propJson.Add(new JProperty(StringTable.e3XFFWhjQ(2646), ""));
                }
                else
                {
                    propJson.Add(new JProperty(StringTable.e3XFFWhjQ(2658), u.Id));
                    propJson.Add(new JProperty(StringTable.e3XFFWhjQ(2646), u.Name));
                }
                ((args as ParsePropEventArgs).JObject as JObject).Add(new JProperty(StringTable.e3XFFWhjQ(2630), propJson));
                (args as ParsePropEventArgs).Handled = true;
            }
            else if ((args as ParsePropEventArgs).PropName == StringTable.e3XFFWhjQ(2854))
            {
                (args as ParsePropEventArgs).Handled = true;
            }
        }

        [NonAction]
        private static bool IsDictionary100004Third(object c)
        {
            return (c as DictionaryData).DictionaryId == 100004;
        }

        /// <summary>
        /// Returns Sort unchanged, null included. GetSort7 through GetSort10 read the same field.
        /// </summary>
        [NonAction]
        private static int? GetSort6(object c)
        {
            return (c as DictionaryData).Sort;
        }

        [NonAction]
        private static bool IsDictionary100006(object c)
        {
            return (c as DictionaryData).DictionaryId == 100006;
        }

        [NonAction]
        private static int? GetSort7(object c)
        {
            return (c as DictionaryData).Sort;
        }

        [NonAction]
        private static bool IsDictionary100005Second(object c)
        {
            return (c as DictionaryData).DictionaryId == 100005;
        }

        [NonAction]
        private static int? GetSort8(object c)
        {
            return (c as DictionaryData).Sort;
        }

        [NonAction]
        private static bool IsDictionary100007Second(object c)
        {
            return (c as DictionaryData).DictionaryId == 100007;
        }

        [NonAction]
        private static int? GetSort9(object c)
        {
            return (c as DictionaryData).Sort;
        }

        [NonAction]
        private static bool IsDictionary100201(object c)
        {
            return (c as DictionaryData).DictionaryId == 100201;
        }

        [NonAction]
        private static int? GetSort10(object c)
        {
            return (c as DictionaryData).Sort;
        }
    }
}
