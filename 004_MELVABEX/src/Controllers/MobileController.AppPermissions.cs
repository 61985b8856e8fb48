/*
 * Handles mobile requests for four things: saving the current user's app alarm settings, reporting
 * which permission codes that user holds, listing customers page by page, and adding a customer
 * with contacts. SaveAppConfig looks up an existing AppUserConfig by the current user's id and
 * either updates it or saves a new one. GetAuth builds a nested anonymous object of permission
 * codes, and getAuthDict turns it, by reflection, into nested dictionaries of HasAuthorize
 * results. Customer queries non-recycled customers, newest first, and CustomerAdd sets fixed
 * defaults, saves the customer and then links and saves each posted contact.
 */
#region
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using Brivenex.QDF.Core.Collections;
using Brivenex.QDF.LinqToHqlProvider;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using System.Linq;
#endregion

namespace MELVABEX.Controllers
{
    public partial class MobileController : BaseController
    {
        ///<summary>
        /// 保存用户APP设置
        ///</summary>
        ///<param name="factory"></param>
        ///<param name="model"></param>
        ///<param name="memberShip"></param>
        [HttpPost]
        [SysLogFilter("保存APP设置")]
        public ActionResult SaveAppConfig(MELVABEX.Utils.ICBCRMQueryFactory factory
            , MemberShip memberShip, AppUserConfig model)
        {
            // 判断是否已设置过   是-更新 ，否-新增
            long uid = memberShip.Current.Id;
            // The user's existing config is found by its AddBy id, and null means none exists yet;
            // if several rows matched, only the first would be updated.
            AppUserConfig config = factory.Query<AppUserConfig>().Where(t => t.AddBy.Id == uid).FirstOrDefault();
            if (config != null)
            {
                // 修改设置
                config.CommunicationAlarm = model.CommunicationAlarm; config.TrafficAlert = model.TrafficAlert; config.SignAlarm = model.SignAlarm; config.BirthdayAlarm = model.BirthdayAlarm;
                // AddTime is reset on every update, so it holds the time of the latest save rather
                // than the first.
                config.AddTime = DateTime.Now;
                config.AddBy = memberShip.Current;
                // Only the four alarm flags are copied from the posted model; the stored row keeps
                // its own identity, so Update is used instead of Save.
                factory.NRepository.Update(config);
            }
            else
            {
                // 新增
                model.AddTime = DateTime.Now;
                model.AddBy = memberShip.Current;
                factory.NRepository.Save(model);
            }
            // The same success response is returned on both the insert and the update path.
            return ToJson(true, "", "操作成功", null, null);
        }

        #region 访问权限接口列表

        /// <summary>
        /// 获取访问权限接口
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult GetAuth(MELVABEX.Utils.ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            // Each property name becomes a key in the JSON result, and each long is a permission
            // code checked for the current user. Nested groups such as Attendance come back as
            // nested objects, so Attendance.Add.Add is answered at the key path Attendance → Add →
            // Add. Every leaf must be a long literal (the L suffix), because getAuthDict unboxes
            // leaves with a (long) cast.
            var authObj = new
            {
                // 外勤全局设置
                Attendance = new
                {
                    Add = new
                    {
                        Add = 1020101L,
                        AddOnEdit = 1020102L,
                        AddOnDelete = 1020103L,
                        AddOnCommon = 1020104L
                    },
                    Update = new
                    {
                        Add = 1020301L,
                        AddOnEdit = 1020302L,
                        AddOnDelete = 1020303L,
                        AddOnCommon = 1020304L
                    },
                    Result = new
                    {
                        Add = 1020401L,
                        AddOnEdit = 1020402L,
                        AddOnDelete = 1020403L,
                        AddOnCommon = 1020404L
                    },
                    Config = new
                    {
                        Add = 1020501L,
                        AddOnEdit = 1020502L,
                        AddOnDelete = 1020503L,
                        AddOnCommon = 1020504L
                    },
                    Position = new
                    {
                        Add = 1020601L,
                        AddOnEdit = 1020602L,
                        AddOnDelete = 1020603L,
                        AddOnCommon = 1020604L
                    },
                    Product = new
                    {
                        Add = 1020701L,
                        AddOnEdit = 1020702L,
                        AddOnDelete = 1020703L,
                        AddOnCommon = 1020704L
                    },
                    Order = new
                    {
                        Add = 1020801L,
                        AddOnEdit = 1020802L,
                        AddOnDelete = 1020803L,
                        AddOnCommon = 1020804L
                    }
                },
                SendGroupEmail = new
                {
                    Add = 1030001L,
                    AddOnEdit = 1030002L,
                    AddOnDelete = 1030003L,
                    AddOnCommon = 1030004L
                },
                // 线下拓客
                SignIn = new
                {
                    Add = 2020401L,
                    AddOnEdit = 2020402L,
                    AddOnDelete = 2020403L,
                    AddOnCommon = 2020404L
                },
                // 签到/签退
                SignInAndOut = new
                {
                    Add = 2020501L,
                    AddOnEdit = 2020502L,
                    AddOnDelete = 2020503L,
                    AddOnCommon = 2020504L
                },
                // 短信
                SendSms = new
                {
                    Add = 2020601L,
                    AddOnEdit = 2020602L,
                    AddOnDelete = 2020603L,
                    AddOnCommon = 2020604L
                },
                // 调研
                Survey = new
                {
                    Add = 5020001L,
                    AddOnEdit = 5020002L,
                    AddOnDelete = 5020003L,
                    AddOnCommon = 5020004L
                },
                // 记事本总开关
                Memo = new
                {
                    Add = 4030000L,
                    AddOnEdit = 4030002L,
                    AddOnDelete = 4030003L,
                    AddOnCommon = 4030004L
                },
                // 活动
                Activity = new
                {
                    Add = 4040001L,
                    AddOnEdit = 4040002L,
                    AddOnDelete = 4040003L,
                    AddOnCommon = 4040004L
                },
                // 通讯总开关
                CallHistoryAdd = new
                {
                    Add = 4020101L,
                    AddOnEdit = 4020102L,
                    AddOnDelete = 4020103L,
                    AddOnCommon = 4020104L
                },
                // 流量统计
                Track = new
                {
                    ShowAll = 6060311L,
                    ShowItem = 6060312L,
                    Edit = 6060315L,
                    Delete = 6060314L
                },
                // 门禁论坛
                Forum = new
                {
                    Delete = 6060321L
                },
                // 会议统计
                Statistics = new
                {
                    Add = 3020001L,
                    AddOnEdit = 3020002L,
                    AddOnDelete = 3020003L,
                    AddOnCommon = 3020004L
                },
                // 成交总开关
                DealAdd = new
                {
                    Add = 3050001L,
                    AddOnEdit = 3050002L,
                    AddOnDelete = 3050003L,
                    AddOnCommon = 3050004L
                },
                // 获取所有未预约的会议名称
                GetAllunFixedConference = new
                {
                    View = 6060331L,
                    Delete = 6060339L
                },
                // 获取消息列表请求
                GetMessageNoticeList = new
                {
                    Nomal = 912L,
                    Perfected = 914L,
                    Success = 913L
                }
            };
            // The permission tree is evaluated for this request's member before it is serialized,
            // so clients get flags instead of raw codes.
            return ToJson2(true, "", "操作成功", getAuthDict(authObj, memberShip), null);
        }

        /// <summary>
        /// 按属性名递归生成权限判断结果
        /// </summary>
        /// <param name="authObj"></param>
        /// <param name="memberShip"></param>
        private Dictionary<string, object> getAuthDict(object authObj, MemberShip memberShip)
        {
            // The properties of the object are read, either the anonymous tree at the top level or
            // one of its nested groups at each recursion.
            var props = authObj.GetType().GetProperties();
            var dict = new Dictionary<string, object>();
            foreach (var prop in props)
            {
                // Value-type properties are treated as leaf codes, and any other property is
                // treated as a nested group. An int-typed leaf would make the (long) unbox cast
                // throw, so leaves have to stay long.
                if (prop.PropertyType.IsValueType)
                {
                    // Each leaf code is checked with HasAuthorize, passing 0 and
                    // AuthCheckBehavior.Return, and the result is stored under the property name;
                    // for example, Forum.Delete becomes dict["Forum"]["Delete"].
                    dict.Add(prop.Name, memberShip.HasAuthorize((long)prop.GetValue(authObj, null), 0, AuthCheckBehavior.Return));
                }
                else
                {
                    // Recursion depth follows the nesting of the anonymous object, and each group
                    // gets its own dictionary.
                    dict.Add(prop.Name, getAuthDict(prop.GetValue(authObj, null), memberShip));
                }
            }
            return dict;
        }

        #endregion

        #region 基础数据接口列表
        /// <summary>
        /// 获取客户列表
        /// </summary>
        [HttpGet]
        [SysLogFilter("用移动端查看客户列表")]
        public ActionResult Customer(ICBCRMQueryFactory factory, MemberShip memberShip, string keyword, int pageIndex = 1, int pageSize = 20)
        {
            // Customers whose InRecycleBin flag is set are excluded before any keyword filter is
            // applied.
            IQueryable<Customer> query = factory.Create<Customer>(false).Where(t => t.InRecycleBin == false);
            if (!string.IsNullOrEmpty(keyword))
            {
                // The keyword only narrows by customer name; a null or empty keyword leaves the
                // query unfiltered.
                query = query.Where(t => t.Name.Contains(keyword));
            }
            // Results are sorted newest first by AddTime, then paged; by default the first page
            // holds 20 rows.
            var data = query.OrderByDescending(t => t.AddTime).ToPagers(pageIndex, pageSize);
            // The ExistData result is sent alongside the page under the custom action key "fild".
            var fild = ExistData();
            return ToJson(true, "", "操作成功", data, (sysAction) => { sysAction.RegCustomAction("fild", fild); });
        }

        /// <summary>
        /// 移动端新增客户 2014-02-20
        /// </summary>
        /// <param name="model"></param>
        /// <param name="contacts"></param>
        /// <param name="memberShip"></param>
        [HttpPost]
        [SysLogFilter("用移动端新增客户")]
        public ActionResult CustomerAdd(Customer model, Contacts contacts, MemberShip memberShip)
        {
            // The creating user becomes the owner of the new customer.
            long owner = memberShip.Current.Id;

            // 新增时的默认值 查看添加客户页面
            model.CategoryId = Convert.ToInt64("100027");
            // These category, type, state and grade values always overwrite whatever the client
            // posted.
            model.SuperiorCategoryId = Convert.ToInt64("10107");
            model.Type = 0;
            model.State = 1;
            model.StateGrade = 100122;

            if (model.Contacts != null)
            {
                if (model.Contacts.Count > 0)
                {
                    foreach (var contact in model.Contacts)
                    {
                        // A contact with a null or empty FirstName takes the first character of
                        // its JobName; for example, JobName "Manager" gives FirstName "M". The
                        // IsNullOrEmpty check makes sure JobName has at least one character before
                        // Substring.
                        if (contact.FirstName == null || contact.FirstName == "")
                        {
                            if (!string.IsNullOrEmpty(contact.JobName))
                            {
                                contact.FirstName = contact.JobName.Substring(0, 1);
                            }
                        }
                    }
                    // Only the first contact in the list receives the fixed sex, role and IsFirst
                    // values, and this runs only when the list is non-empty.
                    model.Contacts[0].Sex = 0;
                    model.Contacts[0].ContactRoleId = Convert.ToInt64("10046");
                    model.Contacts[0].IsFirst = true;
                }
            }

            model.Owner = owner;
            // The customer is saved first so that the contacts saved below refer to a stored
            // customer.
            model.Save();
            // The contacts posted with the customer are stored as its own (the list is not cascaded).
            foreach (var contact in model.Contacts ?? new List<Contacts>())
            {
                // Each contact is pointed back to the saved customer before its own save; a null
                // contact list simply saves no contacts.
                contact.Customer = model;
                contact.Save();
            }
            // Success is reported without returning the new customer or its id.
            return ToJson(true, "", "操作成功", null, null);
        }
        #endregion
    }
}
