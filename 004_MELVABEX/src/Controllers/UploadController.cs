/*
 * Handles attachment upload, listing, deletion and download under the site's /Uploads folder, plus
 * a webcam capture flow. Uploads are a two-call protocol: Token returns a timestamp key and an MD5
 * token built from it, and the client sends both back with the file so _upload can recompute and
 * compare them. Start, KeUpload and UserPic all go through _upload, which returns the string "500"
 * on success and a message otherwise, and fills the passed Attachmet before saving it. Camera
 * stores a hex-encoded photo and caches its path, which GetCameraUrl later hands out once per key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brivenex.QDF.IDAL;
using System.Web;
using System.Web.Mvc;

using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using System.Linq.Expressions;
using MELVABEX.Models.Exceptions;
using NHibernate.Criterion;
using Newtonsoft.Json.Linq;


using MELVABEX.Utility;

namespace MELVABEX.Controllers
{
    public class UploadController : BaseController
    {
        /// <summary>
        /// Lists attachments newest first as JSON, either only the caller's own or all rows allowed
        /// by the data-authorization filter.
        /// </summary>
        [SysLogFilter("查看附件管理中心",0)]
        public ActionResult Center(ICBCRMQueryFactory factory,MemberShip member, string type, bool onlyMe = true)
        {
            IQueryable<Attachmet> query;
            var uid = member.Current.Id;
            //是否仅显示个人
            if (onlyMe)
            {
                // Only the uploader's records are returned, with no data-authorization filter
                // applied.
                query = factory.Query<Attachmet>(false, null).Where(c=>c.AddBy.Id==uid);
            }
            else
            {
                // The false/true flag and metadata select the authorization-filtered query; the
                // numeric id is passed through as given.
                query = factory.Query<Attachmet>(true, new DataAuthAdapterMetaData(9150001L, "附件管理",""));
            }
            //限制搜索类型
            if (type == "image")
            {
                // An unknown or null type leaves the query unfiltered; only "image" narrows it by
                // MIME type.
                query = query.Where(s => s.FileType == "image/webp" || s.FileType == "image/png" || s.FileType == "image/jpeg" || s.FileType == "image/png");
            }
            //返回结果
            var list = query.OrderByDescending(a => a.AddTime).ToList();
            
            // The two event handlers customise serialization of each entity and property in the
            // list.
            return ToJson(true, "", "", list, ret => {
                // Each serialized Attachmet gets two extra boolean flags, checked with Return
                // behavior so a missing right yields false instead of throwing.
                ret.OnParseEntity += (sender, args) =>
                {
                    if (args.PropName == "Attachmet")
                    {
                        args.JObject.Add("Auth", member.HasAuthorize(9020004L, 0, AuthCheckBehavior.Return));
                        args.JObject.Add("Auth1", member.HasAuthorize(9020005L, 0, AuthCheckBehavior.Return));
                    }
                };
                // AddBy is replaced with a small object of username, name and id.
                ret.OnParseProp += (sender, args) =>
                {
                    if (args.PropName.Equals("AddBy"))
                    {
                        var user = args.Val as Models.Entity.User;
                        if (user != null)
                        {
                            JObject owner = new JObject();
                            owner.Add("username", user.UserName);
                            owner.Add("name", user.FullName);
                            owner.Add("id", user.Id);
                            args.JObject.Add(args.PropName, owner);
                        }
                        // Handled is set whether or not a user was found.
                        args.Handled = true;
                    }
                };
            });
        }

        [SysLogFilter("删除附件", 0)]
        public ActionResult Delete(Attachmet model ,long Id, MemberShip member)
        {
            // When the attachment has no uploader, 0 is passed as the owner id for the rights
            // check, which throws on failure.
            member.HasAuthorize(9020004L, model.AddBy != null ? model.AddBy.Id : 0L, AuthCheckBehavior.ThrowException);
            // The physical file is removed before the database row, so a failed Del can leave a
            // row with no file.
            string path = Server.MapPath("/Uploads/" + model.Path);
            CommonMethod.DeleteFile(path);
            model.Del();
            return ToJson(true, "删除成功", "", null, null);
        }
        /// <summary>
        /// Issues the key/token pair that _upload checks, along with the configured allowed
        /// extensions and size limit for client-side checks.
        /// </summary>
        [HttpPost]
        public ActionResult Token(Attachmet model, ICBCRMQueryFactory factory)
        {
            long now_time = CommonMethod.GetTimeStamp();

            string key = now_time.ToString();
            // The same format string is used in _upload; changing either side makes every upload
            // fail verification.
            var md5 = string.Format("{0}+UPLOAD_TOKEN_SALT", key).ToMD5();
            SiteGolbal golbal = Golbal.GConfig;
            var  fileExt = golbal.FileExt;
            var fileSize = golbal.FileSize;


            return Json(new { success = true, key, token = md5, ext = fileExt, size = fileSize });
        }

        /// <summary>
        /// 上传附件,成功后返回附件信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("上传附件", 0)]
        public ActionResult Start(Attachmet model)
        {
            // CKEditorPic=1 switches to the shorter editor response without the attachment data.
            var editor = Request.QueryString["CKEditorPic"];
            if (editor != null && editor.ToString() == "1")
            {
                return KeUpload(model);
            }

            // "500" is the success sentinel from _upload; any other value is a message shown to
            // the user.
            var res = _upload(model);
            if (res == "500")
            {
                var data = new { id = model.Id, path = model.Path, filename = model.FileName, filetype = model.FileType, md5 = model.MD5, ip = model.Ip, size = model.Size };
                return Json(new { success = true, code = 0, path = "/Uploads/" + model.Path, data });
            }
            return Json(new { success = false, code = 1, msg = res });
        }
        private ActionResult KeUpload(Attachmet model)
        {
            string msg = _upload(model);
            if (msg == "500")
            {
                return Json(new { success = true, code = 0, path = "/Uploads/" + model.Path });
            }
            else
            {
                return Json(new { success = false, code = 1, msg });
            }
        }
        /// <summary>
        /// 上传附件
        /// </summary>
        /// <param name="model">附件实体</param>
        /// <returns></returns>
        private string _upload(Attachmet model)
        {
            // Request[...] reads from query string or form, so the key and token may come in
            // either.
            string key = Request["key"];
            string token = Request["token"];
            string checkToken = string.Format("{0}+UPLOAD_TOKEN_SALT", key).ToMD5();
            // The checkToken is computed first, but the emptiness check still runs before the
            // comparison.
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(token))
            {
                return "参数错误.";
            }
            if (token != checkToken)
            {
                return "验证失败";
            }

            // message starts as the success sentinel and is only replaced on failure paths.
            string message = "500";
            // Only the first posted file is handled; any others are ignored.
            HttpPostedFileBase file = Request.Files.Count > 0 ? Request.Files[0] : null;
            if (file == null)
            {
                message = "未选择附件";
                return message;
            }

            string uploadPath = Server.MapPath("/Uploads/");
            SiteGolbal config = Golbal.GConfig;
            string fileType = config.FileExt ?? "";
            // A null or non-positive configured size falls back to 20, passed to UploadFile with
            // the allowed extensions.
            decimal maxSize = config.FileSize > 0 ? config.FileSize.Value : 20;
            // UploadFile does the type/size checks and writing; on failure its Message is returned
            // unchanged.
            UploadFile upload = new UploadFile(file, uploadPath, fileType, maxSize);
            if (!upload.StatrUpFile())
            {
                message = upload.Message;
                return message;
            }

            // The model is filled from UploadFile's results, so callers can read model.Path and
            // model.Id after success.
            model.FileName = upload.FileName;
            model.Path = upload.UploadPath;
            model.FileType = upload.FileType;
            model.Size = upload.FileSize;
            model.Ip = Request.UserHostAddress;
            model.AddTime = DateTime.Now;
            model.Save(null);
            return message;
        }

        /// <summary>
        /// 附件模块下载附件
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="path"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        [SysLogFilter("下载文件", 0)]
        [AllowNotAjaxRequst]
        public ActionResult Down(ICBCRMQueryFactory factory,MemberShip memberShip, string path, string fileName)
        {
            // Accepts a path with or without the leading "/Uploads/" and streams it as a download.
            if (string.IsNullOrEmpty(path)) throw new MELVABEXException("参数错误.");
            // Removing the prefix lets both "/Uploads/x" and "x" resolve to the same file and
            // match the stored Path.
            path = path.Replace("/Uploads/", "");
            //安全验证，禁止路径跳转
            if (path.Contains("..")) throw new MELVABEXException("参数错误.");
            // The file must exist on disk; a missing row is not an error here.
            string filePath = Server.MapPath("/Uploads/" + path);
            if (!System.IO.File.Exists(filePath)) throw new MELVABEXException("文件不存在.");
            // Without a name, the original name is taken from the Attachmet whose Path matches,
            // else the file's disk name.
            if (string.IsNullOrEmpty(fileName))
            {
                var file = factory.Query<Attachmet>(false, null).Where(a => a.Path == path).FirstOrDefault();
                if (file == null)
                    fileName = Path.GetFileName(filePath);
                else
                    fileName = file.FileName;
            }

            return File(filePath, "application/octet-stream", fileName);
        }

        /// <summary>
        /// 查询附件后下载
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <param name="id"></param>
        /// <returns></returns>

        [AllowNotAjaxRequst]
        [SysLogFilter("下载文件", 0)]
        public ActionResult DownAttachmet(ICBCRMQueryFactory factory, MemberShip memberShip, long id)
        {
            // Resolves the attachment by id, so the caller never supplies a path; a missing row or
            // file throws.
            var file = factory.Query<Attachmet>(false, null).Where(a => a.Id == id).FirstOrDefault();
            if (file == null) throw new MELVABEXException("附件不存在.");
            string filePath = Server.MapPath("/Uploads/" + file.Path);
            if (!System.IO.File.Exists(filePath)) throw new MELVABEXException("文件不存在.");
            string fileName = file.FileName;
            // An empty stored name falls back to the name on disk.
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = Path.GetFileName(filePath);
            }
            return File(filePath, "application/octet-stream", fileName);
        }
        /// <summary>
        /// 上传用户头像
        /// </summary>
        /// <param name="model"></param>
        /// <param name="memberShip"></param>
        /// <param name="factory"></param>
        /// <returns></returns>
        [SysLogFilter("上传用户头像", 0)]
        public ActionResult UserPic(Attachmet model, MemberShip memberShip, ICBCRMQueryFactory factory)
        {
            // Replaces the current user's EmployeeArchive picture with a newly uploaded file.
            var uid = memberShip.Current.Id;
            // The lookup runs before uploading, so when no matching non-recycled archive exists
            // nothing is written to disk.
            var employee = factory.Create<EmployeeArchive>(false, null).Where(e => e.DepartmentId == uid&&e.InRecycleBin==false).FirstOrDefault();
            if (employee == null) {
                return Json(new { code = 1, msg="失败" });
            } 


            // Any non-sentinel result is returned as the failure message and the archive is left
            // unchanged.
            string message =_upload(model);
            if (message != "500")
            {
                return Json(new { success = false, code = 1, msg = message });
            }
                //Update
                employee.Picture = "/Uploads/" + model.Path;
                // The attachment row is already saved by _upload; these calls persist only the
                // picture change.
                factory.Repository.Update(employee);
                factory.Repository.SubmitChange();
                return Json(new { success = true, code = 0, path = "/Uploads/" + model.Path });
        }
        /// <summary>
        /// 摄像头拍照上传
        /// </summary>
        /// <param name="memberShip"></param>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [SysLogFilter("上传摄像头拍照", 0)]
        public ActionResult Camera(MemberShip memberShip, ICBCRMQueryFactory factory, string f, int? appid, string a, string input, string agent, string avatar1, string avatar2, string avatar3)
        {   
            // ViewBag.Step tells the view which of three phases ran: 0 no action, 1 temporary
            // upload, 2 photo saved.
            ViewBag.Step = 0;

            bool isSaveSuccess = false;
            // With no action the view is just rendered, for example the capture page itself.
            if (string.IsNullOrEmpty(a))
            {               
                return View();
            }
            else if (a == "upload_base64")
            {
                string picFile = "";
                ViewBag.Step = 1;
                // Step 1 with no posted file leaves picFile empty; a rejected file sets it to the
                // string "false".
                if (Request.Files.Count > 0)
                {
                    HttpPostedFileBase file = Request.Files[0];
                    string extension = Path.GetExtension(file.FileName);
                    string notinexts = ".aspx,.path,.ashx,.cs,.asp,.dll";
                    SiteGolbal golbal = Golbal.GConfig;
                    // The extension must not occur in the blocked list string, must match the
                    // configured list, and ContentLength must be at most FileSize megabytes; with
                    // FileSize 2 the limit is 2*1024*1024 = 2097152 bytes, and a null FileSize
                    // makes the comparison false.
                    if (!notinexts.Contains(extension) && isAllowedExtension(Convert.ToString(golbal.FileExt), extension) && file.ContentLength <= golbal.FileSize * 1024 * 1024)
                    {
                        // A GUID name avoids collisions; the returned URL is made absolute with
                        // the application's base URL.
                        picFile = "/Uploads/" + TextHelp.GetGuidStr() + extension;
                        var seriverpath = Server.MapPath(picFile);
                        var dir = Path.GetDirectoryName(seriverpath);
                        if (!Directory.Exists(dir))
                        {
                            Directory.CreateDirectory(dir);
                        }
                        file.SaveAs(seriverpath);
                        picFile = MELVABEXAppContext.BaseUrl + picFile;
                        // The file is temporary: a one-shot timer (period -1) deletes it after
                        // 300000 ms, that is five minutes.
                        timer = new System.Threading.Timer(new System.Threading.TimerCallback(removeTempFile), seriverpath, 300000, -1);
                    }
                    else
                    {
                        picFile = "false";
                    }
                }
                ViewBag.picFile = picFile;

                return View();
            }

            // Any other action value saves avatar1 as the captured photo under a yyyyMMdd folder,
            // for example 20240131/<guid>_cam.jpeg.
            ViewBag.Step = 2;

            DateTime nowDateTime = DateTime.Now;
            var createTime = nowDateTime.ToString("yyyyMMdd");
            var fileName = TextHelp.GetGuidStr()+"_cam.jpeg";
            var fileRelativeName = createTime + "/" + fileName;
            var path = Server.MapPath("/Uploads/" + createTime);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            var saveFileName = Path.Combine(path, fileName);

            // avatar1 holds hex text, so two characters become one byte.
            byte[] bytes = flashDataDecode(avatar1);
            System.IO.File.WriteAllBytes(saveFileName, bytes);

            //Cache缓存写法
            var key = "FormCacheKey" + input;
            // The relative path is cached for 20 minutes under "FormCacheKey" plus input, and
            // GetCameraUrl reads it with the same value as akey.
            System.Web.HttpRuntime.Cache.Insert(key, "/Uploads/" + fileRelativeName, null, DateTime.Now.AddMinutes(20), System.Web.Caching.Cache.NoSlidingExpiration);

            Attachmet att = new Attachmet();
            att.FileName = "相机拍照";
            att.FileType = "image/webp";
            att.Path = fileRelativeName;
            att.Ip = Request.UserHostAddress;
            att.Size = bytes.Length;
            att.AddTime = DateTime.Now;
            att.AddBy = memberShip.Current;

            factory.Repository.Save(att);
            factory.Repository.SubmitChange();
            isSaveSuccess = true;

            ViewBag.IsSaveSuccess = isSaveSuccess;

            return View();
        }
        /// <summary>
        /// Set by Camera and disposed by removeTempFile after its single run.
        /// </summary>
        System.Threading.Timer timer;
        /// <summary>
        /// Returns true when the extension, without its dot, equals any configured entry ignoring
        /// case; entries may be split by comma, pipe, semicolon or space and may start with "*" or
        /// ".", so "*.jpg|.png" accepts ".PNG". Empty input on either side gives false.
        /// </summary>
        private static bool isAllowedExtension(string allowed, string extension)
        {
            if (string.IsNullOrEmpty(allowed) || string.IsNullOrEmpty(extension)) return false;
            var ext = extension.TrimStart('.');
            return allowed.Split(new[] { ',', '|', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Any(e => string.Equals(e.Trim().TrimStart('*').TrimStart('.'), ext, StringComparison.OrdinalIgnoreCase));
        }
        /// <summary>
        /// Timer callback: state is the full path given when the timer was created.
        /// </summary>
        private void removeTempFile(object state)
        {
            var path = state as string;
            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }
            // The timer is disposed after its one run.
            if (timer != null)
            {
                timer.Dispose();
            }
        }

        /// <summary>
        /// Polled by the client until the photo is saved; the cached value is a relative /Uploads
        /// path.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult GetCameraUrl(string akey)
        {
            var k = "FormCacheKey" + akey;
            if (HttpRuntime.Cache[k] == null) { 
                return ToJson(false, "等待拍照数据", "", null, null);
            }
            else
            {
                string base64Data = (string)HttpRuntime.Cache[k];
                // The entry is removed on first read, so each capture's path is returned only
                // once.
                HttpRuntime.Cache.Remove(k);
                return ToJson(true, "", "", new { data = base64Data }, null);
            }
        }


        /// <summary>
        /// 十六进制字载数据解码
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private byte[] flashDataDecode(string s)
        {
            // Decodes uppercase hex pairs into bytes; an odd trailing character would index past
            // the end.
            var tmp = new byte[s.Length / 2];
            for (int i = 0; i < s.Length;)
            {
                // Subtracting 48 maps '0'-'9' to 0-9; 'A' becomes 17, and subtracting 7 more gives
                // 10, so 'A'-'F' map to 10-15.
                int c = (s[i] - 48);
                c -= c > 9 ? 7 : 0;
                int f = (s[i + 1] - 48);
                f -= f > 9 ? 7 : 0;

                // The high nibble is shifted left four bits: "3F" gives (3 << 4) | 15 = 63.
                tmp[i / 2] = (byte)((c << 4) | f);

                i += 2;
            }           
            return tmp;
        }
    }
}
