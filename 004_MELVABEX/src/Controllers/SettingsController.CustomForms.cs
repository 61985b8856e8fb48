/*
 * Manages the customer form partials (_ExpandoForm.cshtml and _ExpandoDetail.cshtml) under
 * Views/Customers, and also serves the check-in time settings. A shared setting (SharedTemplate /
 * SharedTemplateOpid) holds "Default" or "Custom" and decides how the partials are produced.
 * "Default" copies fixed template text from App_Data over them. "Custom" rebuilds them by
 * rendering the Settings templates with the module's active custom fields. The field edit, delete
 * and regenerate actions rebuild the partials right after changing the fields, so the pages match
 * the database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using MELVABEX.Models;
using FluentValidation;
namespace MELVABEX.Controllers
{
    public partial class SettingsController : BaseController
    {

        /// <summary>
        /// 还原系统默认表单
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("还原系统默认表单")]
        public ActionResult RenderSysDefault(MemberShip memberShip, ICBCRMQueryFactory factory)
        {
                // Permission 9200003 guards restoring the default form; without it the setting and
                // the files stay untouched.
                bool check = checkSettingAuth(memberShip, 9200003L);
                if (!check)
                {
                    return ToJson(false, "没有权限", "");
                }
                // These keys must match the ones read in AutoCreateCustomerTmpl, or startup
                // regeneration would ignore this restore.
                string id = "SharedTemplate";
                string opid = "SharedTemplateOpid";
                // GetConfig returns null when the setting row does not exist yet, which is handled
                // below.
                SettingConfigs configs = new SettingConfigs { Repository = factory.NRepository }.GetConfig(id, opid);

                //如果没有该对象的配置参数，则先创建配置参数
                if (configs == null)
                {
                    configs = new SettingConfigs { Repository = factory.NRepository };
                    configs.Cname = id;
                    configs.Name = opid;
                    configs.Value = "Default";
                    configs.Save(null);
                }
                else if (configs.Value != "Default")
                {
                    // Flips the mode to "Default" so that later calls to AutoCreateCustomerTmpl
                    // copy the default files instead of rendering custom fields.
                    configs.Value = "Default";
                    factory.Repository.Update(configs, "", null);
                    factory.Repository.SubmitChange();
                }

                // Runs in every permitted case, so the files are rewritten even when the setting
                // was already "Default".
                CreateDefaultTmpl(factory);
                return ToJson(true, "还原成功", "");
                
        }

        /// <summary>
        /// 在系统默认表单中创建一张客户表单
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateDefaultTmpl(ICBCRMQueryFactory factory)
        {
            // Failures here (a missing default template or a write error) are only logged, so
            // callers such as RenderSysDefault still report success.
            try
            {
                string formPath = Server.MapPath("~/Views/Customers/_ExpandoForm.cshtml");
                string detailPath = Server.MapPath("~/Views/Customers/_ExpandoDetail.cshtml");
                string defaultFormPath = Server.MapPath("~/App_Data/Templates/_ExpandoForm.default.txt");
                string defaultDetailPath = Server.MapPath("~/App_Data/Templates/_ExpandoDetail.default.txt");
                // Both templates are read before either target is written, so a missing source
                // file leaves both partials unchanged.
                string formHtml = System.IO.File.ReadAllText(defaultFormPath);
                string detailHtml = System.IO.File.ReadAllText(defaultDetailPath);
                SaveHtmlToTxtFile(formPath, formHtml);
                SaveHtmlToTxtFile(detailPath, detailHtml);
            }
            catch (Exception ex)
            {
                MELVABEXAppContext.log.Error("系统默认表单error:", ex);
            }
        }


        /// <summary>
        /// 编辑自定义字段
        /// </summary>
        /// <param name="id">自定义字段Id</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("编辑自定义字段")]
        [HttpPost]
        public ActionResult EditExpandoField(ExpandoFields model, long id, MemberShip curr, ICBCRMQueryFactory factory)
        {
            // Trial accounts are refused before any check. Others need permission 9200003, checked
            // against the user who added the field.
            bool success = curr.Current.IsTryAccount ? false : curr.HasAuthorize(9200003L, model.AddBy.Id, AuthCheckBehavior.Return);
            
            if (success)
            {
                // The module is read before Update, and the view for that module is then rebuilt
                // from the stored fields.
                string module = model.Module;
                model.Update();
                //重新生成表单页面
                RenderView(factory, module);
            }
            return ToJson(success, success ? "编辑成功" : "没有权限编辑字段", "");
        }


        /// <summary>
        /// 删除自定义字段
        /// </summary>
        /// <param name="id">自定义字段Id</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        [SysLogFilter("删除自定义字段")]
        public ActionResult DelExpandoField(ExpandoFields model, long id, IList<long> ids, MemberShip curr, ICBCRMQueryFactory factory)
        {
            // Deleting uses permission 9200004, not the edit permission 9200003; trial accounts
            // are refused first.
            bool success = !curr.Current.IsTryAccount && curr.HasAuthorize(9200004L, model.AddBy.Id, AuthCheckBehavior.Return);
            if (success)
            {
                // Fields are soft-deleted into the recycle bin, and RenderView filters on
                // InRecycleBin, so they leave the rebuilt form. The view is always rebuilt for
                // "SXCustomers", whatever module the fields belong to.
                model.MoveToRecycleBin(ids);
                //重新生成表单页面
                RenderView(factory, "SXCustomers");
            }
            return ToJson(success, success ? "删除成功" : "没有权限删除字段", "");
        }

        /// <summary>
        /// 重新生成自定义字段表单视图
        /// </summary>
        /// <param name="factory"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RenderView(ICBCRMQueryFactory factory, string module)
        {
            // 获取数据库中表单字段数据
            var list = factory.Create<ExpandoFields>()
                .Where(p => p.Module == module && p.InRecycleBin == false && p.IsAvailable == true).ToList();
            // Every module writes to the same two Customers partials.
            string formPath = Server.MapPath("~/Views/Customers/_ExpandoForm.cshtml");
            string detailPath = Server.MapPath("~/Views/Customers/_ExpandoDetail.cshtml");
            // With no active fields, both partials are emptied instead of rendered, so no stale
            // field markup remains.
            if (list.Count <= 0)
            {
                SaveHtmlToTxtFile(formPath, "");
                SaveHtmlToTxtFile(detailPath, "");
                return;
            }
            // The field list is the model of both Settings templates. Their output replaces the
            // partials outright, and a missing template throws from RenderViewToString.
            string formHtml = RenderViewToString(ControllerContext, "~/Views/Settings/ExpandoFormTmpl.cshtml", list, ViewData, TempData);
            SaveHtmlToTxtFile(formPath, formHtml);
            string detailHtml = RenderViewToString(ControllerContext, "~/Views/Settings/ExpandoDetailTmpl.cshtml", list, ViewData, TempData);
            SaveHtmlToTxtFile(detailPath, detailHtml);
        }

        /// <summary>
        /// 生成并修改自定义字段内容
        /// </summary>
        /// <param name="factory"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void AutoCreateCustomerTmpl(ICBCRMQueryFactory factory)
        {
            string id = "SharedTemplate";
            string opid = "SharedTemplateOpid";
            // Same setting keys as RenderSysDefault. This method only reads the mode and never
            // writes the setting.
            SettingConfigs configs = new SettingConfigs { Repository = factory.NRepository }.GetConfig(id, opid);
            MELVABEXAppContext.log.Error("生成系统表单 start.");

            // When no setting exists yet, the default templates are used, the same as for
            // "Default".
            if (configs == null)
            {
                MELVABEXAppContext.log.Error("生成系统表单 nothing yet.");
                CreateDefaultTmpl(factory);
                return;
            }
            MELVABEXAppContext.log.Error("生成系统表单 " + (configs.Value == "Custom" ? "custom." : "default."));
            // Only the exact value "Custom" selects rendering. Any other value, including
            // "Default", falls back to copying the defaults.
            if (configs.Value == "Custom")
            {
                RenderView(factory, "SXCustomers");
            }
            else
            {
                CreateDefaultTmpl(factory);
            }
        }

        /// <summary>
        /// Regenerates the form partials for the given module on request, guarded by permission
        /// 9200003 like RenderSysDefault.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        [SysLogFilter("生成自定义字段页面")]
        public ActionResult RenderTmpl(string module, MemberShip curr, ICBCRMQueryFactory factory)
        {
            bool check = checkSettingAuth(curr, 9200003L);
            if (!check)
            {
                return ToJson(false, "没有权限", "");
            }
            RenderView(factory, module);
            return ToJson(true, "操作成功", "");
        }

        /// <summary>
        /// 查看考勤时间设置
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("查看考勤时间设置")]
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult CheckInTime(ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            // Returns every check-in config not in the recycle bin. ParseAddByAction shapes each
            // row when it is serialized to JSON.
            var checkin = factory.Query<CheckInConfig>().Where(p => p.InRecycleBin == false).ToList();
            return ToJson(true, "", "", checkin, ParseAddByAction);
        }

        /// <summary>Writes html to the file at path (UTF-8), making its folder when missing.</summary>
        private void SaveHtmlToTxtFile(string path, string html)
        {
            // CreateDirectory does nothing when the folder already exists, so this is safe to call
            // on every write.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Any existing file is overwritten, and a null html is written as an empty file.
            System.IO.File.WriteAllText(path, html ?? "", System.Text.Encoding.UTF8);
        }

        /// <summary>Renders the view at viewPath with model and returns the text it writes.</summary>
        private static string RenderViewToString(ControllerContext context, string viewPath, object model, ViewDataDictionary viewData, TempDataDictionary tempData)
        {
            // The view is looked up by its full path, with no master page.
            var result = ViewEngines.Engines.FindView(context, viewPath, null);
            if (result.View == null)
                throw new InvalidOperationException("view not found: " + viewPath);
            // The view data is copied from the caller's and given the field list as its model, so
            // the controller's own ViewData.Model is left unchanged.
            var data = new ViewDataDictionary(viewData) { Model = model };
            using (var writer = new StringWriter())
            {
                result.View.Render(new ViewContext(context, result.View, data, tempData, writer), writer);
                // The view is released back to its engine after rendering, before the captured
                // text is returned.
                result.ViewEngine.ReleaseView(context, result.View);
                return writer.ToString();
            }
        }
    }
}
