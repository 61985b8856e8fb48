using MELVABEX.Models.Entity;
using System.Web.Mvc;
using Brivenex.QDF.IDAL;
using Brivenex.QDF.LinqToHqlProvider;
using System.Linq;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using MELVABEX.Models;
using NHibernate.Linq;
using Brivenex.QDF.Core;
using System.Collections.Generic;
using System;
using System.Threading;
using MELVABEX.Validators;
using FluentValidation.Results;
using NHibernate.Transform;
using System.IO;
namespace MELVABEX.Controllers
{
    /// <summary>
    /// 人才管理
    /// </summary>
    public partial class HRController : BaseController
    {
        #region 简历
        /// <summary>
        /// 查询简历列表
        /// </summary>
        public ActionResult GetResumes()
        {
            SysActionResult ret = new SysActionResult();
            ret.OnParseProp += (sender, args) =>
            {
                if (args.PropName.Equals(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(37638)))
                    args.Handled = true;
                if (args.PropName.Equals(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(89878)))
                    args.Handled = true;
            };
            ret.OnParseEntity += (sender, args) => {
                if (args.PropName.Equals(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(89878)))
                {
                    args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(20014), true);
                    args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(19944), true);
                }
                if (args.PropName.Equals(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(37638)))
                {
                    args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(19932), true);
                    args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(19944), true);
                }
            };
            return GetQuery<Resume>(ret);
        }
        /// <summary>
        /// 查询单个简历信息
        /// </summary>
        public ActionResult GetResume()
        {
            long resumeid = QueryLong(true, e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(295111));
            return GetQueryById<Resume>(resumeid);
        }
        /// <summary>
        /// 添加简历
        /// </summary>
        /// <returns></returns>
        public ActionResult AddResume()
        {
            MELVABEX.Models.Entity.Resume resume = QueryEntity<Resume>(true);
            resume.InputTime = DateTime.Now;
            resume.User = CurrentUser;
            resume.checkstate = "未检查";
            return SaveEntity(resume);
        }
        /// <summary>
        /// 编辑简历
        /// </summary>
        /// <returns></returns>
        public ActionResult UpdateResume()
        {
            var resumeId = QueryLong(true, e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(89468));
            Resume resume = GetQueryById<Resume>(resumeId).Data as Resume;
            return UpdateEntity<Resume>(resumeId);
        }
        /// <summary>
        /// 删除简历
        /// </summary>
        /// <returns></returns>
        public ActionResult DelResume()
        {
            long resumeid = QueryLong(true, e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(57409));
            Resume resume = GetQueryById<Resume>(resumeid).Data as Resume;
            return DelEntity(resume);
        }
        #endregion

        #region 外部简历
        /// <summary>
        /// 查询外部简历
        /// </summary>
        /// <returns></returns>
        public ActionResult GetOutsideResumes()
        {
            SysActionResult ret = new SysActionResult();
            List<MELVABEX.Models.Entity.User> user = new List<User>();
            ret.OnParseProp += (sender, args) => {
                if (args.PropName.Equals(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(37638)))
                    args.Handled = true;
                if (args.PropName.Equals(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(89878)))
                    args.Handled = true;
            };
            ret.OnParseEntity += (sender, args) => {
                if (args.PropName.Equals(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(89878)))
                {
                    args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(20014), true);
                    args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(19944), true);
                }
                if (args.PropName.Equals(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(37638)))
                {
                    args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(19932), true);
                    args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(19944), true);
                }
            };
            ret.OnParseProp += (sender, args) =>
            {
                if (args.PropName.Equals(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(294166)))
                {
                    string username = "";
                    if ((args.Val != null) && (args.Val.ToString() != ""))
                    {
                        User user1 = user.Where(w => w.Id == long.Parse(args.Val.ToString())).FirstOrDefault();
                        if (user1 != null)
                            username = user1.FullName;
                    }
                    args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(294192), username);
                }
            };
            Thread thread = new Thread(() =>
            {
                //获取用户名
                SysActionResult r = this.GetQuery<User>();
                user = (List<User>)((JsonListModel)r.Data).ListData;          
            });
            thread.Start();
            ret = GetQuery<OutsideResume>(ret);
            thread.Join(3000);
            return ret;
        }
        /// <summary>
        /// 查询单个简历信息
        /// </summary>
        /// <returns></returns>
        public ActionResult GetOutsideResume()
        {
            long resumeid = QueryLong(true, e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(294724));
            return GetQueryById<OutsideResume>(resumeid);
        }
        /// <summary>
        /// 添加外部简历
        /// </summary>
        /// <returns></returns>
        public ActionResult AddOutsideResume()
        {
            SysActionResult ret = new SysActionResult();
            if (e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.eeV3HeCxO(3367))
            {
                var memberShip = new MemberShip(CurrentUser);
                if (!memberShip.HasAuthorize(6040105, 0, AuthCheckBehavior.Return))
                    return ret;
            }
            var fileUrl1 = "";
            var fileUrl2 = "";
            if (Request.Files.Count > 0)
            {
                List<OutsideResume> oldResume = new List<OutsideResume>();
                oldResume = session.Query<OutsideResume>().ToList();
                var simphone = Request.Form["simphone"];//手机号
                var resumename = Request.Form["resumename"];//姓名
                var sex = Request.Form["sex"];//性别
                var email = Request.Form["email"]; //邮箱
                var position = Request.Form["position"];//职位
                var workphone = Request.Form["workphone"];
                var fileUrl4 = SaveUploadFile(file:Request.Files[0], resumeName:resumename);
                var filePath1 = "";
                var fileUrl = SaveUploadFile(file: Request.Files[0],resumeName: resumename);
                if(Request.Files.Count == 3)
                {
                    fileUrl1 = SaveUploadFile(file: Request.Files[1], resumeName: resumename);
                    fileUrl2 = SaveUploadFile(file: Request.Files[2], resumeName: resumename);
                }
                if (Request.Files.Count == 2)
                {
                    fileUrl1 = SaveUploadFile(file: Request.Files[1], resumeName: resumename);
                }
                var path = Path.GetFileName(fileUrl);
                filePath1 = Path.Combine("/Uploads/maliyou/", path);
                var farr = Server.MapPath(filePath1);
                var n = 0;
                for (int i = 0; i < oldResume.Count; ++i)
                {
                    if (oldResume[i].ResumeName == resumename)
                    {
                        n++;
                    }
                }
                if(n>0)
                {
                    var ret1 = new SysActionResult();
                    ret1.IsError = true;
                    ret1.Message = "简历已存在，请勿重复添加";
                    return ret1;
                }             
                MELVABEX.Models.Entity.OutsideResume outsideResume = QueryEntity<OutsideResume>(true);
                outsideResume.InputTime = System.DateTime.Now;
                outsideResume.User = CurrentUser;
                outsideResume.ResumeName = resumename;
                outsideResume.WorkPhone = workphone;
                outsideResume.SimplePhone = simphone;
                outsideResume.Email = email;
                outsideResume.Position = position;
                if (sex == "1")
                {
                    outsideResume.Sex = Sex.男;
                }
                else
                {
                    outsideResume.Sex = Sex.女;
                }
                outsideResume.maliyou = farr;
                return SaveEntity(outsideResume);
            }
            return ret;
        }
        /// <summary>
        /// 编辑外部简历
        /// </summary>
        /// <returns></returns>
        public ActionResult UpdateOutsideResume()
        {
            var resumeId = QueryLong(true, e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(294859));
            var fileUrl1 = "";
            var fileUrl2 = "";
            if (Request.Files.Count > 0)
            {
                var name = Request.Form["resumename"];//姓名
                var simphone = Request.Form["simphone"];//手机号
                var sex = Request.Form["sex"];//性别
                var email = Request.Form["email"]; //邮箱
                var position = Request.Form["position"];//职位
                var workphone = Request.Form["workphone"];
                var fileUrl = SaveUploadFile(file: Request.Files[0], resumeName: name);
                if (Request.Files.Count == 2)
                {
                    fileUrl1 = SaveUploadFile(file: Request.Files[1], resumeName: name);
                }
                if (Request.Files.Count == 3)
                {
                    fileUrl1 = SaveUploadFile(file: Request.Files[1], resumeName: name);
                    fileUrl2 = SaveUploadFile(file: Request.Files[2], resumeName: name);
                }
                var path = Path.GetFileName(fileUrl);
                var filePath1 = Path.Combine("/Uploads/maliyou/", path);
                var farr = Server.MapPath(filePath1);      
            }
            OutsideResume resume = GetQueryById<OutsideResume>(resumeId).Data as OutsideResume;
            var ret = UpdateEntity<OutsideResume>(resumeId);
            return ret;
        }
        #endregion

        /// <summary>
        /// 获取简历Excel中栏目列表
        /// </summary>
        /// <returns></returns>
        public ActionResult LoadExcelHead()
        {
            return GetQuery<ResumeExcelHead>();
        }

        #region 简历沟通情况
        /// <summary>
        /// 查询候选人简历
        /// </summary>
        public ActionResult GetCommunications()
        {
            SysActionResult ret = new SysActionResult();
            ret.OnParseProp += (sender, args) =>
            {
                if (args.PropName.Equals(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(37638)))
                    args.Handled = true;
                if (args.PropName.Equals(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(89878)))
                    args.Handled = true;
            };
            ret.OnParseEntity += (sender, args) => {
                if (args.PropName.Equals(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(89878)))
                {
                    args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(20014), true);
                    args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(19944), true);
                }
                if (args.PropName.Equals(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(37638)))
                {
                    args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(19932), true);
                    args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(19944), true);
                }
            };
            return GetQuery<Communication>(ret);
        }
        /// <summary>
        /// 添加候选人简历
        /// </summary>
        public ActionResult AddCommunication()
        {
            Communication resumeArgs = QueryEntity<Communication>(true);                   
            resumeArgs.InputerId = CurrentUser.Id;
            resumeArgs.InputTime = System.DateTime.Now;
            CommunicationValidator validator = new CommunicationValidator();
            ValidationResult results = validator.Validate(resumeArgs);
            if(results.IsValid == false)
            {
                foreach(var failure in results.Errors)
                {
                    FailureMsg += failure.ErrorMessage + "\n";
                }
                SuccessMsg = "false";
            }
            return SaveEntity(resumeArgs);
           
        }
        /// <summary>
        /// 编辑候选人沟通情况
        /// </summary>
        public ActionResult UpdateCommunication()
        {
            var resumeCommId = QueryLong(true, e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(295265));
            Communication resumeComm = GetQueryById<Communication>(resumeCommId).Data as Communication;
            return UpdateEntity<Communication>(resumeCommId);
        }
        /// <summary>
        /// 删除候选人简历
        /// </summary>
        public ActionResult DelCommunication()
        {
            long resumeCommid = QueryLong(true, e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(295415));
            Communication resumeArgs = GetQueryById<Communication>(resumeCommid).Data as Communication;
            return DelEntity(resumeArgs);
        }

        #endregion
    }
}
