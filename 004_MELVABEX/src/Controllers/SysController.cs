/*
 * Serves an admin review workflow over MessageFlow requests that employees submit. It lists
 * pending and handled requests, steps through pending ones by AddTime, checks whether the
 * requester still has an EmployeeArchive, and approves or rejects. Approval in UpdateByMessage
 * branches on MessageFlowType to copy request fields onto the requester's User, EmployeeArchive
 * and EmployeeEducation records, then sets state 2; rejection sets state 3. Both paths call
 * SendToReminder, which saves a Reminder per recipient and queues its JSON in NotifyUsers, and
 * both end with SubmitChange. The state values in use are 0 for pending, 1 (set by
 * GetMessageFlows1 when the requester has no archive), 2 for approved and 3 for rejected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Brivenex.QDF.IDAL;
using MELVABEX.Models.Entity;
using System;
using Newtonsoft.Json;
using System.Linq.Expressions;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// Admin endpoints for reviewing MessageFlow requests. Each action takes ids as the string iDs
    /// and returns JSON with AllowGet, so plain GET requests receive data. All storage goes through
    /// the lazily created QueryFactory declared at the end of the class.
    /// </summary>
    public class SysController : BaseController
    {
        #region 消息转交管理员审核

        /// <summary>
        /// 根据id获取message
        /// </summary>
        /// <param name="iDs"></param>
        /// <returns></returns>
        public JsonResult GetMessageById(String iDs) {
            // Convert.ToInt64 turns a null string into 0 and throws FormatException on non-numeric
            // text, so "abc" fails here before any query runs.
            long Id = Convert.ToInt64(iDs);
            MessageFlow d = QueryFactory.Repository.Queryable<MessageFlow>().Where(m => m.Id == Id).FirstOrDefault();
            // Only a non-empty attachment path is passed through SubstringByDot. A null or "" path
            // is returned as it is.
            if (d.AttachmentUrl != "" && d.AttachmentUrl != null)
            {
                d.AttachmentUrl = d.AttachmentUrl.SubstringByDot();
            }
            // The success flag here means that the record was loaded; m carries the whole
            // MessageFlow to the client.
            return Json(new { success = true, message = "获取消息成功！", m = d }, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// 根据id获取到最近的上一条消息
        /// </summary>
        /// <param name="iDs"></param>
        /// <returns></returns>
        public JsonResult GetPreMessageById(String iDs)
        {
            // The current request only anchors the time comparison, so its own state does not
            // matter. The neighbour search below looks only at pending (state 0) requests.
            long Id = Convert.ToInt64(iDs);
            MessageFlow product = QueryFactory.Repository.Queryable<MessageFlow>().FirstOrDefault(m => m.Id == Id);
            // Previous means the pending request with the greatest AddTime strictly earlier than
            // the current one. With pending requests at 09:00 and 10:00 and the current one at
            // 11:00, this returns the 10:00 request. A request with exactly the same AddTime is
            // never picked.
            MessageFlow d = QueryFactory.Repository.Queryable<MessageFlow>().Where(m => m.state == 0 && m.AddTime < product.AddTime).OrderByDescending(m => m.AddTime).FirstOrDefault();
            if (d == null)
            {
                // Returning success = false with a message tells the client that the current
                // request is already the earliest pending one.
                return Json(new { success = false, message = "没有上一条消息" }, JsonRequestBehavior.AllowGet);
            }
            if (d.AttachmentUrl != "" && d.AttachmentUrl != null)
            {
                d.AttachmentUrl = d.AttachmentUrl.SubstringByDot();
            }
            return Json(new { success = true, message = "获取消息成功！", m = d }, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// 根据id获取最近的下一条消息
        /// </summary>
        /// <param name="iDs"></param>
        /// <returns></returns>
        public JsonResult GetNextMessageById(String iDs)
        {
            // Mirror of GetPreMessageById. The anchor is the current request's AddTime, and the
            // search runs forward in time.
            long Id = Convert.ToInt64(iDs);
            MessageFlow product = QueryFactory.Repository.Queryable<MessageFlow>().FirstOrDefault(m => m.Id == Id);
            // Next means the pending request with the smallest AddTime strictly later than the
            // current one. With pending requests at 12:00 and 13:00 and the current one at 11:00,
            // this returns 12:00.
            MessageFlow d = QueryFactory.Repository.Queryable<MessageFlow>().Where(m => m.state == 0 && m.AddTime > product.AddTime).OrderBy(m => m.AddTime).FirstOrDefault();
            if (d == null)
            {
                // success = false marks the current request as the latest pending one.
                return Json(new { success = false, message = "没有下一条消息" }, JsonRequestBehavior.AllowGet);
            }
            if (d.AttachmentUrl != "" && d.AttachmentUrl != null)
            {
                d.AttachmentUrl = d.AttachmentUrl.SubstringByDot();
            }
            return Json(new { success = true, message = "获取消息成功！", m = d }, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// 核实该员工是否离职
        /// </summary>
        /// <param name="iDs"></param>
        /// <returns></returns>
        public  JsonResult CheckEmployee(String iDs)
        {
            // Checks whether the requester still has an archive; here a missing archive is what
            // counts as having left.
            long Id = Convert.ToInt64(iDs);
            MessageFlow d = QueryFactory.Repository.Queryable<MessageFlow>().Where(m => m.Id == Id).FirstOrDefault();
            // The requester's user id is looked up directly as an EmployeeArchive Id in the next
            // query.
            long empId = d.AddBy.Id;//该请求的申请人id
            EmployeeArchive Emp = QueryFactory.Repository.Queryable<EmployeeArchive>().Where(m => m.Id == empId).FirstOrDefault();
            // success is the employment flag rather than a call outcome: true means an archive
            // with that id exists, false means it does not.
            if (Emp != null)
            {
                return Json(new { success = true, message = "员工未离职" }, JsonRequestBehavior.AllowGet);
            }
            return Json(new { success = false, message = "员工已离职" }, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// 根据通过的请求更改员工的工作信息
        /// </summary>
        /// <param name="iDs"></param>
        /// <returns></returns>
        public JsonResult UpdateByMessage(String iDs)
        {
            // Approval path. It loads the request and its requester, applies the changes for the
            // request's type, marks the request handled, notifies, and finally calls SubmitChange
            // once after every write below.
            long Id = Convert.ToInt64(iDs);
            MessageFlow message = QueryFactory.Repository.Queryable<MessageFlow>().Where(m => m.Id == Id).FirstOrDefault();
            long empId = message.AddBy.Id;
            // Every branch below writes to this requester's user or to the archives and education
            // records hanging off it.
            User user = QueryFactory.Repository.Queryable<User>().Where(m => m.Id == empId).FirstOrDefault();//更改的根本
            // Exactly one branch runs for a given type. A 报销审核 request, or any type not listed,
            // skips all branches but still gets state 2 and notifications further down.
            if (message.MessageFlowType == ZALTEVO.MessageFlowType.个人信息变更请求)
            {
                //更新头像信息                                               
                user.Picture = message.PersonOption; 


                //email  
                String[] emailStrs = message.EMail.Split(new char[] { ';', '；', ',', '，', ' ' });
                // Split always returns at least one element, so index 0 exists even for an address
                // with no separator.
                user.ExtendValue<EmployeeArchive>(c => c.Email1, emailStrs[0]);
                if (emailStrs.Length >= 2)
                {
                    user.ExtendValue<EmployeeArchive>(c => c.Email2, emailStrs[1]);
                }
                //昵称
                user.Nick = message.NickName;
                //卡片来源
                if (message.CTypeValue != null)
                {
                    // CTypeValue is a comma-separated list of card type ids: "3,7" becomes [3, 7].
                    // A blank piece such as the trailing one in "3," makes Convert.ToInt64 throw.
                    IList<long> ctypeIds = message.CTypeValue.Split(',').Select(m => Convert.ToInt64(m)).ToList();
                    // For each card type, the archive that already has that CTypeId is looked up
                    // (First throws if there is none), re-saved with that CTypeId, and then given
                    // the card type's default departments.
                    foreach (var id1 in ctypeIds)
                    {
                        //全部更新
                        var oldCtype = user.EmployeeArchives.First(ea => ea.CTypeId == id1);
                        //更新卡片来源
                        QueryFactory.Repository.Update<EmployeeArchive>(new EmployeeArchive().ExtendValue<EmployeeArchive>("CTypeId", id1), oldCtype);
                        //查看ctype是否有默认部门
                        IList<CTypeDepartment> ctypeDeps = QueryFactory.Repository.Queryable<CTypeDepartment>().Where(ea => ea.EnumId == id1).ToList();
                        if (ctypeDeps != null)
                        {
                            // Department links are keyed by the archive's Id. emps is read once
                            // here, so it reflects only the links that existed before this card
                            // type was processed.
                            long empId1 = oldCtype.Id;
                            //该员工原来的所有部门信息
                            IList<EmployeeArchiveDepartment> emps = QueryFactory.Repository.Queryable<EmployeeArchiveDepartment>().Where(m => m.EmployeeArchiveId == empId1).ToList();
                            // Each default department of the card type is either added or
                            // promoted. Example: card type 7 defaults to departments 10 and 12,
                            // and the archive is already linked to 12. A new link to 10 is saved
                            // with Default true, and the existing link to 12 is updated to Default
                            // true.
                            foreach (var ctypeDep in ctypeDeps)
                            {
                                //若员工不在员工部门里，新增记录
                                if (!emps.Any(d => d.DepartmenId == ctypeDep.DepartmentId))
                                {
                                    //在自动分录表中添加员工部门信息
                                    EmployeeArchiveDepartment emp = new EmployeeArchiveDepartment();
                                    // The new link belongs to the archive matched for this card
                                    // type, not necessarily the user's default archive.
                                    emp.EmployeeArchiveId = empId1;
                                    emp.DepartmenId = ctypeDep.DepartmentId;
                                    emp.Default = true;
                                    // Save stages the new link; it becomes permanent with the
                                    // SubmitChange at the end of the method.
                                    QueryFactory.Repository.Save(emp);
                                }
                                else//若存在，设置为默认部门
                                {
                                    // A matching link is known to exist here because the Any check
                                    // above failed, so First does not throw.
                                    var emp = emps.First(m => m.DepartmenId == ctypeDep.DepartmentId);
                                    // Only the Default flag is carried by the fresh
                                    // EmployeeArchiveDepartment; the existing link is passed as
                                    // the target of the update.
                                    QueryFactory.Repository.Update(new EmployeeArchiveDepartment().ExtendValue<EmployeeArchiveDepartment>("Default", true), emp);
                                }
                            }
                        }
                    }
                }                
                //根据个人中心
                EmployeeArchive emps0 = user.EmployeeArchives.First(m => m.IsDefault == true);

                //更新手机号
                QueryFactory.Repository.Update<User>(new User().ExtendValue<User>("Mobile", message.Mobile), user);
                //更新办公座机
                QueryFactory.Repository.Update<EmployeeArchive>(new EmployeeArchive().ExtendValue<EmployeeArchive>("OfficeTel", message.OfficeTel), emps0);
            }
           
            else if (message.MessageFlowType == ZALTEVO.MessageFlowType.员工车辆变更)//员工车辆变更
            {
                //根据个人中心
                EmployeeArchive emps = user.EmployeeArchives.First(m => m.IsDefault == true);
                //更新员工车辆使用情况
                QueryFactory.Repository.Update<EmployeeArchive>(new EmployeeArchive().ExtendValue<EmployeeArchive>("CarUsageOption", message.CarUsageOption), emps);
            }

            else if (message.MessageFlowType == ZALTEVO.MessageFlowType.员工岗位变更)//员工岗位变更
            {
                //根据个人中心
                EmployeeArchive emps = user.EmployeeArchives.First(m => m.IsDefault == true);

                // For this request type the target position id travels in CarUsageOption. For
                // example, "42" is written as PostionId. The update goes to the default archive,
                // which the code finds through IsDefault.
                QueryFactory.Repository.Update<EmployeeArchive>(new EmployeeArchive().ExtendValue<EmployeeArchive>("PostionId", message.CarUsageOption), emps);//目的岗位
                // The same string is parsed to look up position 42's Name. First throws if no such
                // position exists, which happens after the PostionId update has already been
                // issued.
                string positionName = (QueryFactory.Repository.Queryable<EmployeePositions>().First(m => m.Id == Convert.ToInt64(message.CarUsageOption))).Name;//获取目的地岗位名字
                // PostName is kept in step with PostionId so the archive stores both the id and
                // the display name.
                QueryFactory.Repository.Update<EmployeeArchive>(new EmployeeArchive().ExtendValue<EmployeeArchive>("PostName", positionName), emps);//更新员工岗位名称
 
                //同时，若岗位不止一个，则将其他老岗位清除
                IList<EmployeeArchive> emps1 = user.EmployeeArchives.Where(m => m.IsDefault == false).ToList();
                // After the default archive has moved to the new position, every non-default
                // archive of the user is deleted, leaving the default one as the only archive.
                foreach (var em in emps1)
                {
                    // Delete is staged per archive and committed with the rest at SubmitChange.
                    QueryFactory.Repository.Delete(em);
                }
            }
  
            else if (message.MessageFlowType == ZALTEVO.MessageFlowType.员工跨业务单元调动)//员工跨业务单元调动
            {
                //根据个人中心
                EmployeeArchive emps = user.EmployeeArchives.First(m => m.IsDefault == true);
                
                //根据目的业务单元，匹配一个岗位，根据岗位修改orgid
                IList<EmployeePositions> ems = QueryFactory.Repository.Queryable<EmployeePositions>().Where(m => m.OrganizationId == Convert.ToInt64(message.CarUsageOption)).ToList();
                // The target business unit id comes from CarUsageOption. It is written to the
                // default archive before a position is chosen.
                QueryFactory.Repository.Update<EmployeeArchive>(new EmployeeArchive().ExtendValue<EmployeeArchive>("OrganizationId", message.CarUsageOption), emps);//目的业务单元
                if(ems!=null){
                    // When the target unit has positions, the first one in the list returned by
                    // the query is used. For example, if unit 5 has positions 20 and 21 and 20
                    // comes first, PostionId becomes 20 and PostName takes 20's name.
                    if (ems.Count > 0)//必须保证目的业务单元有岗位，若有多个，随便选一个替换，否则新增
                    {
                        string emName = ems[0].Name;
                        long emId = ems[0].Id;
                        QueryFactory.Repository.Update<EmployeeArchive>(new EmployeeArchive().ExtendValue<EmployeeArchive>("PostionId", emId), emps);//目的岗位
                        QueryFactory.Repository.Update<EmployeeArchive>(new EmployeeArchive().ExtendValue<EmployeeArchive>("PostName", emName), emps);//目的岗位名称
                    }
                }
                // This branch runs when the target unit has no positions. A new position named
                // from OpinionText is saved under the target unit. The archive then takes
                // PostionId from PersonOption1 and PostName from the existing position with that
                // id.
                if (ems.Count == 0)
                {//添加新岗位
                    EmployeePositions em = new EmployeePositions();
                    em.Name = message.OpinionText;//岗位名

                    em.OrganizationId = Convert.ToInt64(message.CarUsageOption);
                    // The new position is saved, but its id is not read back here; the replacement
                    // below uses PersonOption1.
                    QueryFactory.Repository.Save(em);
                    //替换
                    //获取岗位名字
                    string emName0 = QueryFactory.Repository.Queryable<EmployeePositions>().First(m => m.Id == message.PersonOption1).Name;
                    QueryFactory.Repository.Update<EmployeeArchive>(new EmployeeArchive().ExtendValue<EmployeeArchive>("PostionId", message.PersonOption1), emps);//目的岗位
                    QueryFactory.Repository.Update<EmployeeArchive>(new EmployeeArchive().ExtendValue<EmployeeArchive>("PostName", emName0), emps);//目的岗位名称
   
                }
            }
            else if (message.MessageFlowType == ZALTEVO.MessageFlowType.员工个人数据变更)//员工个人数据变更
            {
                //根据IdCard
                EmployeeEducation ew = user.EmployeeEducations.First(m => m.IsDefault == true);
                //人事 - 员工档案 - 学历信息中的字段
                //入学时间
                if (message.StaffAppoint1 != null)
                {
                     // Every education field is guarded by a null check, so a request that fills
                     // only some fields changes only those and leaves the rest of the default
                     // education record as it was.
                     QueryFactory.Repository.Update<EmployeeEducation>(new EmployeeEducation().ExtendValue<EmployeeEducation>("JoinSchoolTime", message.StaffAppoint1), ew);                 
                }
                //毕业时间
                if (message.StaffAppoint2 != null)
                {
                    QueryFactory.Repository.Update<EmployeeEducation>(new EmployeeEducation().ExtendValue<EmployeeEducation>("GraduationTime", message.StaffAppoint2), ew);
                }
                //受教育程度                
                if (message.PersonOption != null)
                {
                    QueryFactory.Repository.Update<EmployeeEducation>(new EmployeeEducation().ExtendValue<EmployeeEducation>("EducationBackgroundTypeId", message.PersonOption), ew);
                }
                //毕业院校                
                if (message.OpinionList != null)
                {
                    // OpinionList holds a University id. Its TypeName is looked up so that the
                    // record stores both UniversityId and the school name in GraduatefromSchool.
                    string school = QueryFactory.Repository.Queryable<University>().First(m => m.Id == message.OpinionList).TypeName;
                    QueryFactory.Repository.Update<EmployeeEducation>(new EmployeeEducation().ExtendValue<EmployeeEducation>("UniversityId", message.OpinionList), ew);
                    QueryFactory.Repository.Update<EmployeeEducation>(new EmployeeEducation().ExtendValue<EmployeeEducation>("GraduatefromSchool", school), ew);

                }
                //学位   
                if (message.EMail != null)
                {
                    // EMail carries a degree type id in this request type.
                    QueryFactory.Repository.Update<EmployeeEducation>(new EmployeeEducation().ExtendValue<EmployeeEducation>("DegreeTypeId", message.EMail), ew);
                }
                // When CarUsageOption is present, its DegreeTypeId update is issued after the
                // EMail one, together with the matching DegreeType name. First throws if the id is
                // unknown.
                if (message.CarUsageOption != null)
                {
                    string degreeType = QueryFactory.Repository.Queryable<DegreeType>().First(m => m.Id == Convert.ToInt64(message.CarUsageOption)).TypeName;
                    QueryFactory.Repository.Update<EmployeeEducation>(new EmployeeEducation().ExtendValue<EmployeeEducation>("DegreeTypeId", message.CarUsageOption), ew);
                    QueryFactory.Repository.Update<EmployeeEducation>(new EmployeeEducation().ExtendValue<EmployeeEducation>("DegreeType", degreeType), ew);
                }
 
                //人事 - 员工档案 - 联系方式中的字段
                //qq
                if (message.PersonOption1 != null)
                {
                    // Request fields are reused under other names for this type: PersonOption1
                    // carries the QQ number and OpinionText carries WeChat.
                    user.QQ = message.PersonOption1;
                }
                //微信
                if (message.OpinionText != null)
                {
                    user.WeChat = message.OpinionText;
                }
                //邮政编码
                if (message.PersonIdCode != null)
                {
                    // Contact mapping from request fields to archive fields: PersonIdCode to
                    // ZipCode, EMail1 to Address, PersonBank to TelePhone, PersonAccount to
                    // Mobile1, Overtimereason, CarUsageReason and CarNumber to the relative's
                    // name, relation and phone, StaffCode, CarType and ArriveTime to the emergency
                    // contact's name, relation and phone.
                    user.ExtendValue<EmployeeArchive>(c => c.ZipCode, message.PersonIdCode);
                }
                //常用地址
                if (message.EMail1 != null)
                {
                    user.ExtendValue<EmployeeArchive>(c => c.Address, message.EMail1);
                }
                //家庭电话
                if (message.PersonBank != null)
                {
                    user.ExtendValue<EmployeeArchive>(c => c.TelePhone, message.PersonBank);
                }
                //备用号码
                if (message.PersonAccount != null)
                {
                    user.ExtendValue<EmployeeArchive>(c => c.Mobile1, message.PersonAccount);
                }
                //亲人姓名
                if (message.Overtimereason != null)
                {
                    user.ExtendValue<EmployeeArchive>(c => c.RelatedPerson, message.Overtimereason);
                }
                //与本人关系
                if (message.CarUsageReason != null)
                {
                    user.ExtendValue<EmployeeArchive>(c => c.RelatedPersonThanRelation, message.CarUsageReason);
                }
                //联系电话
                if (message.CarNumber != null)
                {
                    user.ExtendValue<EmployeeArchive>(c => c.RelatedPersonMobile, message.CarNumber);
                }
                //紧急联系人
                if (message.StaffCode != null)
                {
                    user.ExtendValue<EmployeeArchive>(c => c.EmergencyName, message.StaffCode);
                }
                //与本人关系
                if (message.CarType != null)
                {
                    user.ExtendValue<EmployeeArchive>(c => c.EmergencyNameThanRelation, message.CarType);
                }
                //联系电话
                if (message.ArriveTime != null)
                {
                    user.ExtendValue<EmployeeArchive>(c => c.EmergencyNameMobile, message.ArriveTime);
                }
                //手机号
                if (message.Mobile != null)
                {
                    // Mobile goes to the archive's Mobile field here, whereas the 个人信息变更请求 branch
                    // sends it through an Update on the User.
                    user.ExtendValue<EmployeeArchive>(c => c.Mobile, message.Mobile);
                }

                //人事 - 员工档案 - 证件信息中的字段
                if (message.ApplyReason != null)//身份证号
                {
                    // Certificate mapping: ApplyReason fills IdCard, PersonBirthAddress fills
                    // BirthPlace, PersonBirthDate fills Birthday, Nation fills Nation and
                    // CarNumberPlate fills CarLicense.
                    user.ExtendValue<EmployeeArchive>(c => c.IdCard, message.ApplyReason);
                }
                if (message.PersonBirthAddress != null)
                {
                    user.ExtendValue<EmployeeArchive>(c => c.BirthPlace, message.PersonBirthAddress);
                }
                if (message.PersonBirthDate != null)
                {
                    user.ExtendValue<EmployeeArchive>(c => c.Birthday, message.PersonBirthDate);
                }
                if (message.Nation != null)
                {
                    user.ExtendValue<EmployeeArchive>(c => c.Nation, message.Nation);
                }

                if (message.CarNumberPlate != null)
                {
                    user.ExtendValue<EmployeeArchive>(c => c.CarLicense, message.CarNumberPlate);
                }
                //四种证件
                if (message.CBidcard != null)
                {
                    // The four certificate objects attached to the request are saved as their own
                    // entities when present, rather than copied field by field.
                    QueryFactory.Repository.Save(message.CBidcard);
                }
                if (message.CBpermit != null)
                {
                    QueryFactory.Repository.Save(message.CBpermit);
                }
                if (message.CBtaxi != null)
                {
                    QueryFactory.Repository.Save(message.CBtaxi);
                }
                if (message.CBdriving != null)
                {
                    QueryFactory.Repository.Save(message.CBdriving);
                }

                //血型
                if (message.BloodType != null)
                {
                    // The remaining personal fields, from BloodType through SocialSecurityAccount,
                    // share their names with the archive fields they fill, and each is written
                    // only when non-null.
                    user.ExtendValue<EmployeeArchive>(c => c.BloodType, message.BloodType);
                }
                //特长爱好
                if (message.SpecialHobbies != null)
                {
                    user.ExtendValue<EmployeeArchive>(c => c.SpecialHobbies, message.SpecialHobbies);
                }
                //特长证书
                if (message.SpecialCertificates != null)
                {
                    user.ExtendValue<EmployeeArchive>(c => c.SpecialCertificates, message.SpecialCertificates);
                }
                //健康状况
                if (message.Health != null)
                {
                    user.ExtendValue<EmployeeArchive>(c => c.Health, message.Health);
                }
                //身高体重
                if (message.HeightWeight != null)
                {
                    user.ExtendValue<EmployeeArchive>(c => c.HeightWeight, message.HeightWeight);
                }
                //工作服鞋号
                if (message.WorkWear != null)
                {
                    user.ExtendValue<EmployeeArchive>(c => c.WorkWear, message.WorkWear);
                }
                //既往病史
                if (message.MedicalHistory != null)
                {
                    user.ExtendValue<EmployeeArchive>(c => c.MedicalHistory, message.MedicalHistory);
                }
                //手术记录
                if (message.OperativeRecord != null)
                {
                    user.ExtendValue<EmployeeArchive>(c => c.OperativeRecord, message.OperativeRecord);
                }
                //保险记录
                if (message.Insurance != null)
                {
                    user.ExtendValue<EmployeeArchive>(c => c.Insurance, message.Insurance);
                }
                //体检记录
                if (message.MedicalRecord != null)
                {
                    user.ExtendValue<EmployeeArchive>(c => c.MedicalRecord, message.MedicalRecord);
                }
                //散打证书
                if (message.SanDaCertificates != null)
                {
                    user.ExtendValue<EmployeeArchive>(c => c.SanDaCertificates, message.SanDaCertificates);
                }
                //从业记录
                if (message.ServiceRecords != null)
                {
                    user.ExtendValue<EmployeeArchive>(c => c.ServiceRecords, message.ServiceRecords);
                }
                //社保开户信息
                if (message.SocialSecurityAccount != null)
                {
                    user.ExtendValue<EmployeeArchive>(c => c.SocialSecurityAccount, message.SocialSecurityAccount);
                }

            }
            else if (message.MessageFlowType == ZALTEVO.MessageFlowType.修改员工薪资信息)//修改工资卡
            {
                // The bank name travels in CarUsageOption and the account number in
                // CarUsageReason. Neither is null-checked, so both are written as received.
                user.ExtendValue<EmployeeArchive>(c => c.AccountBankName, message.CarUsageOption);
                user.ExtendValue<EmployeeArchive>(c => c.AccountNumber, message.CarUsageReason);
            }


            //更新messageflow状态为“已处理”
            message.state = 2;

            // state is set both on the loaded object and through Update with a fresh MessageFlow
            // carrying state 2. SendToReminder reads message.state, so it must be 2 before the
            // calls below.
            QueryFactory.Repository.Update<MessageFlow>(new MessageFlow().ExtendValue<MessageFlow>("state", 2), message);
            //排除报销审核的专门人员
            message.remark = "其他";
            // remark only decides whether the expense reviewers are also notified: "费用员工" for
            // 报销审核, "其他" for everything else.
            if (message.MessageFlowType == ZALTEVO.MessageFlowType.报销审核)
            {
                message.remark = "费用员工";
            }
            // The requester is always notified, using the same empId taken from AddBy at the
            // start.
            List<long> uids = new List<long>();
            uids.Add(empId);
            //信息传递
            SendToReminder(message, uids);//提醒员工
            if (message.remark == "费用员工")
            {
                // For 报销审核 a second round of reminders goes to every user holding the role named
                // "费用审核".
                SendToReminder(message, CommonUtil.getEMSByType("费用审核"));
            }
            // SubmitChange runs once, after all of this method's Update, Save and Delete calls and
            // the reminder saves in SendToReminder.
            QueryFactory.Repository.SubmitChange();
            

            // The response does not report which branch ran; success is true whenever no exception
            // was thrown above.
            return Json(new { success = true, message = "更新信息成功" }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 提醒已经通知到的员工
        /// </summary>
        /// <param name="d"></param>
        /// <param name="uids"></param>
        private void SendToReminder(MessageFlow d, List<Int64> uids)
        {
            // One Reminder object is built and reused for every recipient; only AcceptBy changes
            // between the Save calls in the loop below.
            var reminder = new Reminder();
            reminder.Title = d.MessageFlowType;
            // State 3 gives the "not passed" text and any other state gives the "passed" text, so
            // the message must already carry its final state when this runs.
            reminder.Content = d.state == 3 ? "您的申请未通过，点击查看详细信息" : "您的申请已通过，点击查看详细信息";
            reminder.IsUrgent = false;
            reminder.ReferenceID = d.Id;
            reminder.Type = ZALTEVO.ReminderType.TravelNotify;//代表提醒
            // Entry is the current "controller/action", for example "Sys/UpdateByMessage", or null
            // when RouteData is null.
            reminder.Entry = this.CurrentTransact;//入口权限

            reminder.AddDate = System.DateTime.Now;
            

            // The six request types compared below all lead to "Users/Users".
            string messageFlowType1 = ZALTEVO.MessageFlowType.个人信息变更请求;
            string messageFlowType2 = ZALTEVO.MessageFlowType.员工个人数据变更;
            string messageFlowType3 = ZALTEVO.MessageFlowType.员工岗位变更;
            string messageFlowType4 = ZALTEVO.MessageFlowType.员工跨业务单元调动;
            string messageFlowType5 = ZALTEVO.MessageFlowType.员工车辆变更;
            string messageFlowType6 = ZALTEVO.MessageFlowType.修改员工薪资信息;

            // Reminder.Title holds the MessageFlowType string, so plain string equality selects
            // the entry page.
            if (reminder.Title == messageFlowType1)
            {
                reminder.EntryUrl = "Users/Users";
            }
            else if (reminder.Title == messageFlowType2)
            {
                reminder.EntryUrl = "Users/Users";
            }
            else if (reminder.Title == messageFlowType3)
            {
                reminder.EntryUrl = "Users/Users";
            }
            else if (reminder.Title == messageFlowType4)
            {
                reminder.EntryUrl = "Users/Users";
            }
            else if (reminder.Title == messageFlowType5)
            {
                reminder.EntryUrl = "Users/Users";
            }
            else if (reminder.Title == messageFlowType6)
            {
                reminder.EntryUrl = "Users/Users";
            }
            else//报销审核替换此字段
            {
                // 报销审核 and any type not listed above fall through to "Travel/TravelNotify".
                reminder.EntryUrl = "Travel/TravelNotify";
            }


            //WebSocket
            Reminder[] reminders = new Reminder[] { };
            // Each recipient id gets a Save and a push. For uids [5, 9], AcceptBy is set to 5,
            // saved and pushed, then set to 9, saved and pushed.
            foreach (var m in uids)
            {

                reminder.AcceptBy = m;
                QueryFactory.Repository.Save(reminder);
                // The push payload is always a one-element array, so clients receive the same JSON
                // shape as a list of reminders.
                reminders = new Reminder[] { reminder };
                // The serialized reminder is queued in NotifyUsers under the recipient's user id.
                NotifyUsers.Notify(m, JsonConvert.SerializeObject(reminders));

            }

        }

        /// <summary>
        /// 根据员工请求拒绝
        /// </summary>
        /// <param name="iDs"></param>
        /// <returns></returns>
        public JsonResult FailByMessage(String iDs)
        {
            // Rejection path: the request is set to state 3 through Update, only the requester is
            // notified, and SubmitChange commits.
            long Id = Convert.ToInt64(iDs);
            MessageFlow message = QueryFactory.Repository.Queryable<MessageFlow>().Where(m => m.Id == Id).FirstOrDefault();
            // Unlike UpdateByMessage, state 3 is passed only through the fresh MessageFlow given
            // to Update; message.state is not assigned directly before SendToReminder reads it.
            QueryFactory.Repository.Update<MessageFlow>(new MessageFlow().ExtendValue<MessageFlow>("state", 3), message);
                       
            List<long> uids = new List<long>();
            // The requester is the only recipient, even for 报销审核 requests.
            uids.Add(message.AddBy.Id);
            //信息传递
            SendToReminder(message, uids);//提醒员工       
            // The single commit covers the state change and the saved reminder.
            QueryFactory.Repository.SubmitChange();
            return Json(new { success = true, message = "拒绝请求成功" }, JsonRequestBehavior.AllowGet);
        }

        #endregion


        /// <summary>
        /// 管理员查看消息列表
        /// </summary>
        /// <returns></returns>
        public JsonResult GetMessageFlows1()
        {
            //每次（刷新进入管理员消息页面时执行，考虑可以设置为定时任务（每天凌晨执行）
            IList<MessageFlow> MessageFlows = QueryFactory.Repository.Queryable<MessageFlow>().ToList();
            // Builds the ids of requesters who still have an archive. Each flow's AddBy.Id is
            // checked against EmployeeArchive twice, once in Where and once in Select, and an id
            // appears once per flow, so duplicates are expected.
            IList<long> userIds = MessageFlows.Where(m => QueryFactory.Repository.Queryable<EmployeeArchive>().FirstOrDefault(e => e.Id == m.AddBy.Id) != null)
                              .Select(d => QueryFactory.Repository.Queryable<EmployeeArchive>().FirstOrDefault(e => e.Id == d.AddBy.Id).Id).ToList();
            //检查是否有发消息的用户已经离        
            foreach (var d in MessageFlows)
            {
                // A flow whose requester has no archive is set to state 1 whatever its current
                // state, including flows already approved or rejected.
                if (!userIds.Contains(d.AddBy.Id))//只有先发消息的用户已经离职，才设置state = 1
                {
                    QueryFactory.Repository.Update<MessageFlow>(new MessageFlow().ExtendValue<MessageFlow>("state", 1), d);
                }

            }
            // The state 1 updates are committed before pending flows are read again, so the reload
            // below reflects them.
            QueryFactory.Repository.SubmitChange();
            // Only state 0 flows remain pending after the pass above.
            IList<MessageFlow> MessageFlows1 = QueryFactory.Repository.Queryable<MessageFlow>().Where(m => m.state == 0).ToList();//更新后可查状态未1的
                       
            // a holds the pending flows whose requester resolves to an archive, each flow once,
            // because distinct requester ids are joined back to the pending flows. b holds every
            // other flow. For example, pending P1 and P2 from employee 5 plus D1 in state 2 give a
            // = [P1, P2] and b = [D1].
            IList<MessageFlow> MessageFlows2 = QueryFactory.Repository.Queryable<MessageFlow>().ToList();
            //获取待处理
            IList<MessageFlow> a = MessageFlows1.Where(m => m.AddBy != null)
                             .Select(d => QueryFactory.Repository.Queryable<EmployeeArchive>().FirstOrDefault(e => e.Id == d.AddBy.Id).Id
                             ).Distinct().Join(MessageFlows1, h => h, d => d.AddBy.Id, (h, d) => d).ToList();
            //已处理
            IList<MessageFlow> b = MessageFlows2.Except(a).ToList();
            // toBeDealtMessageFlows feeds the pending list and AlreadyMessageFlows the handled
            // list.
            return Json(new { success = true,
                toBeDealtMessageFlows = a,
                AlreadyMessageFlows = b
            },
                    JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 管理员查看消息列表
        /// </summary>
        /// <returns></returns>
        public JsonResult GetMessageFlows()
        {
            //让更新后的message与当前存在的员工匹配
            IList<MessageFlow> messageFlows2 = QueryFactory.Repository.Queryable<MessageFlow>().Where(m => m.state == 0 && QueryFactory.Repository.Queryable<EmployeeArchive>().Any(e => e.Id == m.AddBy.Id)).ToList();

            // Starts from state 0 flows whose requester has an archive. Mapping to requester ids,
            // applying Distinct, and joining back to the same flows lists each flow once. For
            // example, employee 5 with flows 1 and 2 gives ids [5, 5], then [5], then flows [1,
            // 2].
            IList<MessageFlow> toBeDealtMessageFlows = messageFlows2.Where(m => m.AddBy != null)
                             .Select(d => QueryFactory.Repository.Queryable<EmployeeArchive>().FirstOrDefault(e => e.Id == d.AddBy.Id).Id
                             ).Distinct().Join(messageFlows2, h => h, d => d.AddBy.Id, (h, d) => d).ToList();

            //对更新前message与现存员工对比
            IList<MessageFlow> messageFlows3 = QueryFactory.Repository.Queryable<MessageFlow>().Where(m => m.state == 0 && QueryFactory.Repository.Queryable<EmployeeArchive>().SingleOrDefault(e => e.Id == m.AddBy.Id) == null).ToList();
            // Handled means state 2 or 3, plus pending flows whose requester has no archive. State
            // 1 flows, which GetMessageFlows1 produces, appear in neither list returned here.
            IList<MessageFlow> messageFlows4 = QueryFactory.Repository.Queryable<MessageFlow>().Where(m => m.state == 2 || m.state == 3).ToList();

            //已处理
            IList<MessageFlow> AlreadyMessageFlows = messageFlows4.Concat(messageFlows3).ToList();

            // Unlike GetMessageFlows1, this method only reads and never changes any state.
            return Json(new
            {
                success = true,
                toBeDealtMessageFlows = toBeDealtMessageFlows,
                AlreadyMessageFlows = AlreadyMessageFlows
            },
                    JsonRequestBehavior.AllowGet);
        }



        /// <summary>
        ///  获取消息员工的基本信息
        /// </summary>
        /// <returns></returns>

        public  JsonResult getEmployeeInfo(String iDs)
        {
            // Returns the requester's picture, name and organization name for display next to a
            // request.
            long Id = Convert.ToInt64(iDs);
            MessageFlow message = QueryFactory.Repository.Queryable<MessageFlow>().Where(m => m.Id == Id).FirstOrDefault();
            long empId = message.AddBy.Id;
            User user = QueryFactory.Repository.Queryable<User>().Where(m => m.Id == empId).FirstOrDefault();

            // A request whose AddBy id matches no User gets success = false.
            if (user != null)
            {
                // Picture and Name are read from the EmployeeArchive values reached through
                // user.ExtendValue.
                string picture = user.ExtendValue<EmployeeArchive, string>(c=>c.Picture);//员工的头像
                string name = user.ExtendValue<EmployeeArchive, string>(c=>c.Name);//员工的姓名
                // The organization is the Group whose Id equals the archive's OrganizationId. The
                // Name is read from the FirstOrDefault result without a null check.
                string orgNmame = QueryFactory.Repository.Queryable<Group>().Where(m => m.Id == user.ExtendValue<EmployeeArchive, long?>(c => c.OrganizationId)).FirstOrDefault().Name;//员工的部门
                // The JSON keys do not match their contents: orgId carries the picture, orgName
                // the employee's name and orgNmame the organization name. Clients read these exact
                // keys.
                return Json(new { success = true, message = "员工信息！", orgId = picture, orgName = name, orgNmame = orgNmame }, JsonRequestBehavior.AllowGet);
            }
            else
            {
                return Json(new { success = false, message = "无员工信息" }, JsonRequestBehavior.AllowGet);
            }
        }


        /// <summary>
        /// 获取业务单元下所有岗位
        /// 
        /// </summary>
        /// <returns></returns>
        public JsonResult GetAllPosition(String iDs)//OrgId
        {
            // iDs is a business unit id. Only positions in that unit not marked IsDisabled are
            // returned.
            long OrgId = Convert.ToInt64(iDs);
            //根据业务单元ID查找对应岗位,（使用user.defaultemployee中的orgId关联的业务单元下的岗位）
            List<EmployeePositions> positions = QueryFactory.Repository.Queryable<EmployeePositions>().Where(ea => ea.OrganizationId == OrgId && !ea.IsDisabled).ToList();
            return Json(new { success = true, positions = positions }, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// 获取业务单元下所有用户
        /// 
        /// </summary>
        /// <returns></returns>
        public JsonResult GetAllUser(String iDs)//OrgId
        {
            // Returns every User whose OrganizationId equals the given unit. No disabled filter is
            // applied here.
            long OrgId = Convert.ToInt64(iDs);
            //根据业务单元ID查找对应用户
            List<User> users = QueryFactory.Repository.Queryable<User>().Where(ea => ea.OrganizationId == OrgId).ToList();
            return Json(new { success = true, users = users }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 获取所有岗位
        /// 
        /// </summary>
        /// <returns></returns>
        public JsonResult GetAllPosition1()
        {
            // Returns every position, including disabled ones, unlike GetAllPosition.
            List<EmployeePositions> positions = QueryFactory.Repository.Queryable<EmployeePositions>().ToList();
            return Json(new { success = true, positions = positions }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>应用的查询工厂（NRepository/Repository）</summary>
        protected MELVABEX.Utils.ICBCRMQueryFactory QueryFactory
        {
            // The factory is fetched from MELVABEXAppContext on first access and cached in
            // queryFactory, so one controller instance uses one factory for all its queries.
            get { return queryFactory ?? (queryFactory = MELVABEX.Utils.MELVABEXAppContext.GetQueryFactory()); }
        }
        /// <summary>
        /// Backing field for QueryFactory; null until the getter first runs.
        /// </summary>
        private MELVABEX.Utils.ICBCRMQueryFactory queryFactory;

        /// <summary>当前入口（控制器/动作）</summary>
        protected string CurrentTransact
        {
            // Builds "controller/action" from the route, for example "Sys/FailByMessage".
            // SendToReminder stores it as the reminder's Entry.
            get { return RouteData == null ? null : RouteData.Values["controller"] + "/" + RouteData.Values["action"]; }
        }
    }

    /// <summary>消息流、提醒的类型</summary>
    public static class ZALTEVO
    {
        /// <summary>
        /// Each constant's value is the same text as its name. MessageFlow.MessageFlowType and
        /// Reminder.Title are compared against these strings with ordinary equality.
        /// </summary>
        public static class MessageFlowType
        {
            public const string 个人信息变更请求 = "个人信息变更请求";
            public const string 员工个人数据变更 = "员工个人数据变更";
            public const string 员工岗位变更 = "员工岗位变更";
            public const string 员工跨业务单元调动 = "员工跨业务单元调动";
            public const string 员工车辆变更 = "员工车辆变更";
            public const string 修改员工薪资信息 = "修改员工薪资信息";
            public const string 报销审核 = "报销审核";
        }

        /// <summary>
        /// Only TravelNotify is defined; SendToReminder uses it for every reminder regardless of
        /// request type.
        /// </summary>
        public static class ReminderType
        {
            public const string TravelNotify = "TravelNotify";
        }
    }

    /// <summary>
    /// Role lookup used for extra recipients of 报销审核 approvals.
    /// </summary>
    public static class CommonUtil
    {
        /// <summary>某角色（按角色名）下的全部用户</summary>
        public static List<long> getEMSByType(string type)
        {
            // Returns the id of every user holding at least one role whose Name matches exactly,
            // or an empty list when there is none. It uses its own factory from MELVABEXAppContext
            // and that factory's NRepository, not the controller's QueryFactory.
            return MELVABEX.Utils.MELVABEXAppContext.GetQueryFactory().NRepository.Queryable<User>()
                .Where(u => u.Roles.Any(r => r.Name == type)).Select(u => u.Id).ToList();
        }
    }

    /// <summary>给在线用户推送的消息：按用户排队，客户端取走</summary>
    public static class NotifyUsers
    {
        /// <summary>
        /// One queue per user id, held in a static dictionary, so messages from every request in
        /// the process accumulate in the same queue.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<long, System.Collections.Concurrent.ConcurrentQueue<string>> queues =
            new System.Collections.Concurrent.ConcurrentDictionary<long, System.Collections.Concurrent.ConcurrentQueue<string>>();

        public static void Notify(long userId, string message)
        {
            // GetOrAdd creates a queue the first time a user id is seen. Under concurrent first
            // calls the factory may run more than once, but only one queue is stored and used for
            // that user.
            queues.GetOrAdd(userId, k => new System.Collections.Concurrent.ConcurrentQueue<string>()).Enqueue(message);
        }

    }
}
