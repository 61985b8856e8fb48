/*
 * Handles requests for student fee plans, student information confirmation, attachment listing,
 * and applications to remove or cancel write-off records. Most saving actions follow one pattern.
 * They read a JSON "entity" from the request and parse it with CreateEntityFromJson, while an
 * OnParseProp handler copies chosen properties into local variables. When the captured id is 0
 * they save a new entity; otherwise they load the stored one and update it. Many actions depend on
 * the student id held in Session and on the staff identity in CurrentSession, and they persist
 * through managers created by WebUtils.CreateMgr, calling FlushSession where a later step needs
 * the written rows. Every action answers with a JSON object that has a Success flag and data
 * shaped by IXDERAEntityInfo.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.Core;
using Brivenex.QDF.LinqToHqlProvider;
using Ionic.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NHibernate.Linq;
using NPOI.XWPF.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using FileStream = System.IO.FileStream;
using NPOI.XSSF.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using System.Management;

namespace MELVABEX.Controllers
{
    public partial class FinancialAffairsController : BaseController
    {
        #region 收费项
        /// <summary>
        /// 保存计划缴费
        /// </summary>
        /// <returns></returns>
        public JsonResult SavePlanOfPay()
        {
            #region 解析

            // Set by the "id" property. A value of 0 creates a new plan from the parsed entity;
            // any other value loads the stored plan and updates only its receipts and abnormal
            // notes.
            long id = 0;
            string item = "",
                       which = "",
                       amounts = "",
                       shouldedDate = "",
                       finishPropotion = "",
                       sprinciple = "",
                       receiptNo = "",
                       receiptTitle = "",
                       payServiceId = "0",
                       tellphone = "",
                       email = "",
                       opinion = "";

            // Filled from the comma-separated "notes" property. It stays null when the request has
            // no such property, and then the note-handling block below is skipped.
            string[] notes = null;
            // The session must already hold a student id, because ToString is called on the stored
            // value directly.
            var studentId = Session[Constant.SESSION_KEY_STUDENT_ID].ToString();
            // Collects receipts from two properties: "receipt" adds a newly built receipt, and
            // "dataid" adds receipts that carry only an Id and receipt numbers. Which later branch
            // reads them depends on whether id is 0.
            var receipts = new List<Receipt>();
            // These handlers are attached to the SysActionResult that CreateEntityFromJson passes
            // in, so they run for each property and entity while the JSON is parsed.
            Action<SysActionResult> dct = ret =>
            {
                ret.OnParseProp += (sender, args) =>
                {
                    // When this stays true, the value is still written onto the entity after the
                    // switch and marked Handled. Only the "receipt" case turns it off, so its
                    // amount is never set as an entity property.
                    bool autoSetPropVal = true;
                    // Names are lower-cased before matching, so "ShouldDate" and "shoulddate"
                    // reach the same case.
                    switch (args.PropName.ToLower())
                    {
                        // long.Parse throws on an empty or non-numeric id, which aborts the whole
                        // save.
                        case "id": id = long.Parse(args.Val.ToString()); break;
                        case "item": item = args.Val.ToString(); break;
                        case "which": which = args.Val.ToString(); break;
                        case "amounts": amounts = args.Val.ToString(); break;
                        case "shoulddate": shouldedDate = args.Val.ToString(); break;
                        case "finishpropotion": finishPropotion = args.Val.ToString(); break;
                        case "principle": sprinciple = args.Val.ToString(); break;
                        case "receiptno": receiptNo = args.Val.ToString(); break;
                        case "receipttitle": receiptTitle = args.Val.ToString(); break;
                        case "payserviceid": payServiceId = args.Val.ToString(); break;
                        case "telphone": tellphone = args.Val.ToString(); break;
                        case "email": email = args.Val.ToString(); break;
                        // The period mapping goes to SavePeroidReflect. Because autoSetPropVal
                        // stays true, the raw value is also set on the entity afterwards.
                        case "peroidreflect": SavePeroidReflect(args); break;//分期缴费
                        // A value of "12,15" gives the array ["12","15"]. Each element is later
                        // passed to long.Parse, so empty segments such as "12," would throw there.
                        case "notes": notes = args.Val.ToString().Split(','); break;
                        case "opinion": opinion = args.Val.ToString(); break;
                        case "receipt":
                            {
                                var recId = 0;
                                // A number is requested from CreateSysEngNo before the empty
                                // check, so this runs for every "receipt" property, including
                                // empty ones.
                                var number = QDF.Service.CreateSysEngNo("receiptNumber");
                                if (args.Val.ToString() != "")
                                {
                                    var receipt = new Receipt();
                                    receipt.Id = recId;
                                    receipt.PlanOfPayType = 3;
                                    receipt.StudentId = studentId;
                                    // The value must be a decimal string such as "150.50", or
                                    // decimal.Parse throws.
                                    receipt.Amounts = decimal.Parse(args.Val.ToString());
                                    receipt.ChargeDate = DateTime.Now;
                                    // Expiry is one calendar month after the charge time; for
                                    // example, a charge on the 10th expires on the 10th of the
                                    // next month.
                                    receipt.ExpireDate = DateTime.Now.AddMonths(1);
                                    receipt.ChargeWho = CurrentSession.StaffId;
                                    receipt.ReceiptNo = number.Code;
                                    receipt.ChargeState = 8;
                                    receipts.Add(receipt);
                                }
                                autoSetPropVal = false;
                                break;
                            }
                        // Expects an array such as [{"Id":5,"no":["A1","A2"]}], which yields a
                        // Receipt with Id 5 and two ReceiptDetail entries numbered A1 and A2. No
                        // other receipt fields are filled here.
                        case "dataid"://详细分步内容
                            {
                                // The direct cast throws if the value is a JSON object or scalar
                                // rather than an array.
                                var jarr = (JArray)JsonConvert.DeserializeObject(args.Val.ToString());
                                foreach (JObject obj in jarr)
                                {
                                    var rec = new Receipt();
                                    long recId = Convert.ToInt64(obj["Id"]);
                                    rec.ReceiptDetail = new List<ReceiptDetail>();
                                    foreach (var no in obj["no"])
                                    {
                                        var reDetail = new ReceiptDetail();
                                        reDetail.ReceiptNumber = no.ToString();
                                        rec.ReceiptDetail.Add(reDetail);
                                    }
                                    rec.Id = recId;
                                    receipts.Add(rec);
                                }
                                break;
                            }
                    }
                    // Shared fallback that assigns the property for every case that did not turn
                    // autoSetPropVal off, including those that only captured a local copy.
                    if (autoSetPropVal)
                    {
                        SetPropVal(args.Entity, args.PropName, args.Val);
                        args.Handled = true;
                    }
                };
                // For a DictionaryData object, the "type" property is removed and added again as a
                // string token with the same text. This moves it to the end of the object's
                // properties before the entity is built.
                ret.OnParseEntity += (sender, args) =>
                {
                    string dicType = "";
                    if ((string)args.JObject["_type"] ==
                        typeof(DictionaryData).FullName)
                    {
                        dicType = args.JObject["type"].ToString();
                        args.JObject.Remove("type");
                        args.JObject.Add("type", (JToken)dicType);
                    }
                };
            };
            // The entity comes from the posted form field "entity", not the query string.
            string json = Request.Form["entity"];
            var entity = CreateEntityFromJson(json, dct);

            #endregion

            var plansOfPayMgr = WebUtils.CreateMgr<PlanOfPayMgr>(Session);
            PlanOfPay planOfPay = null;
            if (id == 0)
            {
                // The as-cast gives null if the JSON describes another type. In that case nothing
                // is saved and the response carries a null entity.
                planOfPay = entity as PlanOfPay;
                if (planOfPay != null)
                {
                    planOfPay.StudentId = Convert.ToInt64(studentId);
                    planOfPay.CreateDate = DateTime.Now;
                    planOfPay.CreateOpId = CurrentSession.OperatorId;
                    SetOptime(planOfPay, DateTimeUtils.Now, QDF.Service.BelongToSite);
                    // Each receipt number is looked up among Receipts. A matching receipt is
                    // attached to the new plan and given the plan's StudentId as PayName; numbers
                    // with no match are ignored.
                    if (receipts.Count > 0)
                    {
                        foreach (var receipt in receipts)
                        {
                            foreach (var notedetail in receipt.ReceiptDetail)
                            {
                                // FirstOrDefault takes the first receipt with that number, so a
                                // duplicate number attaches only one receipt.
                                var unusedReceipt = Receipts.FirstOrDefault(u => u.ReceiptNumber == notedetail.ReceiptNumber);
                                if (unusedReceipt != null)
                                {
                                    planOfPay.Receipt.Add(unusedReceipt);
                                    unusedReceipt.PayName = (long)planOfPay.StudentId;
                                }
                            }
                        }

                    }
                    // The flush writes the new plan and its attached receipts before the response
                    // is built.
                    plansOfPayMgr.SaveNew(planOfPay);
                    FlushSession();
                }
            }
            else
            {
                // If no plan has this id, nothing is updated and the response entity is null.
                planOfPay = plansOfPayMgr.Get(id);
                if (planOfPay != null)
                {
                    if (receipts.Count > 0)
                    {
                        // Each parsed receipt is matched by Id with a stored one. Its values are
                        // copied over with Copy, then saved and flushed one at a time.
                        var recmgr = WebUtils.CreateMgr<ReceiptMgr>(Session);
                        foreach (var rece in receipts)
                        {
                            var receipt = recmgr.Get(rece.Id);

                            Copy<Receipt>(rece, receipt);
                            recmgr.SaveUpdate(receipt);
                            FlushSession();
                        }
                    }

                    // Each listed note is handled once. Notes whose Opinion is already set are
                    // skipped, so sending the same ids again changes nothing.
                    if (notes != null)
                    {
                        var notesmgr = WebUtils.CreateMgr<AbnormalNotesMgr>(Session);
                        var notesqumgr = WebUtils.CreateMgr<AbNormalQuestionTypeMgr>(Session);
                        for (int i = 0; i < notes.Length; i++)
                        {
                            var note = notesmgr.Get(long.Parse(notes[i]));
                            if (note.Opinion == null)
                            {
                                // The NotesState with HandleType 4 is saved and flushed before its
                                // Id is read into note.TackleState below.
                                var statemgr = WebUtils.CreateMgr<NotesStateMgr>(Session);
                                var state = new NotesState();
                                state.Description = "";
                                state.HandleType = 4;
                                state.HandleWho = CurrentSession.StaffId;
                                statemgr.SaveNew(state);
                                FlushSession();
                                // Opinion is set to the note's own id. This non-null value is what
                                // makes later requests skip the note.
                                note.Opinion = long.Parse(notes[i]);
                                note.Status = 1;
                                note.TackleState = state.Id;
                                note.TackleWho = CurrentSession.StaffId;
                                note.TackleStateName = EH.GetDescription(NotesTackleState.HasUpdated); ;
                                // Every question type linked to the note is loaded by id and set
                                // to Status 1 along with the note.
                                for (int j = 0; j < note.Type.Count; j++)
                                {
                                    var noteId = note.Type[j].Id;
                                    var notesType = notesqumgr.Get(noteId);
                                    notesType.Status = 1;
                                    notesqumgr.SaveUpdate(notesType);
                                }
                                notesmgr.SaveUpdate(note);
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }
                }
            }

            // JsonRequestBehavior.AllowGet is not passed, so MVC returns this response only to
            // non-GET requests.
            return Json(new { Success = true, Entity = IXDERAEntityInfo(planOfPay) });
        }

        
        /// <summary>
        /// 根据财务目录获取缴费项
        /// </summary>
        /// <returns></returns>
        public JsonResult PlansOfPayForArrearageStudent(long? which)
        {
            // A missing which becomes -1 before it is passed to the plan lookup.
            var paraWhich = which.HasValue ? which.Value : -1;
            var plans = GetPlansOfPayForArrearageStudent(paraWhich);

            #region 确认是否分期
            // Ends as the IsReceiveStage value of the last plan whose value is set. For values
            // true, null, false the result is false; with no plans or no values set, it stays
            // false.
            bool isStage = false;
            var peroidreflects = plans.Select(p => p.PeroidReflect).ToList();//分期缴费关联项
            foreach (var pee in peroidreflects)
            {
                if (pee.IsReceiveStage.HasValue)
                {
                    isStage = pee.IsReceiveStage.Value;
                }
                
            }
            #endregion

            return Json(new { Success = true, List = IXDERAEntityInfo(plans),isStage=isStage});
        }

        /// <summary>
        /// Loads the plan itemid and returns only its children whose DelFlag is false.
        /// </summary>
        public JsonResult PlanOfPayChildrenite(long itemid)
        {
            var mgr = WebUtils.CreateMgr<PlanOfPayMgr>(Session);
            var parent = mgr.Get(itemid);
            var list = parent.Children.Where(p => p.DelFlag == false).ToList();
            return Json(new { Success = true, List = IXDERAEntityInfo(list) });
        }

        /// <summary>
        /// 查看缴费项
        /// </summary>
        /// <returns></returns>
        public JsonResult ReadePayNotice()
        {
            // A missing Id parameter converts to 0, because Convert.ToInt64 returns 0 for a null
            // string.
            long id = Convert.ToInt64(Request.QueryString["Id"]);
            var payNotice = WebUtils.CreateMgr<PayNoticeMgr>(Session).Get(id);
            // AllowGet lets this action answer GET requests, unlike most actions here.
            return Json(new { Success = true, Entity = IXDERAEntityInfo(payNotice, pr => pr.HasAuthority = false) }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 获取缴费通知单模版
        /// </summary>
        /// <returns></returns>
        public JsonResult getPayNoticeTemplate()
        {
            var templateMgr = WebUtils.CreateMgr<PayNoticeTemplateMgr>(Session);
            // FindAll loads every template, and the Category filter then runs in memory on the
            // loaded list.
            var temp = templateMgr.FindAll();
            var temps = from t in temp
                        where t.Category == 47//只返回类别为"收费项"的模板
                        select t;
            return Json(new { Success = true, List = IXDERAEntityInfo(temps) });
        }

        /// <summary>
        /// Builds receipts in memory only; nothing here is saved. Each number in numbers must match
        /// exactly one stored receipt, or Single throws.
        /// </summary>
        public JsonResult CreateReceipt(int[] numbers, decimal amounts)
        {
            var mgr = WebUtils.CreateMgr<ReceiptMgr>(Session);
            List<Receipt> list = new List<Receipt>();
            Random rd = new Random();
            for (var i = 0; i < numbers.Length; i++)
            {
                var no = mgr.FindBy("ReceiptNo", numbers[i]).Single();
                // Only stored receipts in ChargeState 7 produce a new receipt entry; other numbers
                // are dropped from the result.
                if (no.ChargeState == 7)
                {
                    var receipt = new Receipt();
                    // The Id is a random non-negative int from one Random instance, and the entry
                    // exists only in the returned list.
                    receipt.Id = rd.Next();
                    receipt.ReceiptNo = numbers[i];
                    // These entries expire 15 days after creation, while the "receipt" path in
                    // SavePlanOfPay uses one month.
                    receipt.ExpireDate = DateTime.Now.AddDays(15);
                    receipt.ChargeDate = DateTime.Now;
                    receipt.ChargeState = 8;
                    receipt.ChargeWho = CurrentSession.StaffId;
                    receipt.Amounts = amounts;
                    receipt.PlanOfPayType = 3;
                    receipt.StudentId = Session[Constant.SESSION_KEY_STUDENT_ID].ToString();
                    list.Add(receipt);
                }
            }
            return Json(new { Success = true, List = IXDERAEntityInfo(list) });
        }

        #endregion

        #region 信息确认

        /// <summary>
        /// 保存学生信息确认数据
        /// </summary>
        public JsonResult SaveStudentInfoConfirms()
        {
            #region 解析

            // A value of 0 saves the parsed entity as a new confirmation; any other value updates
            // the stored one.
            long id = 0L;
            string title = "",
                studentId = "",
                studentName = "",
                sex = "",
                age = "",
                nationality = "",
                idnumber = "",
                nativePlace = "",
                resumeId = "";
            // Created once and reused by the "work" and "collect" cases to turn blob ids into blob
            // objects.
            var blobMgr = WebUtils.CreateMgr<BlobMgr>(Session);

            Action<SysActionResult> dct = r =>
            {
                r.OnParseProp += (sender, args) =>
                {
                    bool autoSetPropVal = true;
                    switch (args.PropName.ToLower())
                    {
                        case "id": id = Convert.ToInt64(args.Val.ToString()); break;
                        case "title": title = args.Val.ToString(); break;
                        case "resumeid": resumeId = args.Val.ToString(); break;
                        // Both fields carry a blob id. The property is set to the first blob found
                        // for that id, or to null when none is found.
                        case "work":
                        case "collect":
                            var blobId = Convert.ToInt64(args.Val.ToString());
                            SetPropVal(args.Entity, args.PropName,
                                blobMgr.FindById(Constant.REQUEST_ARGS_KEY_REF_BY_ID, blobId).FirstOrDefault());
                            args.Handled = true;
                            autoSetPropVal = false;
                            break;
                    }

                    if (autoSetPropVal)
                    {
                        SetPropVal(args.Entity, args.PropName, args.Val);
                        args.Handled = true;
                    }
                };
            };
            string json = Request.Form["entity"];
            var entity = CreateEntityFromJson(json, dct);

            #endregion
            #region 暂存处理
            var stuInfoConfirmMgr = WebUtils.CreateMgr<StudentInfoConfirmMgr>(Session);
            StudentInfoConfirm stuInfoConfirm = null;
            if (id == 0)
            {
                stuInfoConfirm = entity as StudentInfoConfirm;
                // Stops early with Success false when the JSON does not describe a
                // StudentInfoConfirm.
                if (stuInfoConfirm == null) return Json(new { Success = false });
                stuInfoConfirm.StudentId = Convert.ToInt64(Session[Constant.SESSION_KEY_STUDENT_ID].ToString());
                stuInfoConfirm.InputWho = CurrentSession.StaffId;
                stuInfoConfirm.Notes = "0";
                // The session temp-save flag decides the state: 1 makes a draft (RegisTempSave),
                // and any other value, including a missing one that converts to 0, marks it
                // Submited.
                stuInfoConfirm.SheetState = Convert.ToInt16(Session[Constant.SESSION_KEY_IF_TEMPSAVE]) == 1 ? (long)SignState.RegisTempSave : (long)SignState.Submited;
                stuInfoConfirm.InputDate = DateTime.Now;
                SetOptime(stuInfoConfirm, DateTimeUtils.Now, QDF.Service.BelongToSite);
                stuInfoConfirmMgr.SaveNew(stuInfoConfirm);
                FlushSession();
            }
            else
            {
                stuInfoConfirm = stuInfoConfirmMgr.Get(id);
                // Request data is copied only while the stored sheet is still a draft. Flag 1
                // keeps it a draft and flag 0 submits it. For a submitted sheet or any other flag
                // value, the stored record is saved again unchanged.
                if (stuInfoConfirm.SheetState == (long)SignState.RegisTempSave)
                {
                    if (Convert.ToInt16(Session[Constant.SESSION_KEY_IF_TEMPSAVE]) == 1)
                    {
                        Copy<StudentInfoConfirm>((StudentInfoConfirm)entity, stuInfoConfirm);
                    }
                    else if (Convert.ToInt16(Session[Constant.SESSION_KEY_IF_TEMPSAVE]) == 0)
                    {
                        Copy<StudentInfoConfirm>((StudentInfoConfirm)entity, stuInfoConfirm);
                        stuInfoConfirm.SheetState = (long)SignState.Submited;
                    }
                }
                // Logs the full record before the update for tracing.
                log.Info("----------StudentInfoConfirm---------:  " + ToDbgString(stuInfoConfirm));
                stuInfoConfirmMgr.SaveUpdate(stuInfoConfirm);
                FlushSession();
            }

            #endregion
            #region 更新学生信息表（只当状态为归档时更新学生信息表）

            var studentmgr = WebUtils.CreateMgr<StudentMgr>(Session);
            // The student row is updated only when it exists and the temp-save flag converts to 0,
            // a missing flag included. The update copies the confirmation's checked fields
            // whatever its SheetState is.
            var exig = studentmgr.DoIsExitStudent(stuInfoConfirm.StudentId);
            if (exig != null && Convert.ToInt64(Session[Constant.SESSION_KEY_IF_TEMPSAVE]) == 0)
            {
                exig.IDNumber = stuInfoConfirm.CheckIDNumber;
                exig.RegistrationNo = stuInfoConfirm.CheckRegistrationNo;
                exig.Sex = stuInfoConfirm.CheckSex;
                exig.EthnicGroup = stuInfoConfirm.RealEthnic;
                exig.Country = stuInfoConfirm.CheckCountry;
                exig.Nation = stuInfoConfirm.RealNation;
                exig.NativePlace1 = stuInfoConfirm.CheckNativePlace1;
                exig.NativePlace2 = stuInfoConfirm.CheckNativePlace2;
                exig.BirthDate = Convert.ToDateTime(stuInfoConfirm.CheckBirthday);
                studentmgr.SaveUpdate(exig);
            }
            #endregion
            return Json(new
            {
                Success = true,
                Entity = IXDERAEntityInfo(stuInfoConfirm)
            });
        }
        #endregion

        #region 将保存的附件的相对路径返回，然后显示在列表中
        /// <summary>
        /// Lists attachments of Type 16 for the current YearFlag that are not deleted. A non-empty
        /// DataSource is read as a comma list of staff ids, and the file is shown only if the
        /// current staff id is in it. For example, "3,7" shows it to staff 3 and 7, while a null or
        /// empty DataSource shows it to everyone.
        /// </summary>
        public JsonResult GetPathFile()
        {
            var mgr = WebUtils.CreateMgr<BlobMgr>(Session);
            var files = from f in Files where f.YearFlag == CurrentSession.YearFlag && f.DelFlag == false && ((f.DataSource != null && f.DataSource != "") ? f.DataSource.Split(',').Any(o => o == CurrentSession.StaffId.ToString()) : true) && (f.Type == 16) select f;
            var list = new List<object>();
            foreach (var f in files)
            {
                // Only the blob id and the file name are returned for each visible file.
                list.Add(new { BlobId = f.BlobId, FileName = f.Name });
            }
            return Json(new { Success = true, List = list });
        }
        #endregion

     


        /// <summary>
        /// ADM失信解除申请
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public JsonResult CreateArapWriteOffRemove()
        {
            #region 解析
            // Used at the end to save the new write-off with the collected related records and to
            // reload it for the response.
            var arapWriteOffMgr = WebUtils.CreateMgr<ARAPWerteOffMgr>(Session);
            long id = 0;
            string accountingNo = "";
            // Starts at -1, so when the request has no "type" property, only write-offs with Type
            // -1 match the accounting-number lookup below.
            int? type = -1;
            var studentId = Session[Constant.SESSION_KEY_STUDENT_ID].ToString();
            Action<SysActionResult> dct = ret =>
            {
                ret.OnParseProp += (sender, args) =>
                {
                    switch (args.PropName.ToLower())
                    {
                        case "id": id = long.Parse((args.Val.ToString())); break;
                        case "accountingno": accountingNo = args.Val.ToString(); break;
                        case "type":type = Convert.ToInt32(args.Val.ToString());break;
                    }
                };
            };
            // The entity is read from the query string, even though the action accepts POST only.
            string json = Request.QueryString["entity"];
            var entity = CreateEntityFromJson(json, dct);
            #endregion

            var model = entity as ARAPWriteOff;
            if (model != null)
            {
                // Starts the id set with write-offs that have the requested accounting number and
                // type.
                var woIds = ARAPWriteOffs.Where(c => c.AccountingNo == accountingNo).Where(c => c.Type == type).Select(c=>c.Id).ToList();
                // The admission whose Id equals the write-off's ARAPId. If none is found, nothing
                // is saved and the action returns Success false.
                var delAdm = Admission.FirstOrDefault(m => m.Id == model.ARAPId);
                // ids and aids both start as every non-deleted admission id. They are then
                // extended with student ids parsed to long, so write-offs with ModelCode
                // "Admission" that point at any of them are collected.
                var ids = Admission.Where(m => m.IsDelete == false).Select(m=>m.Id).ToList();
                var aids = Admission.Where(m => m.IsDelete == false).Select(m => m.Id).ToList();
                if (delAdm != null)
                {
                    woIds.AddRange(from a in delAdm.ArapWriteOff where a.ModelCode == "Admission" select a.Id);
                }
                // ToList never returns null, so this block and the next run whenever execution
                // reaches them.
                if (ids != null)
                {
                    ids.AddRange(from a in delAdm.Student select long.Parse(a.Id));
                    woIds.AddRange(from adm in ARAPWriteOffs where adm.ARAPId.In(ids) && adm.ModelCode == "Admission" select adm.Id);
                }
                if (aids!=null)
                {
                    aids.AddRange(from a in delAdm.Student where a.IsDelete == false select long.Parse(a.Id));
                    woIds.AddRange(from arp in ARAPWriteOffs where arp.ARAPId.In(aids) && arp.ModelCode == "Admission" select arp.Id);
                }
                var delIds = new List<long>();
                // Adds the ids of all write-offs belonging to every ARAP whose DelFlag is false.
                foreach (var m in ARAPs)
                {
                    if (m.DelFlag == false)
                    {
                        delIds.AddRange(from o in m.ArapWriteOff select o.Id);
                    }
                }
                if (delAdm != null)
                {
                    var woMgr = WebUtils.CreateMgr<ARAPWerteOffMgr>(Session);

                    // Combines both id lists. The new write-off and the workflow id are appended
                    // before the records are fetched in one call.
                    var idSet = delIds.Concat(woIds).ToList();
                    // An Appliable Apply entry marks the write-off as a pending removal
                    // application.
                    model.Apply.Add(new Apply() { Value = EH.GetDescription(ApplyState.Appliable) });
                    delAdm.ArapWriteOff.Add(model);
                    idSet.Add(model.Id);
                    // The new write-off is added to the admission's collection, and the whole
                    // collection is saved first.
                    woMgr.SaveUpdateAll(delAdm.ArapWriteOff);
                    var mgr = WebUtils.CreateMgr<WorkFlowMgr>(Session);
                    // Exactly one workflow must have this business type, or Single throws.
                    WorkFlow workFlow = mgr.FindBy(w => w.BusinessType, Constant.CREDITDISCHANGE_RETURN_MODEL).Single();
                    // Business data is generated before the flow state and exam name are read from
                    // the same workflow.
                    mgr.GenerateBusinessData(model, CurrentSession.StaffName);
                    model.FlowState = mgr.GetFLowState(workFlow);
                    model.ExamName = mgr.GetExamName(workFlow);
                    SetOptime(model, DateTimeUtils.Now, QDF.Service.BelongToSite);
                    idSet.Add(workFlow.Id);
                    arapWriteOffMgr.SaveUpdateAll(model, arapWriteOffMgr.GetWriteOffsByIds(idSet.ToArray()));
                    // The saved write-off is reloaded by id, so the response shows the stored
                    // state.
                    return Json(new { Success = true, Entity = arapWriteOffMgr.GetWriteOffById(model.Id) });
                }
            }
            return Json(new { Success = false });
        }

        /// <summary>
        /// SAP失信解除申请
        /// </summary>
        /// <returns></returns>
        public JsonResult SearchArapWriteOffRemove()
        {
            // Returns pending removal applications (those with an Appliable entry) of the
            // Receiveable type whose accounting number equals the current staff number.
            var adms = from a in ARAPWriteOffs where a.Apply.Any(o => o.Value == EH.GetDescription(ApplyState.Appliable)) && a.AccountingNo == CurrentSession.StaffNo && a.Type == (int?)ARAPType.Receiveable select a;
            // Called without AllowGet, so GET requests do not receive this response.
            return Json(new
                 {
                     Success = true,
                     Entity = IXDERAEntityInfo(adms,oj =>
                     {
                         oj.HasAuthority = false;
                         oj.HasStaff = false;
                         oj.HasExtensions = false;
                         oj.HasLabel = false;
                         oj.HasOrgUnit = false;
                         oj.HasStudent = false;
                         oj.HasTechPost = false;
                         oj.HasType = false;
                         oj.HasFlowState = false;
                       
                     })
                 });
        }

        /// <summary>
        /// ADM失信解除列表
        /// </summary>
        /// <returns></returns>
        public JsonResult GetArapWriteOffRemove(QueryParam param)
        {

            // The requested type picks the extracter: Receiveable uses DBOArgsExtracter, any other
            // value uses SAPArgsExtracter. Its card number finds the first matching write-off.
            var paraType = param.Args.GetValue<int>("type");
            ArgsExtracter afmExtracter = paraType == (int)ARAPType.Receiveable ? new DBOArgsExtracter() : new SAPArgsExtracter();
            var writeOff = ARAPWriteOffs.FirstOrDefault(p => p.AccountingNo == afmExtracter.GetCardNo());
            var paraModelCode = param.Args.GetValue<string>("modelcode");
            var paraType2 = param.Args.GetValue<int?>("arap_type");
            // With no modelcode argument, the result is a list of admissions. Users with an empty
            // StaffType and one of the two fixed user names see admissions whose write-off
            // accounting number matches their staff number after trimming; all others see those
            // with an empty accounting number.
            if (paraModelCode == null)
            {
                if (CurrentSession.StaffType == "" && (CurrentSession.UserName == "login" || CurrentSession.UserName == "MELVABEX_Admin"))
                {
                    if (paraType == (int)ARAPType.Receiveable)
                    {
                        // advAdms holds admissions with a write-off of the requested type.
                        // advStudents adds admissions with a live student and such a write-off
                        // that are not already in advAdms, and the two are concatenated before
                        // filtering.
                        var advAdms = from a in Admission where a.ArapWriteOff.Any(o => o.Type == (int?)ARAPType.Receiveable) select a;
                        var arapIds = from a in advAdms select a.Id;
                        var advStudents = from a in Admission where a.Student.Any(s => s.DelFlag == false && s.IsDelete == false) && a.ArapWriteOff.Any(o => o.Type == (int?)ARAPType.Receiveable ) && !arapIds.Contains(a.Id) select a;
                        advAdms = advAdms.Concat(advStudents);
                        var adms = from a in advAdms where a.ArapWriteOff.Any(o => o.AccountingNo.Trim() == CurrentSession.StaffNo.Trim()) select a;
                        return Json(new { Success = true, List = IXDERAEntityInfo(adms, oj => oj.HasAuthority = false) });
                    }
                    else if (paraType == (int)ARAPType.Payable)
                    {
                        var advAdms = from a in Admission where a.ArapWriteOff.Any(o => o.Type == (int?)ARAPType.Payable) select a;
                        var arapIds = from a in advAdms select a.Id;
                        var advStudents = from a in Admission where a.Student.Any(s => s.DelFlag == false && s.IsDelete == false) && a.ArapWriteOff.Any(o => o.Type == (int?)ARAPType.Payable) && !arapIds.Contains(a.Id) select a;
                        advAdms = advAdms.Concat(advStudents);
                        var adms = from a in advAdms where a.ArapWriteOff.Any(o => o.AccountingNo.Trim() == CurrentSession.StaffNo.Trim()) select a;
                        return Json(new { Success = true, List = IXDERAEntityInfo(adms, oj => oj.HasAuthority = false) });
                    }


                }
                else
                {
                    // Same query shape as the branch above, with the accounting-number filter
                    // changed to an empty string.
                    if (paraType == (int)ARAPType.Receiveable)
                    {
                        var advAdms = from a in Admission where a.ArapWriteOff.Any(o => o.Type == (int?)ARAPType.Receiveable) select a;
                        var arapIds = from a in advAdms select a.Id;
                        var advStudents = from a in Admission where a.Student.Any(s => s.DelFlag == false && s.IsDelete == false) && a.ArapWriteOff.Any(o => o.Type == (int?)ARAPType.Receiveable) && !arapIds.Contains(a.Id) select a;
                        advAdms = advAdms.Concat(advStudents);
                        var adms = from a in advAdms where a.ArapWriteOff.Any(o => o.AccountingNo == "") select a;

                        return Json(new { Success = true, List = IXDERAEntityInfo(adms, oj => oj.HasAuthority = false) });
                    }
                    else if (paraType == (int)ARAPType.Payable)
                    {
                        var advAdms = from a in Admission where a.ArapWriteOff.Any(o => o.Type == (int?)ARAPType.Payable) select a;
                        var arapIds = from a in advAdms select a.Id;
                        var advStudents = from a in Admission where a.Student.Any(s => s.DelFlag == false && s.IsDelete == false) && a.ArapWriteOff.Any(o => o.Type == (int?)ARAPType.Payable) && !arapIds.Contains(a.Id) select a;
                        advAdms = advAdms.Concat(advStudents);
                        var adms = from a in advAdms where a.ArapWriteOff.Any(o => o.AccountingNo == "") select a;
                        return Json(new { Success = true, List = IXDERAEntityInfo(adms, oj => oj.HasAuthority = false) });
                    }
                }

            }

            // Reached when modelcode is given or the type is neither Receiveable nor Payable. With
            // no write-off for the card number, the ARAPs of the requested type are returned paged
            // and sorted by ID.
            if (writeOff == null)
            {
                param.SortWith("ID",false);
                return Json(new { Success = true, List = IXDERAEntityWithPage(ARAPs.Where(p => p.Type == paraType), param) });
            }
            else if(writeOff.Apply.Any(oj=>oj.Value == EH.GetDescription(ApplyState.Applied)))
            {
                var writeOffs = from o in writeOff.Apply where o.Value == EH.GetDescription(ApplyState.Applied) select o;
                if (writeOffs.Any(oj => oj.Finish == false))
                {
                    // Colligate and Unit are joined and compared with the staff name joined to the
                    // org unit; for example, "X" and "Y" match name "X" with unit "Y". Only unpaid
                    // ARAPs of the requested type are kept.
                    var adms = from a in ARAPs where a.Colligate + a.Unit == CurrentSession.StaffName + CurrentSession.OrgUnitNN && a.Type == paraType && a.State == (int)ARAPState.UnPaid select a;
                    return Json(new { Success = true, List = IXDERAEntityInfo(adms, p => { p.HasOrgUnit = false; p.HasAuthority = false; p.HasCreateStaff = false; p.HasStatus = true; p.HasType = false; p.HasFlowState = false; p.HasStaff = false; p.HasStudent = false; p.HasExtensions = false; p.HasDelFlags = false; p.HasNotes = false; p.HasLabel = false; p.HasTechPost = false; p.HasTechLevel = false; }) });
                }
            }
            // Every other case returns all ARAPs without paging, using the same output options.
            return Json(new { Success = true, List = IXDERAEntityInfo(ARAPs, p => { p.HasOrgUnit = false; p.HasAuthority = false; p.HasCreateStaff = false; p.HasStatus = true; p.HasType = false; p.HasFlowState = false; p.HasStaff = false; p.HasStudent = false; p.HasExtensions = false; p.HasDelFlags = false; p.HasNotes = false; p.HasLabel = false; p.HasTechPost = false; p.HasTechLevel = false; }) });
        }

        /// <summary>
        /// ADM失信撤销
        /// </summary>
        /// <returns></returns>
        public JsonResult CancelRemove()
        {
            #region 解析

            // Used to save the cancelled write-off with its related records and to reload it for
            // the response.
            var arapWriteOffMgr = WebUtils.CreateMgr<ARAPWerteOffMgr>(Session);

            long id = 0;

            string accountingNo = "";

            var studentId = Session[Constant.SESSION_KEY_STUDENT_ID].ToString();

            Action<SysActionResult> dct = ret =>
            {
                ret.OnParseProp += (sender, args) =>
                {
                    switch (args.PropName.ToLower())
                    {
                        case "id": id = long.Parse((args.Val.ToString())); break;
                        case "accountingno": accountingNo = args.Val.ToString(); break;
                    }
                };
            };
            // Like the removal request, the entity comes from the query string field "entity".
            string json = Request.QueryString["entity"];
            var entity = CreateEntityFromJson(json, dct);
            #endregion

            var model = entity as ARAPWriteOff;
            if (model != null)
            {
                // Unlike the removal request, write-offs are matched by accounting number alone,
                // without a type filter.
                var woIds = ARAPWriteOffs.Where(c => c.AccountingNo == accountingNo).Select(c=>c.Id).ToList();
                // When no admission has the write-off's ARAPId, nothing is saved and the action
                // returns Success false.
                var delAdm = Admission.FirstOrDefault(m => m.Id == model.ARAPId);
                var ids = Admission.Where(m => m.IsDelete == false).Select(m => m.Id).ToList();
                var aids = Admission.Where(m => m.IsDelete == false).Select(m => m.Id).ToList();
                if (delAdm != null)
                {
                    woIds.AddRange(from a in delAdm.ArapWriteOff where a.ModelCode == "Admission" select a.Id);
                }
                if (ids != null)
                {
                    ids.AddRange(from a in delAdm.Student select long.Parse(a.Id));
                    woIds.AddRange(from adm in ARAPWriteOffs where adm.ARAPId.In(ids) && adm.ModelCode == "Admission" select adm.Id);
                }
                if (aids != null)
                {
                    aids.AddRange(from a in delAdm.Student where a.IsDelete == false select long.Parse(a.Id));
                    woIds.AddRange(from arp in ARAPWriteOffs where arp.ARAPId.In(aids) && arp.ModelCode == "Admission" select arp.Id);
                }
                // Collects write-off ids from every ARAP whose DelFlag is false, exactly as the
                // removal request does.
                var delIds = new List<long>();
                foreach (var m in ARAPs)
                {
                    if (m.DelFlag == false)
                    {
                        delIds.AddRange(from o in m.ArapWriteOff select o.Id);
                    }
                }
                if (delAdm != null)
                {
                   

                    //总管理员
                    if (CurrentSession.StaffType == "" && (CurrentSession.UserName == "login" || CurrentSession.UserName == "MELVABEX_Admin"))
                    {

                        // Adds a Cancled Apply entry and refreshes the flow state from the single
                        // matching workflow. Unlike the removal request, it does not generate
                        // business data or set ExamName.
                        var idSet = delIds.Concat(woIds).ToList();
                        model.Apply.Add(new Apply() {Value = EH.GetDescription(ApplyState.Cancled)});
                        idSet.Add(model.Id);
                        var workFlow = WebUtils.CreateMgr<WorkFlowMgr>(Session).FindBy(w => w.BusinessType, Constant.CREDITDISCHANGE_RETURN_MODEL).Single();
                        model.FlowState = WebUtils.CreateMgr<WorkFlowMgr>(Session).GetFLowState(workFlow);
                        SetOptime(model, DateTimeUtils.Now, QDF.Service.BelongToSite);
                        idSet.Add(workFlow.Id);
                        arapWriteOffMgr.SaveUpdateAll(model, arapWriteOffMgr.GetWriteOffsByIds(idSet.ToArray()));
                        return Json(new { Success = true, Entity = arapWriteOffMgr.GetWriteOffById(model.Id) });
                    }
                        //当前用户不是总管理员
                    else
                    {
                        // Runs the same steps as the administrator branch: a Cancled entry, the
                        // flow state, the timestamp and one combined save.
                        var idSet = delIds.Concat(woIds).ToList();
                        model.Apply.Add(new Apply() {Value = EH.GetDescription(ApplyState.Cancled)});
                        idSet.Add(model.Id);
                        var workFlow = WebUtils.CreateMgr<WorkFlowMgr>(Session).FindBy(w => w.BusinessType, Constant.CREDITDISCHANGE_RETURN_MODEL).Single();
                        model.FlowState = WebUtils.CreateMgr<WorkFlowMgr>(Session).GetFLowState(workFlow);
                        SetOptime(model, DateTimeUtils.Now, QDF.Service.BelongToSite);
                        idSet.Add(workFlow.Id);
                        arapWriteOffMgr.SaveUpdateAll(model, arapWriteOffMgr.GetWriteOffsByIds(idSet.ToArray()));
                        return Json(new { Success = true, Entity = arapWriteOffMgr.GetWriteOffById(model.Id) });
                    }
                }
            }
            // Returned when the entity is not an ARAPWriteOff or no matching admission exists.
            return Json(new { Success = false });
        }
    }
}
