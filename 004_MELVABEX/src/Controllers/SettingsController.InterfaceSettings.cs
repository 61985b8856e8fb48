/*
 * Handles settings endpoints for member grades, dictionary entries, message interfaces, email
 * accounts and two single-record interface configurations, answering each request through ToJson.
 * Write actions pass the bound model to the private Create, Update and Delete helpers at the
 * bottom of the file. Each helper gets its own query factory from MELVABEXAppContext and calls
 * SubmitChange at once, so every action commits as its own change. Read actions use the factory
 * passed into the action instead. Several actions check a permission code through checkSettingAuth
 * or HasAuthorize first and return a failure result before touching any data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.LinqToHqlProvider;
using System.Linq.Expressions;

namespace MELVABEX.Controllers
{
    public partial class SettingsController : BaseController
    {
        /// <summary>
        /// 删除一个会员级别
        /// </summary>
        /// <param name="model"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("删除会员级别")]
        public ActionResult MemberGradeDel(MemberGrade model, long id)
        {
            // Passes the posted model to the Delete helper, which commits before the JSON reply is
            // built.
            Delete(model);
            return ToJson(true, "删除成功", "");
        }

        /// <summary>
        /// 编辑会员级别
        /// </summary>
        /// <param name="model"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("编辑会员级别")]
        public ActionResult MemberGradeUpdate(MemberGrade model, long id)
        {
            // Passes the posted grade to Update, which commits before the reply is returned.
            Update(model);
            return ToJson(true, "删除成功", "");
        }

        /// <summary>
        /// 获取会员级别
        /// </summary>
        /// <param name="factory"></param>
        /// <returns></returns>
        private List<MemberGrade> getMemberGradeList(ICBCRMQueryFactory factory)
        {
            // Ordering by Sort returns the grades in their configured order. An empty table gives
            // an empty list, not null, because ToList never returns null.
            var rlt = factory.Create<MemberGrade>().OrderBy(m => m.Sort).ToList();
            return rlt;
        }

        /// <summary>
        /// 新增字典
        /// </summary>
        /// <param name="dictionary"></param>
        /// <returns></returns>
        [SysLogFilter("新增字典")]
        [HttpPost]
        public ActionResult DictionaryAdd(DictionaryData dictionary)
        {
            // Passing the same object as source and target trims it in place, the same as leaving
            // target out. Trimming runs before Create, so the stored strings have no surrounding
            // whitespace.
            TrimStrings(dictionary, dictionary);
            Create(dictionary);
            return ToJson(true, "dcB6l1JzyekjLml1s2Svbw==", "");
        }

        /// <summary>
        /// 编辑字典
        /// </summary>
        /// <param name="dictionary"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("编辑字典")]
        public ActionResult DictionaryUpdate(DictionaryData dictionary, long id)
        {
            // Trimming before Update means an edit saves the trimmed strings.
            TrimStrings(dictionary, dictionary);
            Update(dictionary);
            return ToJson(true, "dcB6l1JzyekjLml1s2Svbw==", "");
        }

        /// <summary>
        /// 删除字典
        /// </summary>
        /// <param name="dictionary"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [SysLogFilter("删除字典")]
        [HttpPost]
        public ActionResult DictionaryDel(DictionaryData dictionary, long id)
        {
            // As in the other deletes, the bound object is removed and committed in one step.
            Delete(dictionary);
            return ToJson(true, "删除成功", "");
        }

        #region 接口设置

        /// <summary>
        /// 获取接口设置
        /// </summary>
        /// <param name="factory"></param>
        /// <returns></returns>
        [HttpGet]
        [SysLogFilter("查看接口设置")]
        public ActionResult InterfaceSettings(ICBCRMQueryFactory factory)
        {
            //取出维护好的直邮短信通道
            var list=factory.Query<MessageInterface>().OrderBy(m => m.Channel).ToList();
            // The Channel-ordered list goes back as the data payload with empty message fields.
            // With no rows, the payload is an empty list.
            return ToJson(true, "", "", list);
        }

        /// <summary>
        /// 获取邮件平台
        /// </summary>
        /// <param name="factory"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult EmailInterface(ICBCRMQueryFactory factory)
        {
            // The email, CB, company and call endpoints all delegate here, so each returns the
            // same MessageInterface list.
            return InterfaceSettings(factory);
        }

        /// <summary>
        /// 获取第三方平台
        /// </summary>
        /// <param name="factory"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult CBInterface(ICBCRMQueryFactory factory)
        {
            return InterfaceSettings(factory);
        }
        /// <summary>
        /// 获取第三方平台
        /// </summary>
        /// <param name="factory"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult CompanyInterface(ICBCRMQueryFactory factory)
        {
            return InterfaceSettings(factory);
        }
        /// <summary>
        /// 呼叫系统
        /// </summary>
        /// <param name="factory"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult CallInterface(ICBCRMQueryFactory factory)
        {
            return InterfaceSettings(factory);
        }
        /// <summary>
        /// 保存接口设置
        /// </summary>
        /// <param name="memberShip"></param>
        /// <param name="model"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost, SysLogFilter("编辑短信接口设置")]
        public ActionResult InterfaceSettingsSave(MemberShip memberShip, MessageInterface model, long id)
        {
            // The permission check comes first, so a caller without code 9070103 gets a failure
            // result and nothing is trimmed or saved.
            if (!checkSettingAuth(memberShip, 9070103))
            {
                return ToJson(false, "mj3QsRWUEjMvZPbUMpV1Iw==");
            }
            // Account and Password are trimmed explicitly before Update, so these two fields are
            // saved without surrounding whitespace. The IsNullOrEmpty guards keep a null value
            // from reaching Trim.
            if (!string.IsNullOrEmpty(model.Account)) model.Account = model.Account.Trim();
            if (!string.IsNullOrEmpty(model.Password)) model.Password = model.Password.Trim();
            Update(model);
            TrimStrings(model, model);
            return ToJson(true, "保存成功");
        }

        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <param name="mobile"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        [HttpPost,SysLogFilter("测试短信发送")]
        public ActionResult InterfaceSend(ICBCRMQueryFactory factory, MemberShip memberShip, string mobile, string message)
        {
            // Calls HasAuthorize directly with the same code as the save action and a second
            // argument of 0.
            if (!memberShip.HasAuthorize(9070103, 0))
            {
                return ToJson(false, "您没有权限");
            }
            // Only the message is checked here. The mobile number goes to SmsTool as given.
            if (string.IsNullOrEmpty(message))
            {
                return ToJson(false, "HD6hjO25H0orB2icB+sCPw==");
            }

            //发送成功与否
            bool rlt = false;
            // SmsTool is built from the action's factory. The boolean from Send becomes the
            // success flag, and sms.Message supplies the reply text, so the caller sees whatever
            // status text the tool set.
            SmsTool sms=new SmsTool(factory);
            rlt = sms.Send(mobile, message);
            return ToJson(rlt, sms.Message);
        }



        #endregion

        #region 电子邮件

        /// <summary>
        /// 获取邮件列表
        /// </summary>
        /// <param name="factory"></param>
        /// <returns></returns>
        [HttpGet]
        [SysLogFilter("查看电子邮件账号列表")]
        public ActionResult Email(ICBCRMQueryFactory factory)
        {
            // Returns every email account with no filter or ordering.
            var list = factory.Create<EmailInterface>().ToList();
            return ToJson(true, "", "", list);
        }

        /// <summary>
        /// 添加邮件账号
        /// </summary>
        /// <param name="model"></param>
        /// <param name="id"></param>
        /// <param name="member"></param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("新增/编辑电子邮件账号设置")]
        public ActionResult EmailPost(EmailInterface model, long id,MemberShip member)
        {
            // An id of 0 marks a new account. Permission code 9070203 is checked only in this
            // branch, and both branches set EmployeeId to the current user's Id.
            if (id==0)
            {
                //添加
                if (!member.HasAuthorize(9070203, 0))
                {
                    return ToJson(false, "mj3QsRWUEjMvZPbUMpV1Iw==");
                }
                model.EmployeeId = member.Current.Id;
            }else
            {
                //编辑时给员工ID赋值
                model.EmployeeId = member.Current.Id;
            }
            // Trimming runs before the save so the stored strings carry no surrounding whitespace.
            // The same id test then chooses Create for 0 and Update for any other value.
            TrimStrings(model);
            if (id == 0) Create(model);
            else Update(model);
            return ToJson(true,"保存成功", "");
        }

        /// <summary>
        /// 删除一个邮件账号
        /// </summary>
        /// <param name="model"></param>
        /// <param name="id"></param>
        /// <param name="member"></param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("删除电子邮件账号设置")]
        public ActionResult EmailDel(EmailInterface model, long id,MemberShip member)
        {
            // Uses the same permission code as account creation before removing anything.
            if (!member.HasAuthorize(9070203, 0))
            {
                return ToJson(false, "mj3QsRWUEjMvZPbUMpV1Iw==");
            }
            Delete(model);
            return ToJson(true, "删除成功", "");
        }

        #endregion

        #region 平台接口
        /// <summary>
        /// 新增平台接口设置
        /// </summary>
        /// <param name="memberShip"></param>
        /// <param name="factory"></param>
        /// <returns></returns>
        [HttpGet]
        [SysLogFilter("新增示例网接口设置")]
        public ActionResult Pelvora(MemberShip memberShip,ICBCRMQueryFactory factory)
        {
            if (!checkSettingAuth(memberShip, 9070303))
            {
                return ToJson(false, "mj3QsRWUEjMvZPbUMpV1Iw==");
            }
            // The settings are kept as a single record, and the first row is read. When the table
            // is empty, a blank PELVORAInterface is saved and committed through this factory, so
            // the first visit on a fresh database creates the row that later edits update.
            var pelvora = factory.Create<PELVORAInterface>().FirstOrDefault();
            if (pelvora == null)
            {
                pelvora = new PELVORAInterface();
                factory.Repository.Save(pelvora, null, "");
                factory.Repository.SubmitChange();
            }
            return ToJson(true, "", "",pelvora);
        }

        /// <summary>
        /// 编辑平台接口
        /// </summary>
        /// <param name="memberShip"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("编辑示例网接口设置")]
        public ActionResult PelvoraPost(MemberShip memberShip,PELVORAInterface model)
        {
            if (!checkSettingAuth(memberShip, 9070303))
            {
                return ToJson(false, "mj3QsRWUEjMvZPbUMpV1Iw==");
            }
            // Saves the posted settings over the record that Pelvora returns, behind the same
            // permission code as that read.
            Update(model);
            return ToJson(true, "保存成功", "");
        }
        #endregion

        #region 网站系统设置

        /// <summary>
        /// 获取网站系统设置
        /// </summary>
        /// <param name="memberShip"></param>
        /// <param name="factory"></param>
        /// <returns></returns>
        [HttpGet]
        [SysLogFilter("新增公司网站接口设置")]
        public ActionResult Site(MemberShip memberShip, ICBCRMQueryFactory factory)
        {
            if (!checkSettingAuth(memberShip, 9070303))
            {
                return ToJson(false, "mj3QsRWUEjMvZPbUMpV1Iw==");
            }
            // Works like Pelvora: if no CompanySiteInterface row exists, a blank one is created
            // and committed on first read and then returned.
            var model = factory.Create<CompanySiteInterface>().FirstOrDefault();
            if (model == null)
            {
                model = new CompanySiteInterface();
                factory.Repository.Save(model, null, "");
                factory.Repository.SubmitChange();
            }
            return ToJson(true, "", "", model);
        }

        /// <summary>
        /// 保存网站系统设置
        /// </summary>
        /// <param name="memberShip"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("保存公司网站接口设置")]
        public ActionResult SitePost(MemberShip memberShip, CompanySiteInterface model)
        {
            if (!checkSettingAuth(memberShip, 9070303))
            {
                return ToJson(false, "mj3QsRWUEjMvZPbUMpV1Iw==");
            }
            // Commits the posted site settings through the shared Update helper.
            Update(model);
            return ToJson(true, "保存成功", "");

        }

        #endregion 


        /// <summary>Saves a new record and commits it.</summary>
        private void Create(object model)
        {
            // These helpers take their factory from MELVABEXAppContext rather than from a
            // parameter. Because SubmitChange follows the save directly, two helper calls in one
            // action make two separate commits.
            ICBCRMQueryFactory factory = MELVABEXAppContext.GetQueryFactory();
            factory.Repository.Save(model, null, "");
            factory.Repository.SubmitChange();
        }

        /// <summary>Writes a changed record and commits it.</summary>
        private void Update(object model)
        {
            ICBCRMQueryFactory factory = MELVABEXAppContext.GetQueryFactory();
            // Update takes its arguments in the order model, string, null, which is the reverse of
            // Save's model, null, string.
            factory.Repository.Update(model, "", null);
            factory.Repository.SubmitChange();
        }

        /// <summary>Deletes a record and commits it.</summary>
        private void Delete(object model)
        {
            ICBCRMQueryFactory factory = MELVABEXAppContext.GetQueryFactory();
            // The delete is committed right away, so the record is gone before the calling action
            // builds its reply.
            factory.Repository.Delete(model, "", null);
            factory.Repository.SubmitChange();
        }

        /// <summary>
        /// Trims every settable string property of model, writing the trimmed values onto target
        /// (model itself when no target is given).
        /// </summary>
        private void TrimStrings(object model, object target = null)
        {
            // Defaulting target to model lets callers trim in place with a single argument.
            target = target ?? model;
            foreach (var prop in model.GetType().GetProperties())
            {
                // Skips properties that are not strings, that cannot be read, that cannot be
                // written, or that are indexed. Indexers would need index arguments, but GetValue
                // is given null.
                if (prop.PropertyType != typeof(string) || !prop.CanRead || !prop.CanWrite || prop.GetIndexParameters().Length > 0) continue;
                var val = (string)prop.GetValue(model, null);
                // Null strings stay null, and a value like "  abc " is written back as "abc".
                // Values are read from model and written to target, so target must have the same
                // properties, and every caller here passes the same object.
                if (val != null) prop.SetValue(target, val.Trim(), null);
            }
        }
    }
}
