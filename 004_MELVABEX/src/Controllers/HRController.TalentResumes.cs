/*
 * Handles HR resume requests on the partial HR controller: listing, fetching, adding, editing and
 * soft-deleting internal resumes and communication records, plus listing, fetching, adding and
 * editing outside resumes, and listing Excel header columns. List actions create a
 * SysActionResult, attach OnParseProp and OnParseEntity handlers that shape how properties become
 * JSON, and then assign Data from a factory query. Single-record actions read an id from the
 * request under a key produced by e3XFFWhjQ and look the record up through NRepository.FindById.
 * Edits load the record, bind request values onto it with TryUpdateModel and call Update.
 * Outside-resume actions read form fields and write uploaded files through SaveUploadFile into
 * ~/Uploads/maliyou/.
 */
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
        public ActionResult GetResumes(ICBCRMQueryFactory factory)
        {
            // The SysActionResult is returned directly as the ActionResult, and the handlers
            // registered below run when it converts Data to JSON.
            SysActionResult ret = new SysActionResult();
            ret.OnParseProp += (sender, args) =>
            {
                // Two property names get Handled set to true; the OnParseEntity handler below adds
                // entries for the same two names.
                if (args.PropName.Equals(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(37638)))
                    args.Handled = true;
                if (args.PropName.Equals(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(89878)))
                    args.Handled = true;
            };
            // For each of the two property names, two boolean true entries are added to the JSON
            // object being built, and both branches share the key from 19944.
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
            ret.Result = true;
            // Only resumes whose InRecycleBin is false are listed, so records passed to
            // DelResume's MoveToRecycleBin drop out of this list; ToList runs the query
            // immediately.
            ret.Data = factory.Query<Resume>().Where(w => !w.InRecycleBin).ToList();
            return ret;
        }
        /// <summary>
        /// 查询单个简历信息
        /// </summary>
        public ActionResult GetResume(ICBCRMQueryFactory factory)
        {
            // Convert.ToInt64 returns 0 when the request value is null and throws FormatException
            // for non-numeric text.
            long resumeid = Convert.ToInt64(Request[e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(295111)]);
            return ToJson(true, "", "200", factory.NRepository.FindById(typeof(Resume), resumeid));
        }
        /// <summary>
        /// 添加简历
        /// </summary>
        /// <returns></returns>
        public ActionResult AddResume(Resume model, MemberShip memberShip)
        {
            MELVABEX.Models.Entity.Resume resume = model;
            // The server's current time and the current member are stamped on the bound model, and
            // every new resume starts with checkstate "未检查".
            resume.InputTime = DateTime.Now;
            resume.User = memberShip.Current;
            resume.checkstate = "未检查";
            resume.Save();
            return ToJson(true, "操作成功");
        }
        /// <summary>
        /// 编辑简历
        /// </summary>
        /// <returns></returns>
        public ActionResult UpdateResume(ICBCRMQueryFactory factory)
        {
            var resumeId = Convert.ToInt64(Request[e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(89468)]);
            Resume resume = factory.NRepository.FindById(typeof(Resume), resumeId) as Resume;
            // TryUpdateModel copies matching request values onto the loaded entity, so properties
            // that were not posted keep their stored values.
            TryUpdateModel(resume);
            resume.Update();
            return ToJson(true, "操作成功");
        }
        /// <summary>
        /// 删除简历
        /// </summary>
        /// <returns></returns>
        public ActionResult DelResume(ICBCRMQueryFactory factory)
        {
            long resumeid = Convert.ToInt64(Request[e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(57409)]);
            Resume resume = factory.NRepository.FindById(typeof(Resume), resumeid) as Resume;
            // MoveToRecycleBin is used instead of a hard delete, and GetResumes lists only rows
            // whose InRecycleBin is false.
            resume.MoveToRecycleBin();
            return ToJson(true, "操作成功");
        }
        #endregion

        #region 外部简历
        /// <summary>
        /// 查询外部简历
        /// </summary>
        /// <returns></returns>
        public ActionResult GetOutsideResumes(ICBCRMQueryFactory factory)
        {
            SysActionResult ret = new SysActionResult();
            // The user list is shared by the worker thread below, which replaces the reference
            // with the queried users, and by the name-resolving OnParseProp handler.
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
            // Both OnParseProp handlers run for each property. For the property under key 294166,
            // the value is parsed as a user id and matched against user. The matching FullName is
            // added under key 294192, or "" when the value is null or empty or no user matches;
            // for example, value "12" with a user of Id 12 adds that user's FullName.
            ret.OnParseProp += (sender, args) =>
            {
                if (args.PropName.Equals(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(294166)))
                {
                    string username = "";
                    if ((args.Val != null) && (args.Val.ToString() != ""))
                    {
                        // long.Parse throws if the value is not numeric text.
                        User user1 = user.Where(w => w.Id == long.Parse(args.Val.ToString())).FirstOrDefault();
                        if (user1 != null)
                            username = user1.FullName;
                    }
                    args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(294192), username);
                }
            };
            // Users are queried on a separate thread while outside resumes are queried on this
            // one.
            Thread thread = new Thread(() =>
            {
                //获取用户名
                user = factory.Query<User>().ToList();          
            });
            thread.Start();
            ret.Result = true;
            // Outside resumes have no recycle-bin filter, so every row is returned.
            ret.Data = factory.Query<OutsideResume>().ToList();
            // Join waits at most 3000 ms for the user query, and the name lookup reads user later,
            // when the result is serialized.
            thread.Join(3000);
            return ret;
        }
        /// <summary>
        /// 查询单个简历信息
        /// </summary>
        /// <returns></returns>
        public ActionResult GetOutsideResume(ICBCRMQueryFactory factory)
        {
            // The id key differs from the one GetResume uses.
            long resumeid = Convert.ToInt64(Request[e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(294724)]);
            return ToJson(true, "", "200", factory.NRepository.FindById(typeof(OutsideResume), resumeid));
        }
        /// <summary>
        /// 添加外部简历
        /// </summary>
        /// <returns></returns>
        public ActionResult AddOutsideResume(ICBCRMQueryFactory factory, OutsideResume model, MemberShip memberShip)
        {
            SysActionResult ret = new SysActionResult();
            // When eeV3HeCxO(3367) returns true, the member must hold authorization 6040105; if
            // HasAuthorize returns false, the unfilled ret is returned and nothing is saved.
            if (e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.eeV3HeCxO(3367))
            {
                if (!memberShip.HasAuthorize(6040105, 0, AuthCheckBehavior.Return))
                    return ret;
            }
            var fileUrl1 = "";
            var fileUrl2 = "";
            // Adding happens only when at least one file is uploaded; with no files, ret is
            // returned as created.
            if (Request.Files.Count > 0)
            {
                // All outside resumes are loaded so the posted name can be compared against them
                // below.
                List<OutsideResume> oldResume = factory.Query<OutsideResume>().ToList();
                var simphone = Request.Form["simphone"];//手机号
                var resumename = Request.Form["resumename"];//姓名
                var sex = Request.Form["sex"];//性别
                var email = Request.Form["email"]; //邮箱
                var position = Request.Form["position"];//职位
                var workphone = Request.Form["workphone"];
                var fileUrl4 = SaveUploadFile(file:Request.Files[0], resumeName:resumename);
                var filePath1 = "";
                var fileUrl = SaveUploadFile(file: Request.Files[0],resumeName: resumename);
                // The second and third files are saved only when exactly two or three files are
                // uploaded; otherwise fileUrl1 and fileUrl2 stay "".
                if(Request.Files.Count == 3)
                {
                    fileUrl1 = SaveUploadFile(file: Request.Files[1], resumeName: resumename);
                    fileUrl2 = SaveUploadFile(file: Request.Files[2], resumeName: resumename);
                }
                if (Request.Files.Count == 2)
                {
                    fileUrl1 = SaveUploadFile(file: Request.Files[1], resumeName: resumename);
                }
                // The file name is taken from the saved URL and rebuilt under /Uploads/maliyou/.
                // For example, "/Uploads/maliyou/A_638000000000000000_cv.pdf" gives
                // "A_638000000000000000_cv.pdf", and MapPath turns the rebuilt path into a
                // physical disk path.
                var path = Path.GetFileName(fileUrl);
                filePath1 = Path.Combine("/Uploads/maliyou/", path);
                var farr = Server.MapPath(filePath1);
                var n = 0;
                // Counts existing resumes whose ResumeName equals the posted name exactly, with
                // case and spacing significant.
                for (int i = 0; i < oldResume.Count; ++i)
                {
                    if (oldResume[i].ResumeName == resumename)
                    {
                        n++;
                    }
                }
                // Any match rejects the add with a SysActionResult whose Result is false, and
                // nothing is saved.
                if(n>0)
                {
                    var ret1 = new SysActionResult();
                    ret1.Result = false;
                    ret1.Message = "简历已存在，请勿重复添加";
                    return ret1;
                }             
                // The model comes from MVC binding, and the form values read above then overwrite
                // its name, phones, email and position.
                MELVABEX.Models.Entity.OutsideResume outsideResume = model;
                outsideResume.InputTime = System.DateTime.Now;
                outsideResume.User = memberShip.Current;
                outsideResume.ResumeName = resumename;
                outsideResume.WorkPhone = workphone;
                outsideResume.SimplePhone = simphone;
                outsideResume.Email = email;
                outsideResume.Position = position;
                // Sex is 男 only when the form value is exactly "1"; any other value, including a
                // missing field, gives 女.
                if (sex == "1")
                {
                    outsideResume.Sex = Sex.男;
                }
                else
                {
                    outsideResume.Sex = Sex.女;
                }
                // maliyou stores the physical path from MapPath, not the URL.
                outsideResume.maliyou = farr;
                outsideResume.Save();
                return ToJson(true, "操作成功");
            }
            return ret;
        }
        /// <summary>
        /// 编辑外部简历
        /// </summary>
        /// <returns></returns>
        public ActionResult UpdateOutsideResume(ICBCRMQueryFactory factory)
        {
            var resumeId = Convert.ToInt64(Request[e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(294859)]);
            var fileUrl1 = "";
            var fileUrl2 = "";
            // When files are present, they are written through SaveUploadFile under the posted
            // name, using the same two-file and three-file rules as AddOutsideResume.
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
            // The stored record's fields are changed only by TryUpdateModel binding request values
            // onto it.
            OutsideResume resume = factory.NRepository.FindById(typeof(OutsideResume), resumeId) as OutsideResume;
            TryUpdateModel(resume);
            resume.Update();
            var ret = ToJson(true, "操作成功");
            return ret;
        }
        #endregion

        /// <summary>
        /// 获取简历Excel中栏目列表
        /// </summary>
        /// <returns></returns>
        public ActionResult LoadExcelHead(ICBCRMQueryFactory factory)
        {
            // Returns every ResumeExcelHead row with no filter, wrapped with code "200".
            return ToJson(true, "", "200", factory.Query<ResumeExcelHead>().ToList());
        }

        #region 简历沟通情况
        /// <summary>
        /// 查询候选人简历
        /// </summary>
        public ActionResult GetCommunications(ICBCRMQueryFactory factory)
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
            ret.Result = true;
            // Excludes communications that DelCommunication moved to the recycle bin.
            ret.Data = factory.Query<Communication>().Where(w => !w.InRecycleBin).ToList();
            return ret;
        }
        /// <summary>
        /// 添加候选人简历
        /// </summary>
        public ActionResult AddCommunication(Communication model, MemberShip memberShip)
        {
            Communication resumeArgs = model;                   
            // InputerId and InputTime are set before validation, so CommunicationValidator sees
            // them.
            resumeArgs.InputerId = memberShip.Current.Id;
            resumeArgs.InputTime = System.DateTime.Now;
            string FailureMsg = "", SuccessMsg = "";
            CommunicationValidator validator = new CommunicationValidator();
            ValidationResult results = validator.Validate(resumeArgs);
            if(results.IsValid == false)
            {
                // Each failure message is appended with a newline, so failures "A" and "B" give
                // "A\nB\n".
                foreach(var failure in results.Errors)
                {
                    FailureMsg += failure.ErrorMessage + "\n";
                }
                // SuccessMsg set to "false" serves as the flag that stops the save below.
                SuccessMsg = "false";
            }
            if (SuccessMsg == "false")
                return ToJson(false, FailureMsg);
            // Save is reached only when validation reports no errors.
            resumeArgs.Save();
            return ToJson(true, "操作成功");
           
        }
        /// <summary>
        /// 编辑候选人沟通情况
        /// </summary>
        public ActionResult UpdateCommunication(ICBCRMQueryFactory factory)
        {
            // Uses its own request key for the communication id, and Convert.ToInt64 gives 0 for a
            // missing value.
            var resumeCommId = Convert.ToInt64(Request[e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(295265)]);
            Communication resumeComm = factory.NRepository.FindById(typeof(Communication), resumeCommId) as Communication;
            TryUpdateModel(resumeComm);
            resumeComm.Update();
            return ToJson(true, "操作成功");
        }
        /// <summary>
        /// 删除候选人简历
        /// </summary>
        public ActionResult DelCommunication(ICBCRMQueryFactory factory)
        {
            long resumeCommid = Convert.ToInt64(Request[e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(295415)]);
            Communication resumeArgs = factory.NRepository.FindById(typeof(Communication), resumeCommid) as Communication;
            // This is a soft delete, and GetCommunications lists only rows whose InRecycleBin is
            // false.
            resumeArgs.MoveToRecycleBin();
            return ToJson(true, "操作成功");
        }

        #endregion

        /// <summary>
        /// 保存简历附件到 /Uploads/maliyou/，返回其网址
        /// </summary>
        private string SaveUploadFile(System.Web.HttpPostedFileBase file, string resumeName)
        {
            // MapPath resolves the app-relative folder to disk, and Directory.CreateDirectory
            // makes no change when the folder already exists.
            var dir = Server.MapPath("~/Uploads/maliyou/");
            Directory.CreateDirectory(dir);
            // Path.GetFileName drops any directory part of the client's file name, and the tick
            // count keeps repeated uploads under one name apart. For example, name "A", ticks
            // 638000000000000000 and "cv.pdf" give "A_638000000000000000_cv.pdf".
            var name = resumeName + "_" + DateTime.Now.Ticks + "_" + Path.GetFileName(file.FileName);
            file.SaveAs(Path.Combine(dir, name));
            // Returns the site-relative URL rather than the disk path, and callers take the file
            // name from it with Path.GetFileName.
            return "/Uploads/maliyou/" + name;
        }
    }
}
