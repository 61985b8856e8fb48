/*
 * Serves an HR module's grids, a personal-data form and a set of report charts, using the shared
 * ORMRepository and dictionary children fetched by code through GetChildsByCode. Grid event
 * handlers receive ParseEntityEventArgs or ParsePropEventArgs and write display JSON into
 * args.JObject. That JSON shows names in place of ids, dictionary-driven reward text and avatar
 * paths that fall back to a default, and some handlers mark the event handled. The form action
 * rebuilds a User from the raw posted form and passes it to UserInformation_Save. Attendance
 * actions return year and month choices and AttendanceCount rows for one year and month,
 * optionally narrowed by user, department or organisation. Chart actions count EstimateArchive
 * ratings and employee statuses, or split a fixed array into percentages, and two nested helpers
 * render user, group and reward fields and hand Integral and EmployeeArchive models to shared
 * handlers through a repository built from their factory.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using NHibernate.Criterion;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Spring.Data.NHibernate;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public partial class HRController : BaseController
    {
        /// <summary>
        /// 渲染Gird的编辑器的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void Editor_OnRenderEditItems(object sender, ParsePropEventArgs args)
        {
            // A null value ends the handler at once. Only when the value is a User is args.Handled
            // set to true; any other value type leaves Handled as the caller set it and adds
            // nothing to the output.
            if (args.Val == null)
                return;
            var user = args.Val as User;
            if (user != null)
            {
                args.Handled = true;
            }
        }

        /// <summary>
        /// 绩效 奖罚的grid自定义规则
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void Reward_OnParseJson(object sender, ParseEntityEventArgs args)
        {
            // The entity is cast with as, so any entity that is not a Reward ends the handler
            // before anything is written to args.JObject.
            var reward = null as Reward;
            reward = args.Entity as Reward;
            if (reward ==null) return;

            // Values are collected in a separate object that is attached under args.PropName at
            // the end, so the grid reads them as a nested object rather than as top-level row
            // fields.
            var jObj = new Newtonsoft.Json.Linq.JObject();
            //用户信息
            if (reward.UserId != null)
            {
                // The user id is replaced by the matching User's FullName, so the nested UserId
                // key carries a display name rather than the numeric id. The key is skipped
                // entirely when UserId is null.
                var user = ORMRepository.Query<User>(u => u.Id == reward.UserId).FirstOrDefault();
                jObj.Add("UserId", user.FullName);
            }

            //类型
            var dicts = GetChildsByCode("251");
            // Children of dictionary code 251 are matched by comparing the text of each entry's Id
            // with RewardType, which is held as a string: an entry with Id 42 matches a RewardType
            // of "42". When nothing matches, dict stays null and the nested object gets only the
            // user name.
            var dict = dicts.Where(w => w.Id.ToString() == reward.RewardType).FirstOrDefault();
            //大类型
            if (dict != null)
            {
                // The matched entry's Data decides how number and money are shown. For 300 the
                // number is kept and the money is blanked, for 301 the reverse, and for 305 both
                // keep their values with InRewardName or InRewardMoney placed in front. Any other
                // Data value adds no reward keys at all.
                switch (dict.Data)
                {
                    case "300":
                        {
                            jObj.Add("RewardType", reward.RewardType.ToString());
                            if (reward.RewardNumber != null)
                            {
                                jObj.Add("RewardNumber", reward.RewardNumber.ToString());
                            }
                            if (reward.RewardMoney != null)
                            {
                                // The key is still added, holding an empty string, so a 300 row
                                // has a RewardMoney column that shows nothing while RewardNumber
                                // carries the value.
                                jObj.Add("RewardMoney", "");
                            }
                        }
                        break;
                    case "301":
                        {
                            if (dict.Data == "301")
                            {
                                jObj.Add("RewardType", reward.RewardType.ToString());
                                if (reward.RewardNumber != null)
                                {
                                    // Mirror of the 300 case: the number column is present but
                                    // blank and the money column carries the value.
                                    jObj.Add("RewardNumber", "");
                                }
                                if (reward.RewardMoney != null)
                                {
                                    jObj.Add("RewardMoney", reward.RewardMoney.ToString());
                                }
                            }
                        }
                        break;
                    case "305":
                        {
                            jObj.Add("RewardType", reward.RewardType.ToString());
                            if (reward.RewardNumber != null)
                            {
                                // Plain string concatenation with no separator: a prefix of "A"
                                // and a number of 5 give "A5". The money line below builds its
                                // text the same way from InRewardMoney and RewardMoney.
                                jObj.Add("RewardNumber", reward.InRewardName + reward.RewardNumber.ToString());
                            }
                            if (reward.RewardMoney != null)
                            {
                                jObj.Add("RewardMoney", reward.InRewardMoney + reward.RewardMoney.ToString());
                            }
                        }
                        break;

                }
            }

            // The nested object is attached even when it is empty, so the property appears on
            // every Reward row that reaches this point.
            args.JObject.Add(args.PropName, jObj);
        }

        /// <summary>
        /// 绩效&奖罚，Grid的Image生成规则
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void Reward_OnParseImage(object sender, ParsePropEventArgs args)
        {
        }

        /// <summary>
        /// Adds two flat fields to the row JSON: Rewardpunish, which joins a prefix with either the
        /// reward number or the reward money, and HeadImg, the avatar path of the User held in
        /// args.Val. Nothing at all is added when args.Val is null.
        /// </summary>
        public void Reward_OnRenderOrmExtField(object sender, ParsePropEventArgs args)
        {
            //用户信息
            if (args.Val == null)
                return;
            // args.Val is read as the row's User and args.Entity as its Reward; a Val of another
            // type leaves user null, which only skips the avatar step at the end.
            var user = args.Val as User;
            string rewardpunish;
            Reward m = args.Entity as Reward;
            //类型
            var dicts = GetChildsByCode("251");
            // Same lookup as in Reward_OnParseJson: the text of each code 251 child's Id is
            // compared with RewardType.
            var dict = dicts.Where(w => w.Id.ToString() == m.RewardType).FirstOrDefault();
            //大类型
            if (dict != null)
            {
                // Only two outcomes here, unlike the three cases of Reward_OnParseJson: Data 300
                // pairs InRewardName with RewardNumber, and every other matched Data, 301 and 305
                // included, pairs InRewardMoney with RewardMoney. With a prefix of "A" and a
                // number of 3, a 300 row yields "A3".
                if (dict.Data == "300")
                {
                    rewardpunish = m.InRewardName.ToString() + m.RewardNumber.ToString();
                }
                else
                {
                    rewardpunish = m.InRewardMoney.ToString() + m.RewardMoney.ToString();
                }

                // Rewardpunish is written only when the type lookup found an entry; rows whose
                // RewardType matches no code 251 child get no such field.
                args.JObject.Add("Rewardpunish", Newtonsoft.Json.Linq.JToken.FromObject(rewardpunish));
            }
            if (user != null)
            {
                //头像不存在或文件已损坏,则使用默认头像
                if (System.IO.File.Exists(user.HeadImg) == false)
                {
                    // The default is assigned on the User object itself, so later code in the same
                    // request that reads this instance's HeadImg also sees default.png.
                    // File.Exists returns false for a null or empty path as well as for a missing
                    // file, so those cases fall back too.
                    user.HeadImg = "default.png";
                }
                // The path is emitted exactly as stored, relative or absolute, under the HeadImg
                // key.
                args.JObject.Add("HeadImg", Newtonsoft.Json.Linq.JToken.FromObject(user.HeadImg));
            }
        }

        /// <summary>
        /// 绩效&奖罚，Grid的Image生成规则
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void Reward_RewardPunishmentInf_OnParseImage(object sender, ParsePropEventArgs args)
        {
            var user = null as User;
            //用户信息
            if (args.Val == null)
                return;
            user = args.Val as User;
            //头像不存在或文件已损坏,则使用默认头像
            if (System.IO.File.Exists(user.HeadImg) == false)
            {
                // As in the other handlers, a missing file makes this User instance point at
                // default.png for the rest of the request.
                user.HeadImg = "default.png";
            }
            // Three flat fields are written for the image grid: LinkUrl holds the avatar path
            // after the fallback, UserName holds the user's FullName, and CreateUserName holds the
            // User's UserName property; keys and source properties are paired exactly as written
            // here.
            args.JObject.Add("LinkUrl", Newtonsoft.Json.Linq.JToken.FromObject(user.HeadImg));
            args.JObject.Add("UserName", Newtonsoft.Json.Linq.JToken.FromObject(user.FullName));
            args.JObject.Add("CreateUserName", Newtonsoft.Json.Linq.JToken.FromObject(user.UserName));
        }

        /// <summary>
        /// 绩效&奖罚，Grid 解析变量
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void Reward_RewardPunishmentInf_OnRenderOrmExtField(object sender, ParsePropEventArgs args)
        {
            //用户信息
            if (args.Val == null)
                return;
            // Same steps and output as Reward_OnRenderOrmExtField: Rewardpunish from the code 251
            // type lookup and HeadImg with the default fallback. The two handlers share no code,
            // so a change to one does not reach the other.
            var user = args.Val as User;
            string rewardpunish;
            Reward m = args.Entity as Reward;
            //类型
            var dicts = GetChildsByCode("251");
            var dict = dicts.Where(w => w.Id.ToString() == m.RewardType).FirstOrDefault();
            //大类型
            if (dict != null)
            {
                // Data 300 selects the name and number pair; any other matched entry selects the
                // money pair.
                if (dict.Data == "300")
                {
                    rewardpunish = m.InRewardName.ToString() + m.RewardNumber.ToString();
                }
                else
                {
                    rewardpunish = m.InRewardMoney.ToString() + m.RewardMoney.ToString();
                }

                args.JObject.Add("Rewardpunish", Newtonsoft.Json.Linq.JToken.FromObject(rewardpunish));
            }
            if (user != null)
            {
                //头像不存在或文件已损坏,则使用默认头像
                if (System.IO.File.Exists(user.HeadImg) == false)
                {
                    user.HeadImg = "default.png";
                }
                // HeadImg is added only when args.Val holds a User; a Rewardpunish written above
                // stays even when it does not.
                args.JObject.Add("HeadImg", Newtonsoft.Json.Linq.JToken.FromObject(user.HeadImg));
            }
        }
        #region MyRegion

        /// <summary>
        /// 取得用户审核所对应的原因
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void UserCheck_OnParseJson(object sender, ParseEntityEventArgs args)
        {
            var userCheck = null as UserCheck;

            // Entities that are not a UserCheck end the handler without any output.
            userCheck = args.Entity as UserCheck;

            if (userCheck == null) return;

            var jObj = new Newtonsoft.Json.Linq.JObject();

            //用户信息
            if (userCheck.UserId > 0)
            {
                // UserId counts as set only when greater than zero; the nested UserId key then
                // holds that user's login name (UserName), whereas CreateUserId below holds the
                // creator's FullName.
                var user = ORMRepository.Get<User>(userCheck.UserId);
                jObj.Add("UserId", Newtonsoft.Json.Linq.JToken.FromObject(user.UserName));
            }
            if (userCheck.CreateUserId > 0)
            {
                var user = ORMRepository.Get<User>(userCheck.CreateUserId);
                jObj.Add("CreateUserId", Newtonsoft.Json.Linq.JToken.FromObject(user.FullName));
            }
            //审核结果
            var dicts = GetChildsByCode("180");
            // Unlike the reward lookups, the code 180 children are matched on Id directly against
            // CheckResult, with no string conversion.
            var dict = dicts.Where(w => w.Id == userCheck.CheckResult).FirstOrDefault();
            //大类型
            if (dict != null)
            {
                // For result Data 600 the nested object gets a CheckResult key holding null, so
                // the grid sees the key but no text.
                if (dict.Data == "600")
                {
                    jObj.Add("CheckResult", null);
                }
                // For any matched result the Data text is also written at the top level of the row
                // as CheckResult, separate from the nested object attached below. When no entry
                // matches, neither CheckResult is written.
                args.JObject.Add("CheckResult", Newtonsoft.Json.Linq.JToken.FromObject(dict.Data));
            }
            // The nested object with UserId, CreateUserId and, for 600, CheckResult goes under the
            // property name being parsed.
            args.JObject.Add(args.PropName, jObj);
        }
        #endregion
        #region 个人资料的表单验证
        /// <summary>
        /// Turns off ASP.NET request validation for this action, so posted values containing markup
        /// characters reach the binder instead of raising a request validation exception.
        /// </summary>
        [ValidateInput(false)]
        public ActionResult UserInformation_Update__Form(User user, string Csrq, int entityId)
        {
            //不能直接保存ModelState绑定好的数据，因为ModelState绑定时没有绑定User类下非基集的属性，此外ModelState的无参Update还会导致自动绑定一个新的实体，导致User的homeaddress和IdCardAddress为空
            var newUser = new User();
            //获取表单传入的所有值键
            var keys = Request.Form.AllKeys;
            // values is the posted form collection; each posted key is copied into ModelState as
            // its attempted value, read with the current culture.
            var values = Request.Form;
            foreach (var key in keys)
            {
                // The two address keys are the only posted keys not copied into ModelState.
                if (key != "User.HomeAddress" && key != "User.IdCardAddress")
                {
                    ModelState.SetModelValue(key, new ValueProviderResult(values[key], values[key], CultureInfo.CurrentCulture));
                }
            }
            // Csrq is written into ModelState after the loop, so its entry for User.Csrq replaces
            // any value the loop stored under that key.
            ModelState.SetModelValue("User.Csrq", new ValueProviderResult(Csrq, Csrq, CultureInfo.CurrentCulture));
            // Binds fields carrying the User prefix, such as User.FullName, into the fresh
            // newUser. The bool result is not read, so the steps below run whether or not binding
            // reports errors.
            TryUpdateModel(newUser, "User");
            string code = "101";//个人基本信息类型码
            //设置EmployeeArchiveId字段值
            EmployeeArchive employeeArchive = ORMRepository.Get<EmployeeArchive>(entityId);
            // The archive is loaded by entityId and set on newUser before saving, so the saved
            // user is tied to that archive record.
            newUser.EmployeeArchive = employeeArchive;
            // Saving and the response are left to UserInformation_Save, which receives the bound
            // user, code 101 and the same entityId.
            return UserInformation_Save(newUser, code, entityId);
        }
        #endregion

        /// <summary>
        /// 审核成绩-获取考勤月份
        /// </summary>
        /// <returns></returns>
        public ActionResult GetSearchMonth()
        {
            // data is filled inside the lambda handed to ApiRun and read after ApiRun returns, so
            // the response body depends on ApiRun running that lambda before it returns.
            object data = null;
            try
            {
                //月份
                ApiRun(() =>
                {
                    // Month choices come from the children of dictionary code 105: Text is each
                    // entry's Data and Value its Id.
                    var dicts = GetChildsByCode("105");
                    var monthListValues = from v in dicts
                                          select new
                                          {
                                              Text = v.Data,
                                              Value = v.Id
                                          };
                    // Wrapped so the JSON has a single monthListValues property holding the list.
                    data = new { monthListValues };
                }, "获取考勤信息成功");
            }
            catch (Exception ex)
            {
                // Any exception that escapes ApiRun becomes a failure response carrying only the
                // exception message.
                return ApiFail(ex.Message);
            }
            return ApiOk(data);
        }

        /// <summary>
        /// 勤况统计-获取考勤月份
        /// </summary>
        /// <returns></returns>
        public ActionResult GetQueryAttendanceDates()
        {
            object data = null;
            try
            {
                //年月
                ApiRun(() =>
            {
                var yearListValues = new List<object>();
                var monthListValues = new List<object>();

                // Years run from 2013 to 2049 inclusive, 37 entries, because the upper bound is
                // exclusive. Text is the number and Value its string, so 2013 gives Text 2013 and
                // Value "2013".
                for (int i = 2013; i < 2050; i++)
                {
                    yearListValues.Add(new { Text = i, Value = i.ToString() });
                }
                // Months 1 through 12 in the same Text and Value shape.
                for (int i = 1; i < 13; i++)
                {
                    monthListValues.Add(new { Text = i, Value = i.ToString() });
                }
                // Both lists go out together as yearListValues and monthListValues in one object.
                data = new { yearListValues, monthListValues };
            }, "获取考勤信息成功");
            }
            catch (Exception ex)
            {
                // As in GetSearchMonth, an exception escaping ApiRun is reported by its message
                // alone.
                return ApiFail(ex.Message);
            }
            return ApiOk(data);
        }

        /// <summary>
        ///  勤况统计-生成考勤
        /// </summary>
        /// <returns></returns>
        public ActionResult GenerateAttendanceStatistics(int YearValue, int MonthValue)
        {
            //查询考核信息表格
            var orm = this.ORMRepository;
            //根据年月进行相应查询
            var results = orm.Query<AttendanceCount>(p => p.Year == YearValue && p.Month == MonthValue).Select(p => p);

            //重新生成value泛类型赋给grid
            var data = from u in results
                       select new
                       {
                           // Each AttendanceCount row is flattened for the grid: LoginName comes
                           // from the archive's FileNumber, FullName from its Name, and the
                           // department and post names from its Group and Post, so each row reads
                           // an EmployeeArchive together with its Group and Post. All other
                           // members keep their own property names in the JSON.
                           LoginName = u.EmployeeArchive.FileNumber,
                           FullName = u.EmployeeArchive.Name,
                           DepartmentName = u.EmployeeArchive.Group.Name,
                           PositionName = u.EmployeeArchive.Post.Name,
                           u.Year,
                           u.Month,
                           u.WorkingDays,
                           u.ChuQinLv,
                           u.TotalBasicPay,
                           u.TotalPostPay,
                           u.TotalMeritPay,
                           u.TotalMealAdd,
                           u.TotalFestivalAdd,
                           u.TotalAttendancePay,
                           u.QjddTotalStopWorkDays,
                           u.QjdTotalStopWorkDays,
                           u.TotalAbsentMoneys,
                           u.QjdTotalAbsenceMinutes,
                           u.TotalLateForMoneys,
                           u.A001totalMoneys,
                           u.A002totalMoneys,
                           u.A003totalMoneys,
                           u.A004totalMoneys,
                           u.A005totalMoneys,
                           u.A006totalMoneys,
                           u.A007totalMoneys,
                           u.A008totalMoney,
                           u.A009totalMoney,
                           u.A010totalMoney,
                           u.A011totalMoney,
                           u.A012totalMoney,
                           u.A013totalMoney,
                           u.A014totalMoneys,
                           u.A015totalMoneys,
                           u.A016totalMoneys,
                           u.A017totalMoney,
                           u.A018totalMoney,
                           u.A019totalMoney,
                           u.A020totalMoney,
                           u.A021totalMoney,
                           u.A022totalMoney,
                           u.A023totalMoney,
                           u.A024totalMoney,
                           u.A025totalMoney,
                         
                       };

            // Controller.Json without JsonRequestBehavior.AllowGet refuses GET requests in ASP.NET
            // MVC, so this action and the other JSON actions here answer only other verbs such as
            // POST.
            return Json(data);
        }
        /// <summary>
        /// Returns AttendanceCount columns for one year and month as an object with Data and Msg;
        /// which columns are selected and which rows are kept depend on the queryUser, queryDept
        /// and queryOrg flags.
        /// </summary>
        public ActionResult HelpFunction(string yearValue, string monthValue, string queryName, string queryDeptName, bool queryUser, bool queryDept, bool queryOrg)
        {
            int _yearValue = 0;
            int _monthValue = 0;
            string reStr = "{\"Data\":[],\"Msg\":\"\"}";
            // Both strings must be non-empty to be parsed, and int.Parse throws on text that is
            // not a whole number; a null string also passes the empty test and then makes
            // int.Parse throw. If either string is empty, year and month stay 0 and every query
            // below filters on Year 0 and Month 0.
            if (yearValue != "" && monthValue != "")
            {
                _yearValue = int.Parse(yearValue);
                _monthValue = int.Parse(monthValue);
            }
            else if (monthValue != "" && yearValue != "")
            {
                reStr = "{\"Data\":[],\"Msg\":\"请输入要查询的年月！\"}";
                return Json(reStr);
            }
            // yGroup holds the specs passed to SelectProperties, each a single comma-separated
            // string read by SelectProperties. Only the first true flag, in the order user,
            // department, organisation, adds a spec, but the row filters further down test
            // queryDept and queryOrg again on their own, so a request with both queryUser and
            // queryDept gets the user spec with the department filter.
            List<string> yGroup = new List<string>();
            //查询的条件
            if (queryUser)
            {
                // A null name adds nothing, leaving yGroup empty when it reaches SelectProperties.
                if (queryName != null)
                    yGroup.Add("attnum,username," + queryName);
            }
            else if (queryDept)
            {
                // A null department name likewise adds no spec.
                if (queryDeptName != null)
                    yGroup.Add("attnum,department," + queryDeptName);
            }
            else if (queryOrg)
            {
                // The organisation view adds one fixed spec that carries no search text.
                yGroup.Add("attnum.department");
            }
            // The TypeMappings of this new QueryValues instance are passed to each List call
            // below.
            MELVABEX.Models.Sore.QueryValues q = new Models.Sore.QueryValues();
            // This query, filtered only by year and month, runs first in every case; for the
            // department and organisation views its result is replaced by one of the narrower
            // queries below.
            var datas = this.ORMRepository.Query<AttendanceCount>(e => e.Year == _yearValue && e.Month == _monthValue).SelectProperties(yGroup.ToArray()).List<object>(q.TypeMappings);
            if (queryDept)
            {
                // GetDptByName turns the department search text into DepartmentId values, which go
                // into an IN filter combined with the year and month test.
                List<long> lstDptId = GetDptByName(queryDeptName);
                datas =this.ORMRepository.Query<AttendanceCount>(e => e.Year == _yearValue && e.Month == _monthValue).And.Where(Expression.In("DepartmentId", lstDptId)).SelectProperties(yGroup.ToArray()).List<object>(q.TypeMappings);

            }
            else if(queryOrg)
            {
                List<long> lstDptId = new List<long>();
                // The organisation view collects the Ids of groups with IsFinal 1, IsBottom 0 and
                // not in the recycle bin, then keeps only AttendanceCount rows whose DepartmentId
                // is one of them.
                IList<Group> LTRES = ORMRepository.Query<Group>().Where(e => e.IsFinal == 1 && e.IsBottom == 0 && e.InRecycleBin == false).List();
                foreach (var item in LTRES)
                {
                    lstDptId.Add(item.Id);
                }
                datas = this.ORMRepository.Query<AttendanceCount>(e => e.Year == _yearValue && e.Month == _monthValue).And.Where(Expression.In("DepartmentId", lstDptId)).SelectProperties(yGroup.ToArray()).List<object>(q.TypeMappings);

            }

            // Msg is an empty string on this path, and Data is whatever the last query run
            // produced.
            var data = (new
            {
                Data = datas,
                Msg = ""
            });
            return Json(data);
        }
        #region 报表统计-图表分析
        //激励因素满意度分析图
        public ActionResult MotivationFactorSatisfaction()
        {
            // Loads every EstimateArchive row into memory with List(); all grouping and counting
            // below is LINQ to Objects over that list.
            var eas = ORMRepository.Query<EstimateArchive>().List();
            List<float> datay1List = new List<float> { };
            // Thirteen labels, one per factor, in the same order as the thirteen groupings below.
            // The chart data gets five values per label, so this order must match the order in
            // which the blocks further down append to datay1List.
            List<string> datax1List = new List<string> { "快乐工作", "才能发挥", "绩效奖金", "目标挑战", "绩效工资", "企业发展", "工作认可", "超时工作", "晋升机会", "全勤奖", "人员关系", "团队氛围", "职位升/降" };
            // count is the total number of rows and later divides every bucket count.
            var count = eas.Count();
            #region
            // Each grouping counts rows per rating value of one factor, ordered by rating; Happily
            // ratings 1, 1 and 3 give a group for 1 with count 2 and a group for 3 with count 1.
            // Twelve more groupings follow in the same shape, one per factor property.
            var queryResults1 = from e in eas
                                group e by e.Happily into newGroup
                                orderby newGroup.Key
                                select new
                                {
                                    Happily1 = newGroup.Key,
                                    CountC = newGroup.Count()
                                };


            var queryResults2 = from e in eas
                                group e by e.Talent into newGroup
                                orderby newGroup.Key
                                select new
                                {
                                    Talent = newGroup.Key,
                                    CountT = newGroup.Count()
                                };


            var queryResults3 = from e in eas
                                group e by e.Merit into newGroup
                                orderby newGroup.Key
                                select new
                                {
                                    Merit = newGroup.Key,
                                    CountM = newGroup.Count()
                                };

            var queryResults4 = from e in eas
                                group e by e.Target into newGroup
                                orderby newGroup.Key
                                select new
                                {
                                    Target = newGroup.Key,
                                    CountT2 = newGroup.Count()
                                };


            var queryResults5 = from e in eas
                                group e by e.Base into newGroup
                                orderby newGroup.Key
                                select new
                                {
                                    Base = newGroup.Key,
                                    CountB = newGroup.Count()
                                };

            var queryResults6 = from e in eas
                                group e by e.Dev into newGroup
                                orderby newGroup.Key
                                select new
                                {
                                    Dev = newGroup.Key,
                                    CountD = newGroup.Count()
                                };
            var queryResults7 = from e in eas
                                group e by e.Recognition into newGroup
                                orderby newGroup.Key
                                select new
                                {
                                    Recognition = newGroup.Key,
                                    CountR = newGroup.Count()
                                };
            var queryResults8 = from e in eas
                                group e by e.Overtime into newGroup
                                orderby newGroup.Key
                                select new
                                {
                                    Overtime = newGroup.Key,
                                    CountO = newGroup.Count()
                                };
            var queryResults9 = from e in eas
                                group e by e.Opportunity into newGroup
                                orderby newGroup.Key
                                select new
                                {
                                    Opportunity = newGroup.Key,
                                    CountOpp = newGroup.Count()
                                };
            var queryResults10 = from e in eas
                                 group e by e.Subsidy into newGroup
                                 orderby newGroup.Key
                                 select new
                                 {
                                     Subsidy = newGroup.Key,
                                     CountS = newGroup.Count()
                                 };
            var queryResults11 = from e in eas
                                 group e by e.Relationship into newGroup
                                 orderby newGroup.Key
                                 select new
                                 {
                                     Relationship = newGroup.Key,
                                     CountR2 = newGroup.Count()
                                 };
            var queryResults12 = from e in eas
                                 group e by e.Atmosphere into newGroup
                                 orderby newGroup.Key
                                 select new
                                 {
                                     Atmosphere = newGroup.Key,
                                     CountA = newGroup.Count()
                                 };
            var queryResults13 = from e in eas
                                 group e by e.PositionUp into newGroup
                                 orderby newGroup.Key
                                 select new
                                 {
                                     PositionUp = newGroup.Key,
                                     CountPos = newGroup.Count()
                                 };
            #endregion


            #region
            // Five counters per factor, all starting at zero, so a rating nobody gave still
            // contributes 0; the numbering skips one number between factors.
            int num1 = 0, num2 = 0, num3 = 0, num4 = 0, num5 = 0;
            int num7 = 0, num8 = 0, num9 = 0, num10 = 0, num11 = 0;
            int num13 = 0, num14 = 0, num15 = 0, num16 = 0, num17 = 0;
            int num19 = 0, num20 = 0, num21 = 0, num22 = 0, num23 = 0;
            int num25 = 0, num26 = 0, num27 = 0, num28 = 0, num29 = 0;
            int num31 = 0, num32 = 0, num33 = 0, num34 = 0, num35 = 0;
            int num37 = 0, num38 = 0, num39 = 0, num40 = 0, num41 = 0;
            int num43 = 0, num44 = 0, num45 = 0, num46 = 0, num47 = 0;
            int num49 = 0, num50 = 0, num51 = 0, num52 = 0, num53 = 0;
            int num55 = 0, num56 = 0, num57 = 0, num58 = 0, num59 = 0;
            int num61 = 0, num62 = 0, num63 = 0, num64 = 0, num65 = 0;
            int num67 = 0, num68 = 0, num69 = 0, num70 = 0, num71 = 0;
            int num73 = 0, num74 = 0, num75 = 0, num76 = 0, num77 = 0;

            // Copies the count for ratings 1 to 5 into the factor's five counters. Rating values
            // outside 1 to 5 match no case and are left out of the chart, though their rows still
            // count in the total used for division.
            foreach (var query in queryResults1)
            {
                switch (query.Happily1)
                {
                    case 1:
                        num1 = query.CountC;
                        break;
                    case 2:
                        num2 = query.CountC;
                        break;
                    case 3:
                        num3 = query.CountC;
                        break;
                    case 4:
                        num4 = query.CountC;
                        break;
                    case 5:
                        num5 = query.CountC;
                        break;
                }
            }
            // The five counters are appended in rating order 1 to 5, so datay1List positions 0 to
            // 4 hold the first factor.
            datay1List.Add(num1);
            datay1List.Add(num2);
            datay1List.Add(num3);
            datay1List.Add(num4);
            datay1List.Add(num5);

            foreach (var query in queryResults2)
            {
                switch (query.Talent)
                {
                    case 1:
                        num7 = query.CountT;
                        break;
                    case 2:
                        num8 = query.CountT;
                        break;
                    case 3:
                        num9 = query.CountT;
                        break;
                    case 4:
                        num10 = query.CountT;
                        break;
                    case 5:
                        num11 = query.CountT;
                        break;
                }
            }

            // Positions 5 to 9 hold the Talent counts; each later block extends the list by five
            // in the same way, ending with 65 values.
            datay1List.Add(num7);
            datay1List.Add(num8);
            datay1List.Add(num9);
            datay1List.Add(num10);
            datay1List.Add(num11);

            foreach (var query in queryResults3)
            {
                switch (query.Merit)
                {
                    case 1:
                        num13 = query.CountM;
                        break;
                    case 2:
                        num14 = query.CountM;
                        break;
                    case 3:
                        num15 = query.CountM;
                        break;
                    case 4:
                        num16 = query.CountM;
                        break;
                    case 5:
                        num17 = query.CountM;
                        break;
                }
            }


            datay1List.Add(num13);
            datay1List.Add(num14);
            datay1List.Add(num15);
            datay1List.Add(num16);
            datay1List.Add(num17);

            foreach (var query in queryResults4)
            {
                switch (query.Target)
                {
                    case 1:
                        num19 = query.CountT2;
                        break;
                    case 2:
                        num20 = query.CountT2;
                        break;
                    case 3:
                        num21 = query.CountT2;
                        break;
                    case 4:
                        num22 = query.CountT2;
                        break;
                    case 5:
                        num23 = query.CountT2;
                        break;
                }
            }


            datay1List.Add(num19);
            datay1List.Add(num20);
            datay1List.Add(num21);
            datay1List.Add(num22);
            datay1List.Add(num23);

            foreach (var query in queryResults5)
            {
                switch (query.Base)
                {
                    case 1:
                        num25 = query.CountB;
                        break;
                    case 2:
                        num26 = query.CountB;
                        break;
                    case 3:
                        num27 = query.CountB;
                        break;
                    case 4:
                        num28 = query.CountB;
                        break;
                    case 5:
                        num29 = query.CountB;
                        break;
                }
            }
            datay1List.Add(num25);
            datay1List.Add(num26);
            datay1List.Add(num27);
            datay1List.Add(num28);
            datay1List.Add(num29);

            foreach (var query in queryResults6)
            {
                switch (query.Dev)
                {
                    case 1:
                        num31 = query.CountD;
                        break;
                    case 2:
                        num32 = query.CountD;
                        break;
                    case 3:
                        num33 = query.CountD;
                        break;
                    case 4:
                        num34 = query.CountD;
                        break;
                    case 5:
                        num35 = query.CountD;
                        break;
                }
            }
            datay1List.Add(num31);
            datay1List.Add(num32);
            datay1List.Add(num33);
            datay1List.Add(num34);
            datay1List.Add(num35);

            foreach (var query in queryResults7)
            {
                switch (query.Recognition)
                {
                    case 1:
                        num37 = query.CountR;
                        break;
                    case 2:
                        num38 = query.CountR;
                        break;
                    case 3:
                        num39 = query.CountR;
                        break;
                    case 4:
                        num40 = query.CountR;
                        break;
                    case 5:
                        num41 = query.CountR;
                        break;
                }
            }
            datay1List.Add(num37);
            datay1List.Add(num38);
            datay1List.Add(num39);
            datay1List.Add(num40);
            datay1List.Add(num41);

            foreach (var query in queryResults8)
            {
                switch (query.Overtime)
                {
                    case 1:
                        num43 = query.CountO;
                        break;
                    case 2:
                        num44 = query.CountO;
                        break;
                    case 3:
                        num45 = query.CountO;
                        break;
                    case 4:
                        num46 = query.CountO;
                        break;
                    case 5:
                        num47 = query.CountO;
                        break;
                }
            }
            datay1List.Add(num43);
            datay1List.Add(num44);
            datay1List.Add(num45);
            datay1List.Add(num46);
            datay1List.Add(num47);

            foreach (var query in queryResults9)
            {
                switch (query.Opportunity)
                {
                    case 1:
                        num49 = query.CountOpp;
                        break;
                    case 2:
                        num50 = query.CountOpp;
                        break;
                    case 3:
                        num51 = query.CountOpp;
                        break;
                    case 4:
                        num52 = query.CountOpp;
                        break;
                    case 5:
                        num53 = query.CountOpp;
                        break;
                }
            }
            datay1List.Add(num49);
            datay1List.Add(num50);
            datay1List.Add(num51);
            datay1List.Add(num52);
            datay1List.Add(num53);

            foreach (var query in queryResults10)
            {
                switch (query.Subsidy)
                {
                    case 1:
                        num55 = query.CountS;
                        break;
                    case 2:
                        num56 = query.CountS;
                        break;
                    case 3:
                        num57 = query.CountS;
                        break;
                    case 4:
                        num58 = query.CountS;
                        break;
                    case 5:
                        num59 = query.CountS;
                        break;
                }
            }
            datay1List.Add(num55);
            datay1List.Add(num56);
            datay1List.Add(num57);
            datay1List.Add(num58);
            datay1List.Add(num59);

            foreach (var query in queryResults11)
            {
                switch (query.Relationship)
                {
                    case 1:
                        num61 = query.CountR2;
                        break;
                    case 2:
                        num62 = query.CountR2;
                        break;
                    case 3:
                        num63 = query.CountR2;
                        break;
                    case 4:
                        num64 = query.CountR2;
                        break;
                    case 5:
                        num65 = query.CountR2;
                        break;
                }
            }
            datay1List.Add(num61);
            datay1List.Add(num62);
            datay1List.Add(num63);
            datay1List.Add(num64);
            datay1List.Add(num65);

            foreach (var query in queryResults12)
            {
                switch (query.Atmosphere)
                {
                    case 1:
                        num67 = query.CountA;
                        break;
                    case 2:
                        num68 = query.CountA;
                        break;
                    case 3:
                        num69 = query.CountA;
                        break;
                    case 4:
                        num70 = query.CountA;
                        break;
                    case 5:
                        num71 = query.CountA;
                        break;
                }
            }
            datay1List.Add(num67);
            datay1List.Add(num68);
            datay1List.Add(num69);
            datay1List.Add(num70);
            datay1List.Add(num71);

            foreach (var query in queryResults13)
            {
                switch (query.PositionUp)
                {
                    case 1:
                        num73 = query.CountPos;
                        break;
                    case 2:
                        num74 = query.CountPos;
                        break;
                    case 3:
                        num75 = query.CountPos;
                        break;
                    case 4:
                        num76 = query.CountPos;
                        break;
                    case 5:
                        num77 = query.CountPos;
                        break;
                }
            }
            datay1List.Add(num73);
            datay1List.Add(num74);
            datay1List.Add(num75);
            datay1List.Add(num76);
            datay1List.Add(num77);
            #endregion
            

            // Each count becomes a share of all rows: datay1List holds float, so a count of 6 out
            // of 30 rows becomes 0.2. With no rows at all, 0f divided by 0 gives NaN rather than
            // an exception.
            for (int i = 0; i < datay1List.Count; i++)
            {
                datay1List[i] = datay1List[i] / count;
            }

            var datay1 = datay1List.ToArray();
            var datax1 = datax1List.ToArray();

            // One series named for motivation satisfaction carries all 65 shares, while datax1
            // carries 13 labels.
            var series = new object[] { new { name = "激励因素满意度", data = datay1 } };
            // Returns the labels, the series and the row total under the property names datax1,
            // series and count.
            return Json(new { datax1, series, count });
        }

        //保健因素满意度分析图
        public ActionResult HygieneFactorSatisfaction()
        {
            // Computes the same per-factor rating shares as MotivationFactorSatisfaction, from the
            // same EstimateArchive properties and the same labels; only the series name and the
            // JSON property name series1 differ.
            var eas = ORMRepository.Query<EstimateArchive>().List();
            List<float> datay1List = new List<float> { };

            List<string> datax1List = new List<string> { "快乐工作", "才能发挥", "绩效奖金", "目标挑战", "绩效工资", "企业发展", "工作认可", "超时工作", "晋升机会", "全勤奖", "人员关系", "团队氛围", "职位升/降" };
            // Total row count, the divisor for every share below.
            var count = eas.Count();

            #region
            // Same thirteen groupings as in MotivationFactorSatisfaction, one per factor, each
            // ordered by rating.
            var queryResults1 = from e in eas
                                group e by e.Happily into newGroup
                                orderby newGroup.Key
                                select new
                                {
                                    Happily1 = newGroup.Key,
                                    CountC = newGroup.Count()
                                };


            var queryResults2 = from e in eas
                                group e by e.Talent into newGroup
                                orderby newGroup.Key
                                select new
                                {
                                    Talent = newGroup.Key,
                                    CountT = newGroup.Count()
                                };


            var queryResults3 = from e in eas
                                group e by e.Merit into newGroup
                                orderby newGroup.Key
                                select new
                                {
                                    Merit = newGroup.Key,
                                    CountM = newGroup.Count()
                                };

            var queryResults4 = from e in eas
                                group e by e.Target into newGroup
                                orderby newGroup.Key

                                select new
                                {
                                    Target = newGroup.Key,
                                    CountT2 = newGroup.Count()
                                };


            var queryResults5 = from e in eas
                                group e by e.Base into newGroup
                                orderby newGroup.Key

                                select new
                                {
                                    Base = newGroup.Key,
                                    CountB = newGroup.Count()
                                };

            var queryResults6 = from e in eas
                                group e by e.Dev into newGroup
                                orderby newGroup.Key

                                select new
                                {
                                    Dev = newGroup.Key,
                                    CountD = newGroup.Count()
                                };
            var queryResults7 = from e in eas
                                group e by e.Recognition into newGroup
                                orderby newGroup.Key
                                select new
                                {
                                    Recognition = newGroup.Key,
                                    CountR = newGroup.Count()
                                };
            var queryResults8 = from e in eas
                                group e by e.Overtime into newGroup
                                orderby newGroup.Key
                                select new
                                {
                                    Overtime = newGroup.Key,
                                    CountO = newGroup.Count()
                                };
            var queryResults9 = from e in eas
                                group e by e.Opportunity into newGroup
                                orderby newGroup.Key
                                select new
                                {
                                    Opportunity = newGroup.Key,
                                    CountOpp = newGroup.Count()
                                };
            var queryResults10 = from e in eas
                                 group e by e.Subsidy into newGroup
                                 orderby newGroup.Key
                                 select new
                                 {
                                     Subsidy = newGroup.Key,
                                     CountS = newGroup.Count()
                                 };
            var queryResults11 = from e in eas
                                 group e by e.Relationship into newGroup
                                 orderby newGroup.Key
                                 select new
                                 {
                                     Relationship = newGroup.Key,
                                     CountR2 = newGroup.Count()
                                 };
            var queryResults12 = from e in eas
                                 group e by e.Atmosphere into newGroup
                                 orderby newGroup.Key
                                 select new
                                 {
                                     Atmosphere = newGroup.Key,
                                     CountA = newGroup.Count()
                                 };
            var queryResults13 = from e in eas
                                 group e by e.PositionUp into newGroup
                                 orderby newGroup.Key
                                 select new
                                 {
                                     PositionUp = newGroup.Key,
                                     CountPos = newGroup.Count()
                                 };
            #endregion

            #region
            // Zero-initialised counters so ratings nobody gave still produce a 0 in the output.
            int num1 = 0, num2 = 0, num3 = 0, num4 = 0, num5 = 0;
            int num7 = 0, num8 = 0, num9 = 0, num10 = 0, num11 = 0;
            int num13 = 0, num14 = 0, num15 = 0, num16 = 0, num17 = 0;
            int num19 = 0, num20 = 0, num21 = 0, num22 = 0, num23 = 0;
            int num25 = 0, num26 = 0, num27 = 0, num28 = 0, num29 = 0;
            int num31 = 0, num32 = 0, num33 = 0, num34 = 0, num35 = 0;
            int num37 = 0, num38 = 0, num39 = 0, num40 = 0, num41 = 0;
            int num43 = 0, num44 = 0, num45 = 0, num46 = 0, num47 = 0;
            int num49 = 0, num50 = 0, num51 = 0, num52 = 0, num53 = 0;
            int num55 = 0, num56 = 0, num57 = 0, num58 = 0, num59 = 0;
            int num61 = 0, num62 = 0, num63 = 0, num64 = 0, num65 = 0;
            int num67 = 0, num68 = 0, num69 = 0, num70 = 0, num71 = 0;
            int num73 = 0, num74 = 0, num75 = 0, num76 = 0, num77 = 0;

            // Ratings 1 to 5 only; other values are dropped from the buckets but stay in count.
            foreach (var query in queryResults1)
            {
                switch (query.Happily1)
                {
                    case 1:
                        num1 = query.CountC;
                        break;
                    case 2:
                        num2 = query.CountC;
                        break;
                    case 3:
                        num3 = query.CountC;
                        break;
                    case 4:
                        num4 = query.CountC;
                        break;
                    case 5:
                        num5 = query.CountC;
                        break;
                }
            }
            datay1List.Add(num1);
            datay1List.Add(num2);
            datay1List.Add(num3);
            datay1List.Add(num4);
            datay1List.Add(num5);

            foreach (var query in queryResults2)
            {
                switch (query.Talent)
                {
                    case 1:
                        num7 = query.CountT;
                        break;
                    case 2:
                        num8 = query.CountT;
                        break;
                    case 3:
                        num9 = query.CountT;
                        break;
                    case 4:
                        num10 = query.CountT;
                        break;
                    case 5:
                        num11 = query.CountT;
                        break;
                }
            }

            datay1List.Add(num7);
            datay1List.Add(num8);
            datay1List.Add(num9);
            datay1List.Add(num10);
            datay1List.Add(num11);

            foreach (var query in queryResults3)
            {
                switch (query.Merit)
                {
                    case 1:
                        num13 = query.CountM;
                        break;
                    case 2:
                        num14 = query.CountM;
                        break;
                    case 3:
                        num15 = query.CountM;
                        break;
                    case 4:
                        num16 = query.CountM;
                        break;
                    case 5:
                        num17 = query.CountM;
                        break;
                }
            }
            datay1List.Add(num13);
            datay1List.Add(num14);
            datay1List.Add(num15);
            datay1List.Add(num16);
            datay1List.Add(num17);

            foreach (var query in queryResults4)
            {
                switch (query.Target)
                {
                    case 1:
                        num19 = query.CountT2;
                        break;
                    case 2:
                        num20 = query.CountT2;
                        break;
                    case 3:
                        num21 = query.CountT2;
                        break;
                    case 4:
                        num22 = query.CountT2;
                        break;
                    case 5:
                        num23 = query.CountT2;
                        break;
                }
            }
            datay1List.Add(num19);
            datay1List.Add(num20);
            datay1List.Add(num21);
            datay1List.Add(num22);
            datay1List.Add(num23);

            foreach (var query in queryResults5)
            {
                switch (query.Base)
                {
                    case 1:
                        num25 = query.CountB;
                        break;
                    case 2:
                        num26 = query.CountB;
                        break;
                    case 3:
                        num27 = query.CountB;
                        break;
                    case 4:
                        num28 = query.CountB;
                        break;
                    case 5:
                        num29 = query.CountB;
                        break;
                }
            }
            datay1List.Add(num25);
            datay1List.Add(num26);
            datay1List.Add(num27);
            datay1List.Add(num28);
            datay1List.Add(num29);

            foreach (var query in queryResults6)
            {
                switch (query.Dev)
                {
                    case 1:
                        num31 = query.CountD;
                        break;
                    case 2:
                        num32 = query.CountD;
                        break;
                    case 3:
                        num33 = query.CountD;
                        break;
                    case 4:
                        num34 = query.CountD;
                        break;
                    case 5:
                        num35 = query.CountD;
                        break;
                }
            }
            datay1List.Add(num31);
            datay1List.Add(num32);
            datay1List.Add(num33);
            datay1List.Add(num34);
            datay1List.Add(num35);

            foreach (var query in queryResults7)
            {
                switch (query.Recognition)
                {
                    case 1:
                        num37 = query.CountR;
                        break;
                    case 2:
                        num38 = query.CountR;
                        break;
                    case 3:
                        num39 = query.CountR;
                        break;
                    case 4:
                        num40 = query.CountR;
                        break;
                    case 5:
                        num41 = query.CountR;
                        break;
                }
            }
            datay1List.Add(num37);
            datay1List.Add(num38);
            datay1List.Add(num39);
            datay1List.Add(num40);
            datay1List.Add(num41);

            foreach (var query in queryResults8)
            {
                switch (query.Overtime)
                {
                    case 1:
                        num43 = query.CountO;
                        break;
                    case 2:
                        num44 = query.CountO;
                        break;
                    case 3:
                        num45 = query.CountO;
                        break;
                    case 4:
                        num46 = query.CountO;
                        break;
                    case 5:
                        num47 = query.CountO;
                        break;
                }
            }
            datay1List.Add(num43);
            datay1List.Add(num44);
            datay1List.Add(num45);
            datay1List.Add(num46);
            datay1List.Add(num47);

            foreach (var query in queryResults9)
            {
                switch (query.Opportunity)
                {
                    case 1:
                        num49 = query.CountOpp;
                        break;
                    case 2:
                        num50 = query.CountOpp;
                        break;
                    case 3:
                        num51 = query.CountOpp;
                        break;
                    case 4:
                        num52 = query.CountOpp;
                        break;
                    case 5:
                        num53 = query.CountOpp;
                        break;
                }
            }
            datay1List.Add(num49);
            datay1List.Add(num50);
            datay1List.Add(num51);
            datay1List.Add(num52);
            datay1List.Add(num53);

            foreach (var query in queryResults10)
            {
                switch (query.Subsidy)
                {
                    case 1:
                        num55 = query.CountS;
                        break;
                    case 2:
                        num56 = query.CountS;
                        break;
                    case 3:
                        num57 = query.CountS;
                        break;
                    case 4:
                        num58 = query.CountS;
                        break;
                    case 5:
                        num59 = query.CountS;
                        break;
                }
            }
            datay1List.Add(num55);
            datay1List.Add(num56);
            datay1List.Add(num57);
            datay1List.Add(num58);
            datay1List.Add(num59);

            foreach (var query in queryResults11)
            {
                switch (query.Relationship)
                {
                    case 1:
                        num61 = query.CountR2;
                        break;
                    case 2:
                        num62 = query.CountR2;
                        break;
                    case 3:
                        num63 = query.CountR2;
                        break;
                    case 4:
                        num64 = query.CountR2;
                        break;
                    case 5:
                        num65 = query.CountR2;
                        break;
                }
            }
            datay1List.Add(num61);
            datay1List.Add(num62);
            datay1List.Add(num63);
            datay1List.Add(num64);
            datay1List.Add(num65);

            foreach (var query in queryResults12)
            {
                switch (query.Atmosphere)
                {
                    case 1:
                        num67 = query.CountA;
                        break;
                    case 2:
                        num68 = query.CountA;
                        break;
                    case 3:
                        num69 = query.CountA;
                        break;
                    case 4:
                        num70 = query.CountA;
                        break;
                    case 5:
                        num71 = query.CountA;
                        break;
                }
            }
            datay1List.Add(num67);
            datay1List.Add(num68);
            datay1List.Add(num69);
            datay1List.Add(num70);
            datay1List.Add(num71);

            foreach (var query in queryResults13)
            {
                switch (query.PositionUp)
                {
                    case 1:
                        num73 = query.CountPos;
                        break;
                    case 2:
                        num74 = query.CountPos;
                        break;
                    case 3:
                        num75 = query.CountPos;
                        break;
                    case 4:
                        num76 = query.CountPos;
                        break;
                    case 5:
                        num77 = query.CountPos;
                        break;
                }
            }
            datay1List.Add(num73);
            datay1List.Add(num74);
            datay1List.Add(num75);
            datay1List.Add(num76);
            datay1List.Add(num77);
            #endregion

            // Same conversion to shares: 6 of 30 rows becomes 0.2, and an empty table yields NaN
            // values.
            for (int i = 0; i < datay1List.Count; i++)
            {
                datay1List[i] = datay1List[i] / count;
            }

            var datay1 = datay1List.ToArray();
            var datax1 = datax1List.ToArray();

            var series1 = new object[] { new { name = "保健因素满意度", data = datay1 } };
            // The series goes out under series1 rather than series, so a reader of both charts
            // must use different property names.
            return Json(new { datax1, series1, count });
        }

        //报表统计-图表分析
        //图一显示激励因素满意度
        //图二显示保健因素满意度信息
        public ActionResult Image()
        {

            // Only renders the view; no model or data is passed to it.
            return View();
        }

        //人员状态对比图-饼形图
        public ActionResult StaffStatusComparison()
        {
            // Iterates every EstimateArchive and reads its EmployeeArchive, so each row needs its
            // archive loaded.
            var eas = from ea in ORMRepository.Query<EstimateArchive>()
                      select ea;

            int state0 = 0, state1 = 0, state2 = 0, state3 = 0;

            foreach (var ea in eas)
            {
                // The status text is compared with four fixed values meaning employed, resigned,
                // dismissed and retired; any other status adds to no slice.
                if (ea.EmployeeArchive.Status.ToString() == "在职")
                    state0++;
                else if (ea.EmployeeArchive.Status.ToString() == "离职")
                    state1++;
                else if (ea.EmployeeArchive.Status.ToString() == "辞退")
                    state2++;
                else if (ea.EmployeeArchive.Status.ToString() == "退休")
                    state3++;

            }
            // y1 to y4 follow that order: employed, resigned, dismissed, retired.
            var dataStatus = new
            {
                data = new
                {
                    y1 = state0,
                    y2 = state1,
                    y3 = state2,
                    y4 = state3
                }
            };
            return Json(dataStatus);

        }

        //职级离职率分析饼形图
        public ActionResult TurnoverRateByRank()
        {
            // custom collects the percentages as text separated by percent signs and is split
            // later into slice labels.
            string custom = ""; //颜色
                  
            #region
            //离职率
            int[] dataTraning = { 2, 2, 1, 1, 1, 2, 1, 1, 0 };

            //离职人数
            int sum = 0;
            // sum adds all nine entries of dataTraning: 2+2+1+1+1+2+1+1+0 = 11.
            for (int i = 0; i < 9; i++)
            {
                sum = sum + dataTraning[i];
            }

            //各职级人数 1、2
            int sum1 = 0;
            // Entries 0 to 2: 2+2+1 = 5.
            for (int i = 0; i < 3; i++)
            {
                sum1 = sum1 + dataTraning[i];
            }

            //各职级人数 3、4级
            int sum2 = 0;
            // Entries 3 and 4: 1+1 = 2.
            for (int j = 3; j < 5; j++)
            {
                sum2 = sum2 + dataTraning[j];
            }

            //各职级人数 5级以上
            int sum3 = 0;
            // Entries 5 to 8: 2+1+1+0 = 4.
            for (int j = 5; j < 9; j++)
            {
                sum3 = sum3 + dataTraning[j];
            }

            //用于存储离职率各数值
            decimal[] divi = new decimal[8];
            // Eight slots, all zero; only the first four are set below and the rest stay 0.
            for (int j = 0; j < 8; j++)
            {
                divi[j] = new decimal();
            }

            decimal number1 = 0;
            decimal number2 = 0;
            decimal number4 = 0;

            // Each group sum is divided by a fixed 10 and scaled to a whole percentage: 5/10 = 0.5
            // becomes 50, 2/10 gives 20 and 4/10 gives 40. Math.Round on decimal rounds halves to
            // even by default.
            number1 = (decimal)(sum1) / 10;
            divi[0] = Math.Round(number1 * 100, 0);
            number2 = (decimal)(sum2) / 10;
            divi[1] = Math.Round(number2 * 100, 0);
            number4 = (decimal)(sum3) / 10;
            divi[2] = Math.Round(number4 * 100, 0);

            // The fourth slice is whatever remains of 100: 100 - 50 - 20 - 40 = -10 with the
            // current array.
            divi[3] = 100 - divi[0] - divi[1] - divi[2];
            #endregion
            // All eight slots are appended, so custom holds eight numbers, each followed by a
            // space, a percent sign and a space.
            for (int i = 0; i < divi.Length; i++)
            {
                custom += divi[i] + " % ";
            }

            // Splitting on the percent sign gives nine pieces, the last being a lone trailing
            // space; only the first three are used, and each keeps its surrounding spaces.
            var custom2 = custom.Split('%');
            // y1 to y4 are the four computed percentages; custom1 to custom3 are the text forms of
            // the first three.
            var dataTra = new
            {
                data = new
                {
                    y1 = divi[0],
                    y2 = divi[1],
                    y3 = divi[2],
                    y4 = divi[3],
                    custom1 = custom2[0],
                    custom2 = custom2[1],
                    custom3 = custom2[2]
                }
            };
            return Json(dataTra);
        }
        #endregion

        private sealed partial class FieldRenderer
        {
            /// <summary>
            /// 解析用户、分组及奖罚字段
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="args"></param>
            public void RenderField(object sender, ParsePropEventArgs args)
            {
                // Dispatches on the property being rendered; three names get special output and
                // any other name adds nothing.
                string propName = args.PropName;
                if (propName == null)
                    return;

                // For this property a User value becomes a nested object holding its login name,
                // full name and Id, attached under args.PropName.
                if (propName == "unreadable_2854")
                {
                    //用户信息
                    var user = args.Val as User;
                    if (user != null)
                    {
                        var jObj = new Newtonsoft.Json.Linq.JObject();
                        jObj.Add("unreadable_2708", user.UserName);
                        jObj.Add("unreadable_2728", user.FullName);
                        jObj.Add("unreadable_2658", user.Id);
                        args.JObject.Add(args.PropName, jObj);
                    }
                    // Handled is set for this property whether or not Val was a User, so a
                    // non-User value produces no output for it.
                    args.Handled = true;
                }
                else if (propName == "unreadable_2814")
                {
                    //分组名称
                    string groupName = "";
                    // The group branch reads Val as the group id in text form; long.Parse throws
                    // on text that is not a whole number, and a null or empty value skips the
                    // lookup.
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        long cid = long.Parse(args.Val.ToString());
                        // Looks the id up in the groups list; an unknown id leaves groupName
                        // empty.
                        var group = groups.Where(w => w.Id == cid).FirstOrDefault();
                        if (group != null)
                        {
                            groupName = group.Name;
                        }
                    }
                    // The name is written under its own key, and Handled is set neither in this
                    // branch nor in the reward branch.
                    args.JObject.Add("unreadable_2832", groupName);
                }
                else if (propName == "unreadable_296232")
                {
                    // All seven outputs start empty and all are added at the end, so every row
                    // passing through this branch gets the same seven keys.
                    string typeData = "";
                    string label = "";
                    string rewardData = "";
                    string rewardNumber = "";
                    string rewardMoney = "";
                    string punishData = "";
                    string punishNumber = "";
                    string punishMoney = "";

                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        // Here Val is the reward or punishment flag and args.Entity the Reward
                        // row; the type text comes from the dicts list, matched on the text of
                        // each Id against RewardType, and no match leaves typeData empty.
                        var reward = args.Entity as Reward;
                        //类型
                        var dict = dicts.Where(w => w.Id.ToString() == reward.RewardType).FirstOrDefault();
                        if (dict != null)
                        {
                            typeData = dict.Data;
                        }

                        // bool.Parse accepts True or False in any letter case and throws on other
                        // text. True fills the reward side and false the punishment side; the
                        // other side's three values stay empty.
                        if (bool.Parse(args.Val.ToString()))
                        {
                            //奖励
                            label = "unreadable_296272";
                            // Number and money are written only when set, each as its prefix
                            // followed by the value, the same text the grid handlers build for
                            // Rewardpunish.
                            if (reward.RewardNumber.HasValue)
                            {
                                rewardNumber = reward.InRewardName.ToString() + reward.RewardNumber.ToString();
                            }
                            if (reward.RewardMoney.HasValue)
                            {
                                rewardMoney = reward.InRewardMoney.ToString() + reward.RewardMoney.ToString();
                            }
                            rewardData = typeData;
                        }
                        else
                        {
                            //惩罚
                            label = "unreadable_296280";
                            if (reward.RewardNumber.HasValue)
                            {
                                punishNumber = reward.InRewardName.ToString() + reward.RewardNumber.ToString();
                            }
                            if (reward.RewardMoney.HasValue)
                            {
                                punishMoney = reward.InRewardMoney.ToString() + reward.RewardMoney.ToString();
                            }
                            punishData = typeData;
                        }
                    }

                    // The label and all six values are added, empty where not filled, so the
                    // reward and punishment columns exist on every row.
                    args.JObject.Add("unreadable_296288", label);
                    args.JObject.Add("unreadable_296316", rewardData);
                    args.JObject.Add("unreadable_296334", rewardNumber);
                    args.JObject.Add("unreadable_296366", rewardMoney);
                    args.JObject.Add("unreadable_296392", punishData);
                    args.JObject.Add("unreadable_296406", punishNumber);
                    args.JObject.Add("unreadable_296438", punishMoney);
                }
            }
        }

        private sealed partial class FactoryScope
        {
            /// <summary>
            /// factory is read by each Process method to build the repository handed to the shared
            /// handler.
            /// </summary>
            public ICBCRMQueryFactory factory;
            public List<long> deleteIds;

            /// <summary>
            /// Passes the integral to HandleIntegral with a repository built from factory, and an
            /// empty string and null as the last two arguments.
            /// </summary>
            public void ProcessIntegral(Integral m)
            {
                HandleIntegral(GetRepository(factory), m, "", null);
            }

            /// <summary>
            /// Same pattern for an employee archive through HandleEmployeeArchive, with the same
            /// empty string and null arguments.
            /// </summary>
            public void ProcessEmployeeArchive(EmployeeArchive hmodel)
            {
                HandleEmployeeArchive(GetRepository(factory), hmodel, "", null);
            }
        }
    }
}
