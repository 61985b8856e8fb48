/*
 * Handles adding and editing vehicle service records, offers dictionary and colour lookups, and
 * attaches property-parsing handlers to SysActionResult objects. The add and update actions follow
 * one path: check authorization, run validCarService, and stop with a failed JSON response unless
 * it returns the success string. Otherwise they save the record and then update the linked Car's
 * State and CarState from the record's Type and IsRuning. The Attach methods share static delegate
 * fields, which they fill on first use and then reuse for every later subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using System.Web.UI;
using Newtonsoft.Json.Linq;
using Ionic.Zip;
using System.Net.Http;
using System.IO;
using NPOI.XSSF.UserModel;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;


namespace MELVABEX.Controllers
{
    /// <summary>
    /// OfficeController
    /// </summary>
    public partial class OfficeController : BaseController
    {
        #region 车辆维修保养
        /// <summary>
        /// 新增
        /// </summary>
        /// <param name="user"></param>
        /// <param name="factory"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        [SysLogFilter("新增车辆维修保养")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult CarServiceAdd(MemberShip user, ICBCRMQueryFactory factory, CarService model)
        {
            string msg = null;
            Car car = null;
            // Authorization comes first, so an unauthorized caller gets the fixed failure message
            // without the model being validated or saved.
            if (user.HasAuthorize())
            {
                // validCarService returns the same looked-up string used in this comparison when
                // nothing is wrong; any other text, including the null-model message, ends the
                // request as a failure.
                msg = validCarService(factory, model);
                if (msg != e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2538))
                {
                    return ToJson(false, msg, e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(15648));
                }
                // The service record is written before the car is touched, so the car update below
                // sees the saved record.
                model.Save();
                if (model.Car != null)
                {
                    car = (Car)model.Car;
                    // A Type equal to the looked-up string at 114736 sets State 4; any other Type
                    // gives 5. Validation has already ruled out an empty Type.
                    if (model.Type == e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(114736))
                    {
                        car.State = 4;
                    }
                    else
                    {
                        car.State = 5;
                    }
                    // IsRuning true gives CarState 0 and false gives 1, so a car that keeps
                    // running during service is stored as 0.
                    car.CarState = model.IsRuning ? 0 : 1;
                    car.SaveOrUpdate();
                }
            }
            else
            {
                return ToJson(false, e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(93264), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(15648));
            }
            // The payload returns the Id and AddTime that Save left on the model, so the client
            // can refer to the new record.
            return ToJson(true, e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(38162), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(15648), new { Id = model.Id, AddTime = model.AddTime }, null);
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="user"></param>
        /// <param name="factory"></param>
        /// <param name="model"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [SysLogFilter("编辑车辆维修保养")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult CarServiceUpdate(MemberShip user, ICBCRMQueryFactory factory, CarService model, long id)
        {
            string msg = null;
            Car car = null;
            // Authorization is checked against the Id carried in the posted model.
            if (user.HasAuthorize(0, model.Id))
            {
                msg = validCarService(factory, model);
                if (msg != e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2538))
                {
                    return ToJson(false, msg, e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(15648));
                }
                // SaveOrUpdate is used here where the add action calls Save; the car-state rules
                // that follow are the same as in the add action.
                model.SaveOrUpdate();
                if (model.Car != null)
                {
                    car = (Car)model.Car;
                    if (model.Type == e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(114736))
                    {
                        car.State = 4;
                    }
                    else
                    {
                        car.State = 5;
                    }
                    car.CarState = model.IsRuning ? 0 : 1;
                    car.SaveOrUpdate();
                }
            }
            else
            {
                return ToJson(false, e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(93264), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(15648));
            }
            // Unlike the add action, success here returns only a message and no data payload.
            return ToJson(true, e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(38208), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(15648));
        }

        /// <summary>
        /// 验证车辆维修保养实体
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string validCarService(ICBCRMQueryFactory factory, CarService model)
        {
            string msg = "";
            var errors = new List<string>();

            // A null model returns at once with its own message, before any field checks run.
            if (model == null)
                return e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(18918);
            // This value is the success string that both callers compare against; it is returned
            // unchanged when no errors are collected.
            msg = e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2538);
            // A missing Car or an Id of zero or below (for example 0 on an unsaved car) counts as
            // an error.
            if (model.Car == null || model.Car.Id <= 0)
            {
                errors.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(114678));
            }

            // Only null or empty Type is rejected; a whitespace-only Type passes.
            if (model.Type == null || model.Type == "")
            {
                errors.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(114744));
            }

            if (errors.Count > 0)
            {
                // All collected errors are joined with a looked-up separator, so both failures
                // come back as one string such as "A<sep>B".
                msg = string.Join(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(4426), errors);
            }

            return msg;
        }
        #endregion

        #region 日程
        /// <summary>
        /// 获取字典
        /// </summary>
        /// <param name="factory">仓储</param>
        /// <param name="id">id</param>
        /// <returns>返回字典列表</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<DictionaryData> getDicts(ICBCRMQueryFactory factory, long id)
        {
            // Returns the DictionaryData rows whose DictionaryId equals id, ordered by Sort
            // ascending; an id with no rows gives an empty list.
            return factory.Create<DictionaryData>().Where(dict => dict.DictionaryId == id)
                .OrderBy(dict => dict.Sort).ToList<DictionaryData>();
        }

        /// <summary>
        /// 按键取多组字典
        /// </summary>
        private Dictionary<string, List<DictionaryData>> getDicts(ICBCRMQueryFactory factory, Dictionary<string, long> ids)
        {
            // Each key maps to the ordered list for its id, with one query per entry.
            return ids.ToDictionary(p => p.Key, p => getDicts(factory, p.Value));
        }
        #endregion


        #region 新版日程
        /// <summary>
        /// 新版日程
        /// </summary>
        /// <param name="factory"></param>
        /// <returns></returns>
        [SysLogFilter("新版日程")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        [AcceptVerbs(HttpVerbs.Post | HttpVerbs.Get)]
        public ActionResult CbCalendar(ICBCRMQueryFactory factory)
        {
            // Returns success with an empty message and no data; the factory is not read.
            return ToJson(true, "", e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(15648));
        }

        /// <summary>
        /// 颜色列表
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Dictionary<string, string> ColorDictionary()
        {
            // A new dictionary of 23 looked-up key/value pairs is built on each call; Add throws
            // ArgumentException if any two keys resolve to the same string.
            Dictionary<string, string> colors = new Dictionary<string, string>();
            colors.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(4934), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(114804));
            colors.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(4940), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(114822));
            colors.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(53104), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(114840));
            colors.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(111356), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(114858));
            colors.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(114876), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(114882));
            colors.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(114900), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(114906));
            colors.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(114924), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(114930));
            colors.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(97820), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(114948));
            colors.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(114966), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(114972));
            colors.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(114990), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(114996));
            colors.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(101280), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(115014));
            colors.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(115032), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(115040));
            colors.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(115058), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(115066));
            colors.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(115084), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(115092));
            colors.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(115110), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(115118));
            colors.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(115136), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(115144));
            colors.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(115162), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(115170));
            colors.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(115188), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(115196));
            colors.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(115214), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(115222));
            colors.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(115240), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(115248));
            colors.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(115266), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(115274));
            colors.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(115292), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(115300));
            colors.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(115318), e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(115326));
            return colors;
        }
        #endregion

        #region 外出登记
        /// <summary>
        /// These delegates are static, so one cached instance is shared by every controller
        /// instance and reused on each subscription.
        /// </summary>
        private static EventHandler<ParsePropEventArgs> booleanPropHandler, userInfoPropHandler, extraPropHandler, extraPropParser;

        /// <summary>
        /// Subscribes ParseBooleanProp to the result's OnParseProp event and creates the cached
        /// delegate only on first use; ret must be a SysActionResult or the cast throws
        /// InvalidCastException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AttachBooleanPropHandler(object ret)
        {
            ((SysActionResult)ret).OnParseProp += booleanPropHandler ?? (booleanPropHandler = ParseBooleanProp);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ParseBooleanProp(object sender, ParsePropEventArgs args)
        {
            // For any of three looked-up property names, the handler sets Handled and adds nothing
            // to args.JObject itself.
            if ((e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(115344) == args.PropName)
                || (e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2854) == args.PropName) || (e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(115372) == args.PropName))
            {
                args.Handled = true;
            }
        }

        /// <summary>
        /// Subscribes ParseUserInfoProp through the same lazily cached delegate pattern used for
        /// the boolean handler.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AttachUserInfoHandler(object ret)
        {
            ((SysActionResult)ret).OnParseProp += userInfoPropHandler ?? (userInfoPropHandler = ParseUserInfoProp);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ParseUserInfoProp(object sender, ParsePropEventArgs args)
        {
            // This property name (2854) is also one of the names matched by ParseBooleanProp.
            if (e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2854) == args.PropName)
            {
                // A Val that is null or not a User adds nothing, but the property is still marked
                // handled.
                User user = args.Val as User;
                if (null != user)
                {
                    // The User is written as a small object holding only IdCard, Wages and Id,
                    // placed under the original property name.
                    JObject uInfo = new JObject();
                    uInfo.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2708), user.IdCard);
                    uInfo.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2728), user.Wages);
                    uInfo.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2658), user.Id);
                    args.JObject.Add(args.PropName, uInfo);
                }
                args.Handled = true;
            }
        }

        /// <summary>
        /// On first call, copies extraPropParser into extraPropHandler, then subscribes whatever
        /// delegate that field holds.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AttachExtraPropHandler(object ret)
        {
            ((SysActionResult)ret).OnParseProp += extraPropHandler ?? (extraPropHandler = extraPropParser);
        }
        #endregion
    }
}
