/*
 * Renders the HR pages, each of which only returns its view, and handles three posted forms for
 * employment and leave records. Every post goes through Parse. Parse either returns the form
 * fields as a dictionary or writes them onto a loaded entity by matching property names, and it
 * reports the first field that fails to convert. When parsing succeeds, handlers are attached to
 * the result's OnParseProp and OnParseEntity events to turn group and role values into title/value
 * JSON objects. Parse and SubmitJson share the parsedModel field: Parse sets it on success, and
 * SubmitJson stores it and then clears it.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utils;
using NHibernate;
using NHibernate.Criterion;
using MELVABEX.Models.Entity;
using Newtonsoft.Json.Linq;
using Common.Logging;
using FluentValidation.Results;
using FluentValidation;
using NHibernate.Transform;
using System.Web.Security;
using NHibernate.Exceptions;
using NHibernate.Hql.Ast.ANTLR.Tree;
using NPOI.HPSF;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Newtonsoft.Json;
namespace MELVABEX.Controllers
{
    public partial class HRController : BaseController
    {
        #region 人员聘用信息管理

        /// <summary>
        /// 人员入职/离职页面跳转
        /// </summary>
        /// <returns></returns>
        public ActionResult EntryOrDimission()
        {
            return View();
        }

        #endregion

        #region 人员档案管理

        /// <summary>
        /// 档案管理页面跳转
        /// </summary>
        /// <returns></returns>
        public ActionResult ArchivesView()
        {
            return View();
        }

        #endregion
        #region 服务器地址

        /// <summary>
        /// ftp跳转#1
        /// </summary>
        /// <returns></returns>
        public ActionResult FtpHomeView()
        {
            return View();
        }

        /// <summary>
        /// ftp跳转#2
        /// </summary>
        /// <returns></returns>
        public ActionResult FtpHome2View()
        {
            return View();
        }

        /// <summary>
        /// ftp跳转#3
        /// </summary>
        /// <returns></returns>
        public ActionResult FtpHome3View()
        {
            return View();
        }
        #endregion

        #region 常用帐号及密码

        public ActionResult AccountsView()
        {
            return View();
        }
        public ActionResult AddOrEditAccountsView()
        {
            return View();
        }
        #endregion

        #region 许可证信息

        public ActionResult LicenceView()
        {
            return View();
        }

        #endregion

        #region 招聘信息管理

        public ActionResult RecruitView()
        {
            return View();
        }
        #endregion

        #region 人员聘用服务

        [HttpPost]
        [ValidateInput(false)]
        public ActionResult ParseEntityHandle(FormCollection form)
        {
            var factory = MELVABEXAppContext.GetQueryFactory();
            // All recruit posts are loaded once, up front, so the role handler can look ids up in
            // memory instead of querying for each property.
            var post = factory.Create<RecruitPost>().ToList();
            // No model is passed, so Data is the form's fields as a string dictionary and Result
            // is true.
            var ret = Parse(form);
            if (ret.Result)
            {
                ret.OnParseProp += (sender, args) =>
                {
                    //组信息实体解析
                    if (args.PropName.Equals("group"))
                    {
                        // The group value must already be a User here; its FullName and Id become
                        // the title and value.
                        var group = args.Val as User;
                        var jo = new JObject();
                        jo.Add("title", group.FullName.ToString());
                        jo.Add("value", group.Id);
                        args.JObject.Add(args.PropName, jo);
                        args.Handled = true;
                    }
                    //角色信息解析
                    if (args.PropName.Equals("role"))
                    {
                        // A null role returns with Handled unset, while an empty string is marked
                        // handled with nothing added.
                        if (args.Val == null) return;
                        if (args.Val.ToString() != "")
                        {
                            var rid = long.Parse(args.Val.ToString());
                            // An id that matches no loaded post returns before Handled is set.
                            var recruitPost = post.FirstOrDefault(w => w.Id == rid);
                            if (recruitPost == null) return;

                            var jo = new JObject();
                            jo.Add("title", recruitPost.Name);
                            jo.Add("value", recruitPost.Id);
                            // The match is written under the key "post", not "role": role "12"
                            // with a post whose Id is 12 and whose Name is Clerk gives post
                            // {title: Clerk, value: 12}.
                            args.JObject.Add("post", jo);

                        }
                        args.Handled = true;
                    }
                };
            }
            return ret;
        }

        #endregion

        #region 员工离职信息管理


        [HttpPost]
        [ValidateInput(false)]
        public ActionResult UpdateEmployeeLeaveHandle(FormCollection form)
        {
            var factory = MELVABEXAppContext.GetQueryFactory();
            // The id field is required and must be numeric; a missing or non-numeric id throws
            // before anything is loaded.
            var id = long.Parse(form.Get("id"));
            var model = factory.Create<EmployeeArchive>()
                    .Where(x => x.Id == id)
                    .FirstOrDefault();

            // If no archive has that id, model is null and Parse falls back to the dictionary
            // form, so this call does not set parsedModel.
            var ret = Parse(form, model: model);
            if (ret.Result)
            {
                // SubmitJson runs each time an entity is parsed, with the application's query factory.
                ret.OnParseEntity += (sender, args) =>
                    {
                        #region json序列化类型

                        // Only the first call after a successful Parse stores anything, because
                        // SubmitJson clears parsedModel.
                        SubmitJson(factory);

                        #endregion
                    };
                ret.OnParseProp += (sender, args) =>
                    {
                        //归属组
                        if (args.PropName.Equals("group"))
                        {
                            // A null or empty group value is skipped; otherwise it must be numeric
                            // text, and a non-numeric value throws here.
                            if (args.Val == null || args.Val.ToString() == "") return;
                            var rid = long.Parse(args.Val.ToString());
                            // The group is queried each time this property is seen, unlike the
                            // in-memory post lookup; an unknown id returns without setting
                            // Handled.
                            var group = factory.Create<Group>().Where(w => w.Id == rid).FirstOrDefault();
                            if (group == null) return;

                            var jo = new JObject();
                            jo.Add("title", group.Name);
                            jo.Add("value", group.Id);
                            args.JObject.Add("group", jo);
                            args.Handled = true;
                        }
                    };
            }
            return ret;
        }

        [HttpPost]
        [ValidateInput(false)]
        public ActionResult LeaveHandle(FormCollection form)
        {
            var factory = MELVABEXAppContext.GetQueryFactory();
            // Parse is called without a model, so it leaves parsedModel as it was, and SubmitJson
            // stores that field only when it is non-null.
            var ret = Parse(form);
            if (ret.Result)
            {
                ret.OnParseEntity += (sender, args) =>
                {
                    #region json序列化类型

                    SubmitJson(factory);

                    #endregion

                };
                ret.OnParseProp += (sender, args) =>
                {
                    //用户查询信息解析
                    if (args.PropName.Equals("group"))
                    {
                        if (args.Val == null || args.Val.ToString() == "") return;
                        var rid = long.Parse(args.Val.ToString());
                        var group = factory.Create<Group>().Where(w => w.Id == rid).FirstOrDefault();
                        if (group == null) return;

                        var jo = new JObject();
                        jo.Add("title", group.Name);
                        jo.Add("value", group.Id);
                        args.JObject.Add("group", jo);
                        args.Handled = true;
                    }
                };
            }
            return ret;
        }

        #endregion

        /// <summary>The posted form as the reply's data: its values put onto the model's properties of the same
        /// name when a model is given, else the form's fields themselves; a value that doesn't convert fails it.</summary>
        private SysActionResult Parse(FormCollection form, object model = null)
        {
            // Result starts true, and only the conversion catch below turns it false.
            var ret = new SysActionResult { Result = true };
            if (model == null)
            {
                // Without a model every key is kept, id included, each mapped to its raw string.
                ret.Data = form.AllKeys.ToDictionary(k => k, k => (object)form.Get(k));
                return ret;
            }
            foreach (var key in form.AllKeys)
            {
                // Form keys match property names case-insensitively, so a key "name" finds a
                // property Name.
                var prop = model.GetType().GetProperty(key, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
                // Unknown or read-only properties are skipped, and the id key is never written, so
                // the posted form cannot change which record the model is.
                if (prop == null || !prop.CanWrite || key.Equals("id", StringComparison.OrdinalIgnoreCase)) continue;
                // A nullable property converts to its underlying type, so "5" for a long? property
                // becomes 5L.
                var type = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                var text = form.Get(key);
                // Empty text sets a non-string property to null, while a string property keeps the
                // empty text. Types deriving from Basic<long> are read by id through FindById, and
                // everything else goes through Convert.ChangeType, where "abc" into an int throws
                // FormatException.
                try
                {
                    // A reference (the archive's group) is posted as its id: it is the stored record.
                    prop.SetValue(model, string.IsNullOrEmpty(text) && type != typeof(string) ? null
                        : typeof(Basic<long>).IsAssignableFrom(type) ? MELVABEXAppContext.GetQueryFactory().NRepository.FindById(type, long.Parse(text))
                        : Convert.ChangeType(text, type));
                }
                catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
                {
                    // The first failing key is reported in Message and parsing stops. Properties
                    // set before it stay changed on the model, neither Data nor parsedModel is
                    // set, and exceptions of other types are not caught.
                    ret.Result = false;
                    ret.Message = key;
                    return ret;
                }
            }
            // Success sets both the reply's data and the field that SubmitJson reads.
            ret.Data = parsedModel = model;
            return ret;
        }

        /// <summary>The model the last Parse put the posted values onto.</summary>
        private object parsedModel;

        /// <summary>Stores the model the parse changed through the factory.</summary>
        private void SubmitJson(ICBCRMQueryFactory factory)
        {
            // Nothing is stored when no model has been parsed or it was already submitted.
            if (parsedModel == null) return;
            factory.Repository.Update(parsedModel);
            factory.Repository.SubmitChange();
            // Clearing the field keeps a later call from updating the same model again.
            parsedModel = null;
        }
      }
}
