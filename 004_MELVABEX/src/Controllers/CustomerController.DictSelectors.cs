/*
 * Holds static helpers for the customer controller that filter, order, check and project
 * dictionary entries, member grades and customers, plus a step that attaches a property-parsing
 * handler to an action result. Each dictionary ID has its own four helpers: a membership test
 * against that ID, a sort-key getter, a usability check that defers to the shared
 * IsDictionaryDataUsable, and a projection to an anonymous object. The projections return plain
 * object, so their fields can be read only through reflection, dynamic access or serialization.
 * The helpers keep no state except the cached parse-property handler delegate.
 */
#pragma warning disable 1591

namespace MELVABEX.Controllers
{
    #region << 命名空间依赖 >>

    using System;
    using System.Web;
    using System.Web.Mvc;
    using System.Web.Security;
    using System.Web.UI;

    using MELVABEX.Models.Entity;
    using MELVABEX.Utils;

    #endregion

    public partial class CustomerController : BaseController
    {
        /// <summary>
        /// Keeps only Id, Data and ParentId and drops DictionaryId, so the result no longer shows
        /// which dictionary an entry came from; narrow the source to one dictionary before
        /// projecting if that matters.
        /// </summary>
        private static object SelectDictionaryParentItem(DictionaryData d)
        {
            return new { d.Id, d.Data, d.ParentId };
        }

        /// <summary>
        /// Copies six grade fields into a new anonymous object, so later changes to the MemberGrade
        /// entity do not show in an object that was already built.
        /// </summary>
        private static object SelectMemberGrade(MemberGrade m)
        {
            return new { m.Id, m.Name, m.Discount, m.Grade, m.Integral, m.Sort };
        }

        /// <summary>
        /// The test is an exact match on the long ID, so an entry from any other dictionary, such
        /// as 100012, gives false here even though the helpers around it look the same.
        /// </summary>
        private static bool IsInDictionary100011(DictionaryData d)
        {
            return d.DictionaryId == 100011L;
        }

        /// <summary>
        /// Passes Sort through unchanged, so an entry with no sort value yields null rather than a
        /// default number.
        /// </summary>
        private static int? GetSort100011(DictionaryData d)
        {
            return d.Sort;
        }

        /// <summary>
        /// Defers to the shared usability rule, so changing IsDictionaryDataUsable changes the
        /// result for every dictionary ID in this file at once.
        /// </summary>
        private static bool IsUsable100011(DictionaryData d)
        {
            return IsDictionaryDataUsable(d);
        }

        /// <summary>
        /// Returns Id, Data and DictionaryId but not ParentId, unlike the 100026 and 100027
        /// projections.
        /// </summary>
        private static object SelectItem100011(DictionaryData d)
        {
            return new { d.Id, d.Data, d.DictionaryId };
        }

        private static bool IsInDictionary100026(DictionaryData d)
        {
            return d.DictionaryId == 100026L;
        }

        private static int? GetSort100026(DictionaryData d)
        {
            return d.Sort;
        }

        private static bool IsUsable100026(DictionaryData d)
        {
            return IsDictionaryDataUsable(d);
        }

        /// <summary>
        /// Unlike most projections here, this one also carries ParentId, so consumers can see links
        /// between entries of this dictionary.
        /// </summary>
        private static object SelectItem100026(DictionaryData d)
        {
            return new { d.Id, d.Data, d.DictionaryId, d.ParentId };
        }

        private static bool IsInDictionary100027(DictionaryData d)
        {
            return d.DictionaryId == 100027L;
        }

        private static int? GetSort100027(DictionaryData d)
        {
            return d.Sort;
        }

        private static bool IsUsable100027(DictionaryData d)
        {
            return IsDictionaryDataUsable(d);
        }

        /// <summary>
        /// Same field set as the 100026 projection, so both dictionaries give results of the same
        /// shape.
        /// </summary>
        private static object SelectItem100027(DictionaryData d)
        {
            return new { d.Id, d.Data, d.DictionaryId, d.ParentId };
        }

        private static bool IsInDictionary100012(DictionaryData d)
        {
            return d.DictionaryId == 100012L;
        }

        private static int? GetSort100012(DictionaryData d)
        {
            return d.Sort;
        }

        private static bool IsUsable100012(DictionaryData d)
        {
            return IsDictionaryDataUsable(d);
        }

        /// <summary>
        /// Returns the standard three-field shape that most of the groups below also use.
        /// </summary>
        private static object SelectItem100012(DictionaryData d)
        {
            return new { d.Id, d.Data, d.DictionaryId };
        }

        private static bool IsInDictionary100013(DictionaryData d)
        {
            return d.DictionaryId == 100013L;
        }

        private static int? GetSort100013(DictionaryData d)
        {
            return d.Sort;
        }

        private static bool IsUsable100013(DictionaryData d)
        {
            return IsDictionaryDataUsable(d);
        }

        private static object SelectItem100013(DictionaryData d)
        {
            return new { d.Id, d.Data, d.DictionaryId };
        }

        private static bool IsInDictionary100014(DictionaryData d)
        {
            return d.DictionaryId == 100014L;
        }

        private static int? GetSort100014(DictionaryData d)
        {
            return d.Sort;
        }

        private static bool IsUsable100014(DictionaryData d)
        {
            return IsDictionaryDataUsable(d);
        }

        private static object SelectItem100014(DictionaryData d)
        {
            return new { d.Id, d.Data, d.DictionaryId };
        }

        /// <summary>
        /// Like every group, this one only compares the ID, reads Sort, defers the usability check
        /// and projects, so adding a dictionary means adding another set of four helpers.
        /// </summary>
        private static bool IsInDictionary100015(DictionaryData d)
        {
            return d.DictionaryId == 100015L;
        }

        private static int? GetSort100015(DictionaryData d)
        {
            return d.Sort;
        }

        private static bool IsUsable100015(DictionaryData d)
        {
            return IsDictionaryDataUsable(d);
        }

        private static object SelectItem100015(DictionaryData d)
        {
            return new { d.Id, d.Data, d.DictionaryId };
        }

        private static bool IsInDictionary100016(DictionaryData d)
        {
            return d.DictionaryId == 100016L;
        }

        private static int? GetSort100016(DictionaryData d)
        {
            return d.Sort;
        }

        private static bool IsUsable100016(DictionaryData d)
        {
            return IsDictionaryDataUsable(d);
        }

        private static object SelectItem100016(DictionaryData d)
        {
            return new { d.Id, d.Data, d.DictionaryId };
        }

        /// <summary>
        /// The groups do not appear in numeric order; each group stands alone, so their position in
        /// the file does not affect any result.
        /// </summary>
        private static bool IsInDictionary100009(DictionaryData d)
        {
            return d.DictionaryId == 100009L;
        }

        private static int? GetSort100009(DictionaryData d)
        {
            return d.Sort;
        }

        private static bool IsUsable100009(DictionaryData d)
        {
            return IsDictionaryDataUsable(d);
        }

        private static object SelectItem100009(DictionaryData d)
        {
            return new { d.Id, d.Data, d.DictionaryId };
        }

        private static bool IsInDictionary100017(DictionaryData d)
        {
            return d.DictionaryId == 100017L;
        }

        private static int? GetSort100017(DictionaryData d)
        {
            return d.Sort;
        }

        private static bool IsUsable100017(DictionaryData d)
        {
            return IsDictionaryDataUsable(d);
        }

        private static object SelectItem100017(DictionaryData d)
        {
            return new { d.Id, d.Data, d.DictionaryId };
        }

        private static bool IsInDictionary100025(DictionaryData d)
        {
            return d.DictionaryId == 100025L;
        }

        private static int? GetSort100025(DictionaryData d)
        {
            return d.Sort;
        }

        private static bool IsUsable100025(DictionaryData d)
        {
            return IsDictionaryDataUsable(d);
        }

        private static object SelectItem100025(DictionaryData d)
        {
            return new { d.Id, d.Data, d.DictionaryId };
        }

        /// <summary>
        /// The ID is matched as the exact literal 100103L; an entry with ID 100013 falls into its
        /// own group instead.
        /// </summary>
        private static bool IsInDictionary100103(DictionaryData d)
        {
            return d.DictionaryId == 100103L;
        }

        private static int? GetSort100103(DictionaryData d)
        {
            return d.Sort;
        }

        private static bool IsUsable100103(DictionaryData d)
        {
            return IsDictionaryDataUsable(d);
        }

        private static object SelectItem100103(DictionaryData d)
        {
            return new { d.Id, d.Data, d.DictionaryId };
        }

        private static bool IsInDictionary100010(DictionaryData d)
        {
            return d.DictionaryId == 100010L;
        }

        private static int? GetSort100010(DictionaryData d)
        {
            return d.Sort;
        }

        private static bool IsUsable100010(DictionaryData d)
        {
            return IsDictionaryDataUsable(d);
        }

        private static object SelectItem100010(DictionaryData d)
        {
            return new { d.Id, d.Data, d.DictionaryId };
        }

        /// <summary>
        /// As in the other groups, the projection leaves out Sort, so ordering must be applied
        /// before projecting because the sort value is gone afterwards.
        /// </summary>
        private static bool IsInDictionary100075(DictionaryData d)
        {
            return d.DictionaryId == 100075L;
        }

        private static int? GetSort100075(DictionaryData d)
        {
            return d.Sort;
        }

        private static bool IsUsable100075(DictionaryData d)
        {
            return IsDictionaryDataUsable(d);
        }

        private static object SelectItem100075(DictionaryData d)
        {
            return new { d.Id, d.Data, d.DictionaryId };
        }

        private static bool IsInDictionary100090(DictionaryData d)
        {
            return d.DictionaryId == 100090L;
        }

        private static int? GetSort100090(DictionaryData d)
        {
            return d.Sort;
        }

        private static bool IsUsable100090(DictionaryData d)
        {
            return IsDictionaryDataUsable(d);
        }

        private static object SelectItem100090(DictionaryData d)
        {
            return new { d.Id, d.Data, d.DictionaryId };
        }

        private static bool IsInDictionary100076(DictionaryData d)
        {
            return d.DictionaryId == 100076L;
        }

        private static int? GetSort100076(DictionaryData d)
        {
            return d.Sort;
        }

        private static bool IsUsable100076(DictionaryData d)
        {
            return IsDictionaryDataUsable(d);
        }

        private static object SelectItem100076(DictionaryData d)
        {
            return new { d.Id, d.Data, d.DictionaryId };
        }

        private static bool IsInDictionary100102(DictionaryData d)
        {
            return d.DictionaryId == 100102L;
        }

        private static int? GetSort100102(DictionaryData d)
        {
            return d.Sort;
        }

        private static bool IsUsable100102(DictionaryData d)
        {
            return IsDictionaryDataUsable(d);
        }

        private static object SelectItem100102(DictionaryData d)
        {
            return new { d.Id, d.Data, d.DictionaryId };
        }

        /// <summary>
        /// Last dictionary group; its helpers work the same way as those of every group above it.
        /// </summary>
        private static bool IsInDictionary100008(DictionaryData d)
        {
            return d.DictionaryId == 100008L;
        }

        private static int? GetSort100008(DictionaryData d)
        {
            return d.Sort;
        }

        private static bool IsUsable100008(DictionaryData d)
        {
            return IsDictionaryDataUsable(d);
        }

        private static object SelectItem100008(DictionaryData d)
        {
            return new { d.Id, d.Data, d.DictionaryId };
        }

        /// <summary>
        /// Subscribes HandleParseProp to the result's OnParseProp event so the result can call back
        /// into this controller when it parses properties.
        /// </summary>
        private static void AttachParsePropHandler(SysActionResult ret)
        {
            // Builds the delegate on the first call only and reuses the stored instance on every
            // later call instead of allocating a new one each time.
            if (cachedParsePropHandler == null)
            {
                cachedParsePropHandler = new EventHandler<ParsePropEventArgs>(HandleParseProp);
            }
            // Each call adds another subscription; calling this twice on the same result makes
            // HandleParseProp run twice for each event it raises.
            ret.OnParseProp += cachedParsePropHandler;
        }

        /// <summary>
        /// Takes the long key from GetEntityKey, so the customer key follows whatever rule that
        /// method applies rather than reading a field here.
        /// </summary>
        private static long SelectCustomerKey(Customer c)
        {
            return GetEntityKey(c);
        }

        /// <summary>
        /// Builds a six-field customer summary; fields not listed, such as contact details, are
        /// left out of the projected object.
        /// </summary>
        private static object SelectCustomerSummary(Customer c)
        {
            return new { c.Id, c.Name, c.SuperiorCategoryId, c.State, c.Owner, c.AddTime };
        }

        /// <summary>
        /// 原样返回DateTime值
        /// </summary>
        /// <param name="input">DateTime类型的值</param>
        /// <returns>DateTime类型的值</returns>
        private static DateTime GetDate(DateTime input)
        {
            return input;
        }

        /// <summary>
        /// Also returns its input unchanged, so a date used as a key keeps its time of day: 09:00
        /// and 17:00 on the same day give two different keys, not one.
        /// </summary>
        private static DateTime GetDateKey(DateTime input)
        {
            return input;
        }
    }
}
