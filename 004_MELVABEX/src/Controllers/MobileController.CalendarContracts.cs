/*
 * Serves mobile clients JSON for schedule action records and for the user directory. The list
 * endpoints follow one pattern: build a query from the injected factory, drop recycle-bin rows,
 * optionally narrow by a substring, sort newest first, page, then serialize. The create action
 * checks the create permission first. It then saves any uploaded file as an attachment, fills in
 * performer, category and times, and saves the record. User responses hook OnParseRoleAndGroupProp
 * into serialization.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using System.Web;
using System.IO;
using System.Resources;
using System.Reflection;
using MELVABEX.Utility;
using Brivenex.QDF.LinqToHqlProvider;
using Brivenex.QDF.Core.Collections;

namespace MELVABEX.Controllers
{
    public partial class MobileController : BaseController
    {
        /// <summary>
        /// 移动端查看日程行动列表
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <param name="keyword"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        [HttpGet]
        [SysLogFilter("用移动端查看日程行动列表")]
        public ActionResult Calender(ICBCRMQueryFactory factory, MemberShip memberShip, string keyword, int pageIndex = 1, int pageSize = 20)
        {
            var userId = memberShip.Current.Id;
            // The factory gets the true flag and data-authorization metadata keyed to the
            // record-action permission before any filter is added.
            var q = factory.Create<Calendars>(true, new DataAuthAdapterMetaData((int)SysAuthorizeMetaEnum.RecordAction));

            var query = q.Where(x => x.InRecycleBin == false);
            // A null or empty keyword skips the Subject filter and lists every non-recycled
            // record. Otherwise, for example, keyword "visit" keeps only subjects containing that
            // text.
            if (!string.IsNullOrEmpty(keyword))
            {
                query = query.Where(x => x.Subject.Contains(keyword));
            }
            // Highest Ids come first; with the defaults pageIndex 1 and pageSize 20, the first
            // call returns the twenty highest Ids.
            var pages = query.OrderByDescending(x => x.Id).ToPagers(pageIndex, pageSize);
            return ToJson(true, "", "", pages, IgnoreCircularReference);
        }

        /// <summary>
        /// 用移动端新增日程行动
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="model"></param>
        /// <param name="memberShip"></param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("用移动端新增日程行动")]
        public ActionResult CalenderAdd(ICBCRMQueryFactory factory, Calendars model,MemberShip memberShip)
        {
            // When the check yields false, the action stops before any file or record is written
            // and answers with a false result.
            bool f = memberShip.HasAuthorize((int)SysAuthorizeMetaEnum.RecordActionCreate, 0, AuthCheckBehavior.Return);
            if (!f)
            {
                return ToJson(f, "");
            }
            if (Request.Files != null)
            {
                HttpPostedFileBase file = Request.Files["file"];//需要上传的图片文件
                if (file != null)
                {
                    string filedir = "";
                    string dbfile = Guid.NewGuid().ToString().Replace("-", "");
                    #region 验证是否有上传文件
                    // filedir is empty, so files land in the /Uploads/ root. A null extension list
                    // becomes an empty string, and a null size limit falls back to 20.
                    UploadFile uploadfile = new UploadFile(file, Server.MapPath("/Uploads/") + filedir, Golbal.GConfig.FileExt ?? "", Golbal.GConfig.FileSize ?? 20);

                    // An Attachmet row is created and linked only when the upload succeeds;
                    // otherwise the record is still saved without a new attachment.
                    if (uploadfile.StatrUpFile())//是否上传了文件
                    {
                        Attachmet attach = new Attachmet();
                        attach.Path = uploadfile.UploadPath;
                        attach.FileName = uploadfile.FileName;
                        attach.Size = uploadfile.FileSize;
                        attach.FileType = uploadfile.FileType;
                        attach.AddBy = memberShip.Current;
                        attach.AddTime = DateTime.Now;
                        // Saved before the calendar record, so the attachment already exists when
                        // the record references it.
                        attach.Save(null);
                        model.Attachment = attach;
                    }
                    #endregion
                }
            }
            model.Performer = memberShip.Current;
            // The category with the lowest Id becomes the default. With no categories, CategoryId
            // keeps whatever model binding gave it.
            var category = factory.Create<CalCategory>().OrderBy(x => x.Id).FirstOrDefault();
            if (category != null)
            {
                model.CategoryId = ((Basic<long>)category).Id;
            }
            // Start and end are both overwritten with the current time, read by two separate
            // calls, so times sent by the client are replaced.
            model.StartTime = DateTime.Now;
            model.EndTime = DateTime.Now;
            model.Save(null);
            // f is true on this path, so the response carries the message "true".
            return ToJson(f, f ? "true" : "");

        }

        /// <summary>
        /// 移动端查看行动详情
        /// </summary>
        /// <param name="model"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        [SysLogFilter("用移动端查看行动详情")]
        public ActionResult CalendarDetail(Calendars model, long id)
        {
            // The Calendars instance comes from model binding and is serialized as bound, with
            // circular references ignored.
            return ToJson(true, "", "", model, IgnoreCircularReference);
        }

        /// <summary>
        /// 移动端查看用户列表
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="member"></param>
        /// <param name="name"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        [HttpGet]
        [SysLogFilter("用移动端查看用户列表")]
        public ActionResult Contract(ICBCRMQueryFactory factory, MemberShip member,string name, int pageIndex = 1, int pageSize = 20)
        {
            var q = factory.Query<User>();

            // Only available users that are not in the recycle bin and have IsInnerUser false are
            // listed.
            var query = q.Where(x => x.InRecycleBin == false && x.IsAvailable && x.IsInnerUser == false);

            if (!string.IsNullOrEmpty(name))
            {
                query = query.Where(x => x.FullName.Contains(name));
            }         
            // The newest AddTime comes first, paged like the calendar list.
            var pages = query.OrderByDescending(x => x.AddTime).ToPagers(pageIndex, pageSize);
            return ToJson(true, "", "", pages, r => r.OnParseProp += OnParseRoleAndGroupProp);
        }

        /// <summary>
        /// 移动端查看用户详情
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        [SysLogFilter("用移动端查看用户详情")]
        public ActionResult ContractDetail(ICBCRMQueryFactory factory, long id)
        {
            // Role is fetched together with the user so serialization can read it. An unknown id
            // gives null, which is still wrapped in a success response.
            var User = factory.Create<User>().Fetch(x => x.Role).Where(x => x.Id == id).FirstOrDefault();
            return ToJson(true, "", "", User, r => r.OnParseProp += OnParseRoleAndGroupProp);
        }
    }
}
