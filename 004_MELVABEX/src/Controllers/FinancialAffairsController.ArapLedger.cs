/*
 * Saves, updates and deletes receivable and payable ledger rows, contract receivables and
 * payables, and data-confirmation records read from the request body. It also loads a contract
 * together with its ledger rows as a JSON string. Every write action switches on an Action value
 * and hands Request.InputStream to BaseSaveChanges or BaseDeleteChanges. Each call attaches
 * per-request handlers that rewrite chosen properties in the JObject they receive, plus a delete
 * lambda that calls Method.Delete with a ledger type string. The load methods filter finished
 * contracts, take the first match and wrap it in a SysActionResult whose entity handler appends
 * related rows before LoadModel serializes it. Dictionary and subject lists are read once per call
 * and shared with the property handlers through closures.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Mvc;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    public partial class FinancialAffairsController : BaseController
    {
        #region "[应收应付账管理] 方法"

        #region "[应收应付] 方法"

        /// <summary>
        /// Dispatches one request on act. Insert and update register the same property handlers,
        /// delete registers none, and any other act value falls through to return null. Only
        /// arapType reaches Method.Delete; the delete lambdas take deleteIds but pass it nowhere.
        /// </summary>
        public async Task<ActionResult> InsertOrUpdateOrDeleteARAP(Action act, string entityTypeName, string arapType)
        {
            // Each case returns, so no branch falls into the next; the final return null runs only
            // for an act outside the three cases.
            switch (act)
            {
                //添加
                case Action.insert:
                    // The last argument is a configuration callback that receives the parse
                    // arguments and subscribes a property handler on them, so it runs before any
                    // property reaches that handler.
                    return await BaseSaveChanges(Request.InputStream, OnParseEntity, deleteIds => Method.Delete(arapType), arg =>
                    {
                        // Reads the entries with DictionaryId 1000 once per request, so every
                        // AccountingSubject value in the payload is matched against this one list
                        // instead of querying per row.
                        var dicts = UnitWork.Find<DictionaryData>(m => m.DictionaryId == 1000);
                        arg.OnParseProp += (sender, args) =>
                        {
                            // Only three property names are intercepted; any other name leaves the
                            // switch with Handled untouched.
                            switch (args.PropName)
                            {
                                case "AccountingSubject":
                                    args.Handled = true;
                                    // Resolves the stored id to the entry's Data text. With
                                    // entries Id 3 and Id 5 and a value of 5, the loop skips 3,
                                    // sets v to entry 5's Data and stops; with no match, or a null
                                    // or empty value, v stays the empty string.
                                    var v = string.Empty;
                                    foreach (var t in dicts)
                                    {
                                        var id = t.Id;
                                        if (args.Val == null || args.Val.ToString() == "") continue;
                                        // The cast unboxes args.Val, so the value must be a boxed
                                        // long; a boxed int or a string throws
                                        // InvalidCastException here.
                                        if (!((long)args.Val).Equals(id)) continue;
                                        v = t.Data;
                                        break;
                                    }
                                    // Written under the same property name, so the JSON carries
                                    // the looked-up text where the numeric id would be.
                                    args.JObject.Add("AccountingSubject", (Newtonsoft.Json.Linq.JToken)v);
                                    break;
                                case "Manager":
                                    // Marks Manager handled without adding anything, so this
                                    // handler emits no Manager field.
                                    args.Handled = true;
                                    break;
                                case "Contract":
                                    args.Handled = true;
                                    // A null value or one that is not a Contract still yields an
                                    // empty Contract object, so the key is always present.
                                    var model = args.Val as Models.Entity.Contract;
                                    var obj = new Newtonsoft.Json.Linq.JObject();
                                    if (model != null)
                                    {
                                        obj.Add("ContractId", (Newtonsoft.Json.Linq.JToken)model.Id);
                                        // JObject property names are case-sensitive, so ContractId
                                        // holds the numeric Id while lowercase contractId holds
                                        // the contract name; renaming either key changes what
                                        // readers of this JSON get.
                                        obj.Add("contractId", (Newtonsoft.Json.Linq.JToken)model.ContractName);
                                        obj.Add("contractNum", (Newtonsoft.Json.Linq.JToken)model.ContractNum);
                                    }

                                    args.JObject.Add("Contract", obj);
                                    break;
                            }
                        };
                    });
                //修改
                case Action.update:
                    // Repeats the insert configuration line for line; a change to one branch's
                    // handlers has to be copied to the other to keep insert and update responses
                    // alike.
                    return await BaseSaveChanges(Request.InputStream, OnParseEntity, deleteIds => Method.Delete(arapType), arg =>
                    {
                        // Same one-time dictionary read as the insert branch, captured by the
                        // handler below.
                        var dicts = UnitWork.Find<DictionaryData>(m => m.DictionaryId == 1000);
                        arg.OnParseProp += (sender, args) =>
                        {
                            switch (args.PropName)
                            {
                                case "AccountingSubject":
                                    args.Handled = true;
                                    var val = string.Empty;
                                    foreach (var item in dicts)
                                    {
                                        var id = item.Id;
                                        // Same null or empty skip and unboxing rule as the insert
                                        // branch: the value must be a boxed long.
                                        if (args.Val == null || args.Val.ToString() == "") continue;
                                        if (!((long)args.Val).Equals(id)) continue;
                                        val = item.Data;
                                        break;
                                    }
                                    args.JObject.Add("AccountingSubject", (Newtonsoft.Json.Linq.JToken)val);
                                    break;
                                case "Manager":
                                    args.Handled = true;
                                    break;
                                case "Contract":
                                    args.Handled = true;
                                    var model = args.Val as Models.Entity.Contract;
                                    var obj = new Newtonsoft.Json.Linq.JObject();
                                    if (model != null)
                                    {
                                        obj.Add("ContractId", (Newtonsoft.Json.Linq.JToken)model.Id);
                                        obj.Add("contractId", (Newtonsoft.Json.Linq.JToken)model.ContractName);
                                        obj.Add("contractNum", (Newtonsoft.Json.Linq.JToken)model.ContractNum);
                                    }

                                    args.JObject.Add("Contract", obj);
                                    break;
                            }
                        };
                    });
                //删除
                case Action.delete:
                    // Delete needs no property handlers, so its configuration callback is empty
                    // and only the arapType delete lambda is supplied.
                    return await BaseDeleteChanges(Request.InputStream, deleteIds => Method.Delete(arapType), arg =>
                    {
                    });
            }
            return null;
        }

        #endregion

        #region "[合同应收] 方法"

        /// <summary>
        /// Same dispatch as the ARAP method, but for contract receivables with the fixed type
        /// string "HTYS". Only the insert branch also sets the subject type on the parsed model.
        /// </summary>
        public async Task<ActionResult> InsertOrUpdateOrDeleteHTYS(Action act)
        {
            switch (act)
            {
                case Action.insert://添加
                    // Named arguments let this call skip the entity-parse parameter the ARAP
                    // method passes and give the configuration callback first.
                    return await BaseSaveChanges(Request.InputStream, onCallback: (args) =>
                    {
                        // Resolves the id of the SubjectType.HTYS enum item so only subjects of
                        // that type are loaded; the list is read once per request and reused by
                        // every Subject lookup below.
                        var id = Common.Logic.EnumItemsProvider.GetId("SubjectType.HTYS");
                        var subjects = UnitWork.Find<Models.Entity.Subject>(m => m.Type.Id == id);
                        // One MemberShip instance is captured by the entity handler, so every
                        // parsed entity's permission checks run against the same object.
                        var curr = new Utils.MemberShip();
                        // Each entity's JSON gets three fields, Yfpz, Yjsk and Yspz, each holding
                        // the result of HasAuthorize with a different code, 0L and
                        // AuthCheckBehavior.Return.
                        args.OnParseEntity += (ob, t) =>
                        {
                            t.JObject.Add("Yfpz", (Newtonsoft.Json.Linq.JToken)curr.HasAuthorize(7051003L, 0L, AuthCheckBehavior.Return));
                            t.JObject.Add("Yjsk", (Newtonsoft.Json.Linq.JToken)curr.HasAuthorize(7051004L, 0L, AuthCheckBehavior.Return));
                            t.JObject.Add("Yspz", (Newtonsoft.Json.Linq.JToken)curr.HasAuthorize(7051002L, 0L, AuthCheckBehavior.Return));
                        };
                        // OnParseUser covers the Manager property. It is subscribed before the
                        // switch handler, and a multicast delegate runs its handlers in
                        // subscription order, so it sees each property first.
                        args.OnParseProp += OnParseUser("Manager", null, null);
                        args.OnParseProp += (o, a) =>
                        {
                            switch (a.PropName)
                            {
                                case "Subject":
                                    // The null check must come before the lookup, because unboxing
                                    // a null object to long throws NullReferenceException.
                                    if (a.Val != null)
                                    {
                                        // Finds the subject by id in the preloaded list. An id
                                        // with no match adds nothing, yet the property is still
                                        // marked handled below.
                                        var subject = subjects.FirstOrDefault(m => m.Id == (long)a.Val);
                                        if (subject != null)
                                        {
                                            a.JObject.Add("Subject", (Newtonsoft.Json.Linq.JToken)subject.SubjectName);
                                            a.JObject.Add("SubjectAccount", (Newtonsoft.Json.Linq.JToken)subject.SubjectAccount);
                                        }
                                    }
                                    a.Handled = true;
                                    break;
                                // Unlike the ARAP handler, the contract fields are added flat onto
                                // the entity's object instead of nested under a Contract key.
                                // Nothing is added when the value is null or not a Contract.
                                case "Contract":
                                    if (a.Val != null)
                                    {
                                        var model = a.Val as Models.Entity.Contract;
                                        if (model != null)
                                        {
                                            a.JObject.Add("ContractId", (Newtonsoft.Json.Linq.JToken)model.Id);
                                            a.JObject.Add("contractId", (Newtonsoft.Json.Linq.JToken)model.ContractName);
                                            a.JObject.Add("contractNum", (Newtonsoft.Json.Linq.JToken)model.ContractNum);
                                        }
                                    }
                                    a.Handled = true;
                                    break;
                                case "EstimateSureDate":
                                    // A null estimate date is written as an empty string so the
                                    // key is present in the JSON.
                                    if (a.Val == null)
                                    {
                                        a.JObject.Add("EstimateSureDate", (Newtonsoft.Json.Linq.JToken)"");
                                    }

                                    a.Handled = true;
                                    break;
                            }
                        };
                    }, (model, prop) =>
                    {
                        // Runs on the parsed model during insert only and sets its Type to
                        // Subject.SubjectType.HTYS.
                        model.Type = Models.Entity.Subject.SubjectType.HTYS;
                    }, deleteIds => Method.Delete("HTYS"));
                case Action.update: //修改
                    // Repeats the insert handlers but passes no model callback, so no Type is
                    // assigned on update.
                    return await BaseSaveChanges(Request.InputStream, onCallback: (args) =>
                    {
                        var id = Common.Logic.EnumItemsProvider.GetId("SubjectType.HTYS");
                        var subjects = UnitWork.Find<Models.Entity.Subject>(m => m.Type.Id == id);
                        var curr = new Utils.MemberShip();
                        args.OnParseEntity += (ob, t) =>
                        {
                            t.JObject.Add("Yfpz", (Newtonsoft.Json.Linq.JToken)curr.HasAuthorize(7051003L, 0L, AuthCheckBehavior.Return));
                            t.JObject.Add("Yjsk", (Newtonsoft.Json.Linq.JToken)curr.HasAuthorize(7051004L, 0L, AuthCheckBehavior.Return));
                            t.JObject.Add("Yspz", (Newtonsoft.Json.Linq.JToken)curr.HasAuthorize(7051002L, 0L, AuthCheckBehavior.Return));
                        };
                        args.OnParseProp += OnParseUser("Manager", null, null);
                        args.OnParseProp += (o, a) =>
                        {
                            switch (a.PropName)
                            {
                                case "Subject":
                                    if (a.Val != null)
                                    {
                                        var subject = subjects.FirstOrDefault(m => m.Id == (long)a.Val);
                                        if (subject != null)
                                        {
                                            a.JObject.Add("Subject", (Newtonsoft.Json.Linq.JToken)subject.SubjectName);
                                            a.JObject.Add("SubjectAccount", (Newtonsoft.Json.Linq.JToken)subject.SubjectAccount);
                                        }
                                    }
                                    a.Handled = true;
                                    break;
                                case "Contract":
                                    if (a.Val != null)
                                    {
                                        var model = a.Val as Models.Entity.Contract;
                                        if (model != null)
                                        {
                                            a.JObject.Add("ContractId", (Newtonsoft.Json.Linq.JToken)model.Id);
                                            a.JObject.Add("contractId", (Newtonsoft.Json.Linq.JToken)model.ContractName);
                                            a.JObject.Add("contractNum", (Newtonsoft.Json.Linq.JToken)model.ContractNum);
                                        }
                                    }
                                    a.Handled = true;
                                    break;
                                case "EstimateSureDate":
                                    if (a.Val == null)
                                    {
                                        a.JObject.Add("EstimateSureDate", (Newtonsoft.Json.Linq.JToken)"");
                                    }

                                    a.Handled = true;
                                    break;
                            }
                        };
                    }, onDeleteIds: deleteIds => Method.Delete("HTYS"));
                case Action.delete: //删除
                    // Delete passes an empty configuration callback; only the "HTYS" delete lambda
                    // is supplied.
                    return await BaseDeleteChanges(Request.InputStream, onCallback: arg =>
                    {

                    }, onDeleteIds: deleteIds => Method.Delete("HTYS"));
            }
            // Reached only for an act value outside the three cases.
            return null;
        }
        #endregion

        #region "[合同应付] 方法"

        /// <summary>
        /// Mirrors the HTYS method for contract payables. The subject type lookup, the insert-time
        /// Type assignment and the delete string all use "HTYF", while the property handlers and
        /// permission fields are the same.
        /// </summary>
        public async Task<ActionResult> InsertOrUpdateOrDeleteHTYF(Action act)
        {
            switch (act)
            {
                case Action.insert://添加
                    return await BaseSaveChanges(Request.InputStream, onCallback: (args) =>
                    {
                        var id = Common.Logic.EnumItemsProvider.GetId("SubjectType.HTYF");
                        // Only subjects of type SubjectType.HTYF are loaded, so a subject id of
                        // another type finds no match here and adds no Subject fields.
                        var subjects = UnitWork.Find<Models.Entity.Subject>(m => m.Type.Id == id);
                        var curr = new Utils.MemberShip();
                        args.OnParseEntity += (ob, t) =>
                        {
                            t.JObject.Add("Yfpz", (Newtonsoft.Json.Linq.JToken)curr.HasAuthorize(7051003L, 0L, AuthCheckBehavior.Return));
                            t.JObject.Add("Yjsk", (Newtonsoft.Json.Linq.JToken)curr.HasAuthorize(7051004L, 0L, AuthCheckBehavior.Return));
                            t.JObject.Add("Yspz", (Newtonsoft.Json.Linq.JToken)curr.HasAuthorize(7051002L, 0L, AuthCheckBehavior.Return));
                        };
                        args.OnParseProp += OnParseUser("Manager", null, null);
                        args.OnParseProp += (o, a) =>
                        {
                            switch (a.PropName)
                            {
                                case "Subject":
                                    if (a.Val != null)
                                    {
                                        var subject = subjects.FirstOrDefault(m => m.Id == (long)a.Val);
                                        if (subject != null)
                                        {
                                            a.JObject.Add("Subject", (Newtonsoft.Json.Linq.JToken)subject.SubjectName);
                                            a.JObject.Add("SubjectAccount", (Newtonsoft.Json.Linq.JToken)subject.SubjectAccount);
                                        }
                                    }
                                    a.Handled = true;
                                    break;
                                case "Contract":
                                    if (a.Val != null)
                                    {
                                        var model = a.Val as Models.Entity.Contract;
                                        if (model != null)
                                        {
                                            a.JObject.Add("ContractId", (Newtonsoft.Json.Linq.JToken)model.Id);
                                            a.JObject.Add("contractId", (Newtonsoft.Json.Linq.JToken)model.ContractName);
                                            a.JObject.Add("contractNum", (Newtonsoft.Json.Linq.JToken)model.ContractNum);
                                        }
                                    }
                                    a.Handled = true;
                                    break;
                                case "EstimateSureDate":
                                    if (a.Val == null)
                                    {
                                        a.JObject.Add("EstimateSureDate", (Newtonsoft.Json.Linq.JToken)"");
                                    }

                                    a.Handled = true;
                                    break;
                            }
                        };
                    }, (model, prop) =>
                    {
                        // Insert-only assignment, as in the receivable branch but with
                        // SubjectType.HTYF.
                        model.Type = Models.Entity.Subject.SubjectType.HTYF;
                    }, deleteIds => Method.Delete("HTYF"));
                case Action.update://修改
                    // Same handlers as insert, without the model Type callback.
                    return await BaseSaveChanges(Request.InputStream, onCallback: (args) =>
                    {
                        var id = Common.Logic.EnumItemsProvider.GetId("SubjectType.HTYF");
                        var subjects = UnitWork.Find<Models.Entity.Subject>(m => m.Type.Id == id);
                        var curr = new Utils.MemberShip();
                        args.OnParseEntity += (ob, t) =>
                        {
                            t.JObject.Add("Yfpz", (Newtonsoft.Json.Linq.JToken)curr.HasAuthorize(7051003L, 0L, AuthCheckBehavior.Return));
                            t.JObject.Add("Yjsk", (Newtonsoft.Json.Linq.JToken)curr.HasAuthorize(7051004L, 0L, AuthCheckBehavior.Return));
                            t.JObject.Add("Yspz", (Newtonsoft.Json.Linq.JToken)curr.HasAuthorize(7051002L, 0L, AuthCheckBehavior.Return));
                        };
                        args.OnParseProp += OnParseUser("Manager", null, null);
                        args.OnParseProp += (o, a) =>
                        {
                            switch (a.PropName)
                            {
                                case "Subject":
                                    if (a.Val != null)
                                    {
                                        var subject = subjects.FirstOrDefault(m => m.Id == (long)a.Val);
                                        if (subject != null)
                                        {
                                            a.JObject.Add("Subject", (Newtonsoft.Json.Linq.JToken)subject.SubjectName);
                                            a.JObject.Add("SubjectAccount", (Newtonsoft.Json.Linq.JToken)subject.SubjectAccount);
                                        }
                                    }
                                    a.Handled = true;
                                    break;
                                case "Contract":
                                    if (a.Val != null)
                                    {
                                        var model = a.Val as Models.Entity.Contract;
                                        if (model != null)
                                        {
                                            a.JObject.Add("ContractId", (Newtonsoft.Json.Linq.JToken)model.Id);
                                            a.JObject.Add("contractId", (Newtonsoft.Json.Linq.JToken)model.ContractName);
                                            a.JObject.Add("contractNum", (Newtonsoft.Json.Linq.JToken)model.ContractNum);
                                        }
                                    }
                                    a.Handled = true;
                                    break;
                                case "EstimateSureDate":
                                    if (a.Val == null)
                                    {
                                        a.JObject.Add("EstimateSureDate", (Newtonsoft.Json.Linq.JToken)"");
                                    }

                                    a.Handled = true;
                                    break;
                            }
                        };
                    }, onDeleteIds: deleteIds => Method.Delete("HTYF"));
                case Action.delete://删除
                    // Delete has an empty configuration callback and passes "HTYF" to
                    // Method.Delete.
                    return await BaseDeleteChanges(Request.InputStream, onCallback: arg =>
                    {

                    }, onDeleteIds: deleteIds => Method.Delete("HTYF"));
            }
            return null;
        }
        #endregion

        #region "[取数确认] 方法"

        //添加/更新 取数确认
        public async Task<ActionResult> InsertOrUpdateOrDeleteQSQR(Action act)
        {
            // Data-confirmation writes register no property handlers at all. The branches differ
            // only in save versus delete, and every one passes "QSQR" to Method.Delete.
            switch (act)
            {
                case Action.insert://添加
                    return await BaseSaveChanges(Request.InputStream, onCallback: (args) =>
                    {

                    }, onDeleteIds: deleteIds => Method.Delete("QSQR"));
                case Action.update://修改
                    return await BaseSaveChanges(Request.InputStream, onCallback: (args) =>
                    {

                    }, onDeleteIds: deleteIds => Method.Delete("QSQR"));
                case Action.delete://删除
                    return await BaseDeleteChanges(Request.InputStream, onCallback: arg =>
                    {
                    }, onDeleteIds: deleteIds => Method.Delete("QSQR"));
            }
            return null;
        }

        #endregion

        #region 根据项目合同 加载 应收应付账
        //根据 项目合同 加载 应收应付账
        public async Task<string> LoadArapByProjectId(long id, int type, string key = null, long? auditId = null, int? auditstep = null)
        {
            // All four conditions must hold together: contract id, ledger type, auditor id and
            // audit step. The audit arguments default to null when the caller leaves them out.
            var list = UnitWork.Find<ARAP>(m => m.Contract.Id == id && m.Type == type && m.Auditor.Id == auditId && m.AuditStep == auditstep);
            // JsonData runs synchronously; Task.Run only wraps the already built string in a task.
            var arap = JsonData(list);
            return await Task.Run(() => arap);
        }

        #endregion

        #endregion

        #region "[应收应付账管理] 请求方法"

        /// <summary>
        /// 将应收应付账中的 账套 字段转换为 Subject 括号中的值
        /// </summary>
        /// <param name="dicts"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public string GetArapSubject(List<DictionaryData> dicts, object val)
        {
            // Returns the Data of the first entry whose Id equals val, or the empty string when
            // val is null, empty or unmatched. For entries with Ids 7 and 9 and val 9, the result
            // is entry 9's Data. val must be a boxed long, since the cast unboxes it.
            var str = string.Empty;
            foreach (var t in dicts)
            {
                var id = t.Id;
                if (val == null || val.ToString() == "") continue;
                if (!((long)val).Equals(id)) continue;
                str = t.Data;
                break;
            }
            return str;
        }

        #endregion

        #region "[合同应收管理] 请求方法"

        /// <summary>
        /// 加载合同应收付账列表
        /// </summary>
        /// <returns></returns>
        public async Task<string> LoadContractReceivableList(long? id, int? type, long? auditId = null, int? auditstep = null)
        {
            //获取当前用户状态
            var curr = new Utils.MemberShip();
            // Employee ids that the contract filter below compares with Member.Id. The list is
            // filled from AgentEmployeeList only when the employee type is not 0, 1 or 2.
            var emyids = new List<long>();
            int myType = SQLHelper.GetEmployeeType();
            if (myType != 1 && myType!=0 && myType!=2)
            {
                emyids = SQLHelper.AgentEmployeeList();
                // An empty list from AgentEmployeeList gets a single 0 so the filter has one id to
                // compare against.
                if (emyids == null || emyids.Count<=0)
                {
                    emyids.Add(0);
                }
            }
            // Contract ids the filter requires when no auditId is given. The list is filled only
            // for users who are not super admins.
            var cids = new List<long>();
            if (auditId == null && !curr.IsSuperAdmin)
            {
                // Collects the ids of every finished contract; if none exist, a single 0 is added.
                UnitWork.FindByFilter<Models.Entity.Contract>(m => m.Finished == true).ForEach(m =>
                {
                    cids.Add(m.Id);
                });
                if (cids.Count==0)
                {
                    cids.Add(0);
                }
            }
            
            // Without both type and id, the method skips the query and returns null.
            if (type != null && id != null)
            {
                // Each clause narrows the finished contracts. Member.Id must be in emyids. With no
                // auditId, the id must be in cids. With both audit arguments, the id must equal
                // id, and any type other than 1001 also requires id. So type 1002 with id 42
                // yields contract 42 if it passes the other checks, while type 1001 without audit
                // arguments yields the first finished contract that passes them, whatever its id.
                var list = UnitWork.FindByFilter<Models.Entity.Contract>(m => m.Finished == true
                    && emyids.FindIndex(i => i == m.Member.Id) > -1
                    && (auditId == null ? cids.IndexOf(m.Id) > -1 : true)
                    && ((auditId != null && auditstep != null) ? m.Id == id : true)
                    &&  ((type != 1001 ? m.Id == id : true)));// 1001  项目合同    1002 框架合同  此处无 1002 框架合同 一说
                // Only the first match is serialized; any further matches are dropped.
                var model = list.FirstOrDefault();
                if (model != null)
                {
                    // The property handler resets Handled to false for every property and sets it
                    // only for Instructions. The entity handler appends related rows once the
                    // contract's Id is known.
                    var ret = new SysActionResult(model, (o, t) =>
                    {
                        t.Handled = false;
                        switch (t.PropName)
                        {
                            case "Instructions":
                                t.Handled = true;
                                break;
                        }
                    }, (o, a) =>
                    {
                        var id2 = a.Id;
                        if (id2 != null)
                        {
                            
                            // id2 is the serialized entity's Id, so receivable rows come from the
                            // contract actually returned, further filtered by auditor id and step
                            // equal to the arguments.
                            var arap = UnitWork.Find<ARAP>(m => m.Contract.Id == id2 && m.Type == (int)ARAPType.Receiveable &&
                            m.Auditor.Id == auditId && m.AuditStep == auditstep
                            );
                            a.JObject.Add("ArapList", JsonData(arap));
                            //根据结算的id 获取选中的发票的id
                            var invoicearap = UnitWork.Find<InvoiceARAP>(m => m.ARAP.Id == auditId);
                            a.JObject.Add("InvArapList", JsonData(invoicearap));
                            a.Handled = true;
                        }
                    });

                    // LoadModel yields the JSON string, which the async method returns directly
                    // without awaiting anything.
                    return ret.LoadModel();
                }
            }

            // Reached when arguments are missing or no contract matched; the task completes with
            // null.
            return await Task.Run(() => null as string);
        }

        /// <summary>
        /// 加载合同应付账列表
        /// </summary>
        /// <returns></returns>
        public async Task<string> LoadContractPayableList(long? id, int? type, long? auditId = null, int? auditstep = null)
        {
            //获取当前用户状态
            var emyids = new List<long>();
            // Same employee-type and contract-id preparation as the receivable loader, in swapped
            // order. Neither block reads the other's list, so the order does not matter.
            int myType = SQLHelper.GetEmployeeType();
            if (myType != 1 && myType != 0 && myType != 2)
            {
                emyids = SQLHelper.AgentEmployeeList();
                if (emyids == null || emyids.Count <= 0)
                {
                    emyids.Add(0);
                }
            }

            var curr = new Utils.MemberShip();
            var cids = new List<long>();
            if (auditId == null && !curr.IsSuperAdmin)
            {
                UnitWork.FindByFilter<Models.Entity.Contract>(m => m.Finished == true).ForEach(m =>
                {
                    cids.Add(m.Id);
                });               
                if (cids.Count == 0)
                {
                    cids.Add(0);
                }
            }

            if (type != null && id != null)
            {
                // Same contract filter as the receivable loader: employee match, cids when auditId
                // is null, and id equality when both audit arguments are given or the type is not
                // 1001.
                var list = UnitWork.FindByFilter<Models.Entity.Contract>(m => m.Finished == true 
                && emyids.FindIndex(i => i == m.Member.Id) > -1
                && (auditId == null ? cids.IndexOf(m.Id) > -1 : true)
                && ((auditId != null && auditstep != null) ? (m.Id == id) : true)
                && ((type != 1001 ? m.Id == id : true)));// 1001  项目合同    1002 框架合同  此处无 1002 框架合同 一说
                var model = list.FirstOrDefault();
                if (model != null)
                {
                    var ret = new SysActionResult(model, (o, t) =>
                    {
                        t.Handled = false;
                        switch (t.PropName)
                        {
                            case "Instructions":
                                t.Handled = true;
                                break;
                        }
                    }, (o, a) =>
                    {
                        var id2 = a.Id;
                        if (id2 != null)
                        {
                            // Payable rows of the returned contract, filtered by auditor id and
                            // step.
                            var arap = UnitWork.Find<ARAP>(m => m.Contract.Id == id2 && m.Type == (int)ARAPType.Payable 
                            && m.Auditor.Id == auditId && m.AuditStep == auditstep
                            );
                            a.JObject.Add("ArapList", JsonData(arap));
                            //费用
                            var expenses = UnitWork.Find<Models.Entity.Expenses>(m =>m.Audit.Id== id);
                            a.JObject.Add("Expenses", JsonData(expenses));
                            //根据结算的id 获取选中的发票的id
                            var invoicearap = UnitWork.Find<InvoiceARAP>(m => m.EXP.Id == auditId);
                            a.JObject.Add("ExpInvArapList", JsonData(invoicearap));
                            a.Handled = true;
                        }
                    });
                    // The JSON is built before Task.Run, which only hands the finished string back
                    // as a task result.
                    var json = ret.LoadModel();
                    return await Task.Run(() => json);
                }
            }
            return await Task.Run(() => null as string);
        }
        #endregion

        #region "[取数确认] 请求方法"

        /// <summary>
        /// 加载取数确认列表
        /// </summary>
        /// <returns></returns>
        public async Task<string> LoadDataConfirmationList(long? id, int? type, long? auditId = null, int? auditstep = null)
        {
            //获取当前用户状态
            var curr = new Utils.MemberShip();
            // Without both type and id, the method returns null.
            if (type != null && id != null)
            {
                // When both audit arguments are given, the contract must equal id. Otherwise,
                // including when only one is set, the current user must be its Auditor. A type
                // other than 1001 also requires the id.
                var list = UnitWork.FindByFilter<Models.Entity.Contract>(m => m.Finished == true
                && (auditId != null && auditstep != null ? true:m.Auditor.Id==curr.Current.Id )
                && ((auditId != null && auditstep != null) ? m.Id == id : true)
                && (type != 1001 ? m.Id == id : true));
                // 1001  项目合同    1002 框架合同  此处无 1002 框架合同 一说

                var model = list.FirstOrDefault();
                // No employee or cids filtering applies here, unlike the receivable and payable
                // loaders.
                if (model != null)
                {
                    var ret = new SysActionResult(model, (o, t) =>
                    {
                        t.Handled = false;
                        switch (t.PropName)
                        {
                            case "Instructions":
                                t.Handled = true;
                                break;
                        }
                    }, (o, a) =>
                    {
                        var id2 = a.Id;
                        if (id2 != null)
                        {
                            // No Type condition, so the contract's receivable and payable rows are
                            // returned together in ArapList.
                            var arap = UnitWork.Find<ARAP>(m => m.Contract.Id == id2
                            && m.Auditor.Id == auditId && m.AuditStep == auditstep
                            );
                            a.JObject.Add("ArapList", JsonData(arap));
                            a.Handled = true;
                        }
                    });

                    // Returned directly; the async method completes with the LoadModel string.
                    return ret.LoadModel();
                }
            }

            // Returns null when arguments are missing or nothing matched.
            return null;
        }


        /// <summary>
        /// Follows the payable loader's pattern, but id is required, no employee filter is applied,
        /// and the entity handler adds only payable rows under ArapList, with no expenses or
        /// invoice links.
        /// </summary>
        public async Task<string> LoadIntentionforPayableList(long id, int? type, long? auditId = null, int? auditstep = null)
        {
            //获取当前用户状态
            var curr = new Utils.MemberShip();
            var cids = new List<long>();
             

            var list = UnitWork.FindByFilter<Models.Entity.Contract>(m => m.Finished == true &&
            auditId == null ? cids.IndexOf(m.Id) > -1 : true && 
            ((auditId != null && auditstep != null) ? (m.Id == id) : true
                && ((type != 1001 ? m.Id == id : true)))); // 1001  项目合同    1002 框架合同  此处无 1002 框架合同 一说

            var model = list.FirstOrDefault();
            if (model != null)
            {
                // Same serialization setup as the other loaders: Instructions is marked handled
                // and every other property is left to the default.
                var ret = new SysActionResult(model, (o, t) =>
                {
                    t.Handled = false;
                    switch (t.PropName)
                    {
                        case "Instructions":
                            t.Handled = true;
                            break;
                    }
                }, (o, a) =>
                {
                    var id2 = a.Id;
                    if (id2 != null)
                    {
                        // Payable rows of the returned contract, filtered by auditor id and step
                        // equal to the arguments.
                        var arap = UnitWork.Find<ARAP>(m => m.Contract.Id == id2 && m.Type == (int)ARAPType.Payable
                        && m.Auditor.Id == auditId && m.AuditStep == auditstep
                        );
                        a.JObject.Add("ArapList", JsonData(arap));
                        a.Handled = true;
                    }
                });
                // The JSON is built first; Task.Run only wraps the finished string.
                var json = ret.LoadModel();
                return await Task.Run(() => json);
            }
            // The task completes with null when no contract matched.
            return await Task.Run(() => null as string);
        }

        /// <summary>
        /// Receivable counterpart of the method above, and it builds no contract id list. With both
        /// audit arguments, the contract must equal id; otherwise a type other than 1001 requires
        /// id, and type 1001 accepts the first finished contract.
        /// </summary>
        public async Task<string> LoadIntentionforReceivableList(long id, int? type, long? auditId = null, int? auditstep = null)
        {
            //获取当前用户状态
            var curr = new Utils.MemberShip();

            var list = UnitWork.FindByFilter<Models.Entity.Contract>(m => m.Finished == true
            && ((auditId != null && auditstep != null) ? (m.Id == id) : true
            && ((type != 1001 ? m.Id == id : true))));// 1001  项目合同    1002 框架合同  此处无 1002 框架合同 一说

            var model = list.FirstOrDefault();
            if (model != null)
            {
                // Instructions is marked handled and every other property keeps Handled false.
                var ret = new SysActionResult(model, (o, t) =>
                {
                    t.Handled = false;
                    switch (t.PropName)
                    {
                        case "Instructions":
                            t.Handled = true;
                            break;
                    }
                }, (o, a) =>
                {
                    var id2 = a.Id;
                    if (id2 != null)
                    {
                        // Receivable rows of the returned contract, filtered by auditor id and
                        // step.
                        var arap = UnitWork.Find<ARAP>(m => m.Contract.Id == id2 && m.Type == (int)ARAPType.Receiveable
                        && m.Auditor.Id == auditId && m.AuditStep == auditstep
                        );
                        a.JObject.Add("ArapList", JsonData(arap));
                        a.Handled = true;
                    }
                });

                // Returned directly from the async method without awaiting.
                return ret.LoadModel();
            }

            // Returns null when no finished contract matched the filter.
            return null;
        }
        #endregion
    }
}
