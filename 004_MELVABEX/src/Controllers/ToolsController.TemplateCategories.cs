/*
 * Serves the message template category tree and a resume text parser as JSON. The category list
 * returns either the top-level categories or one node with its direct children, paired with the
 * caller's add, delete and modify permissions. Add and update check permission first, turn a
 * parent id of zero or below into no parent, and then persist the bound model. The resume action
 * splits pasted text into lines, runs the analyser on them, and maps its fields into a Resume,
 * turning degree and marital text into dictionary entry ids from a single query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using MELVABEX.Models;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using MELVABEX.Utility.ResumeTextAnalyse;
using MELVABEX.Utility;
using System.Net.Mail;
using System.Runtime.CompilerServices;

using Brivenex.QDF.LinqToHqlProvider;


namespace MELVABEX.Controllers
{
    public partial class ToolsController : BaseController
    {
        /// <summary>
        /// These constants are passed to ToJson as the message and status; SERIALIZE_DATA carries
        /// the same "200" that other calls here pass as a literal.
        /// </summary>
        private const string ACTION_NOTICE_SUCCEED = "succeed";
        private const string ACTION_NOTICE_DENIED = "denied";
        private const string SERIALIZE_DATA = "200";
        #region 通用


        #region 信息模板分类子列表
        /// <summary>
        /// 信息模板分类子列表
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="curr"></param>
        /// <param name="id">上级id，查一级数据的时候传0</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        [SysLogFilter("查看信息模板分类子列表")]
        public ActionResult MessageTmplCategorySublist(ICBCRMQueryFactory factory, MemberShip curr, long id = 0)
        {
            var query = factory.Create<MessageTmplCategory>();
            List<MessageTmplCategory> data;
            // Permissions are evaluated on every call and returned with the data in both branches,
            // whether or not the user may perform those actions.
            var feature = new
            {
                add = curr.HasAuthorize(EnumUtils.GetValue(AuthorizationCode.信息模板分类_新增)),
                delete = curr.HasAuthorize(EnumUtils.GetValue(AuthorizationCode.信息模板分类_删除)),
                modify = curr.HasAuthorize(EnumUtils.GetValue(AuthorizationCode.信息模板分类_修改))
            };
            // With id 0 or below, a row counts as a root when it has no parent, its parent id is
            // 0, or it points to itself; roots are ordered by Sort.
            if (id <= 0)
            {
                //１级列表
                data = query.Where(o => o.Parent == null || o.Parent.Id == 0 || o.Parent.Id == o.Id)
                    .OrderBy(o => o.Sort).ToList();
                return ToJson(true, "", "200", new Tuple<dynamic, List<MessageTmplCategory>>(feature, data));
            }
            // For id 5, this returns node 5 itself plus the rows whose parent is 5, but not deeper
            // descendants. Children share Parent.Id 5, so after grouping by parent id they are
            // ordered by Sort.
            data = query.Where(o => o.Id == id || o.Parent.Id == id)
                .OrderBy(o => o.Parent.Id).ThenBy(o => o.Sort).ToList();
            return ToJson(true, "", "200", new Tuple<dynamic, List<MessageTmplCategory>>(feature, data));
        }
        #endregion

        #region 新增短信模板分类
        /// <summary>
        /// 新增短信模板分类
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        [SysLogFilter("新增信息模板分类")]
        public ActionResult MessageTmplCategoryAdd(MessageTmplCategory model, MemberShip memberShip)
        {
            var pass = memberShip.HasAuthorize(EnumUtils.GetValue(AuthorizationCode.信息模板分类_新增));
            if (!pass)
            {
                // A denied request saves nothing and echoes the bound model's Id with a false
                // flag.
                return ToJson(pass, ACTION_NOTICE_DENIED, SERIALIZE_DATA, model.Id);
            }
            //一级
            if (!model.ParentId.HasValue)
            {
                // A model without ParentId is saved as a first-level category without further
                // checks.
                model.Save();
                // pass is true here, so the succeed message is the one returned.
                return ToJson(pass, pass ? ACTION_NOTICE_SUCCEED : ACTION_NOTICE_DENIED, SERIALIZE_DATA, model.Id);
            }

            var parentId = model.ParentId;
            //如果添加的不是一级分类则判断父级id对应的节点等级是否是一级节点
            if (parentId.Value <= 0)
            {
                // A parent id of 0 or below is treated as "no parent", so the category is stored
                // as first level; id 0 can never be used as a parent here.
                model.ParentId = null;
                model.Parent = null;
            }

            // A positive ParentId is kept as bound and saved unchanged.
            model.Save();
            return ToJson(pass, pass ? ACTION_NOTICE_SUCCEED : ACTION_NOTICE_DENIED, SERIALIZE_DATA, model.Id);
        }
        #endregion
        #region 编辑短信模板分类
        /// <summary>
        /// 编辑短信模板分类
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        [SysLogFilter("编辑信息模板分类")]
        public ActionResult MessageTmplCategoryUpdate(MessageTmplCategory model, long id, MemberShip memberShip)
        {
            var pass = memberShip.HasAuthorize(EnumUtils.GetValue(AuthorizationCode.信息模板分类_修改));
            if (!pass)
            {
                // As on add, a denied update writes nothing.
                return ToJson(pass, ACTION_NOTICE_DENIED, SERIALIZE_DATA, model.Id);
            }
            //一级
            if (!model.ParentId.HasValue)
            {
                // Update persists the bound model as it arrived from the request.
                model.Update();
                return ToJson(pass, pass ? ACTION_NOTICE_SUCCEED : ACTION_NOTICE_DENIED, SERIALIZE_DATA, model.Id);
            }

            var parentId = model.ParentId;
            //如果添加的不是一级分类则判断父级id对应的节点等级是否是一级节点
            if (parentId.Value <= 0)
            {
                // Same rule as on add: a parent id of 0 or below clears both the id and the
                // navigation property, turning the node into a first-level category.
                model.ParentId = null;
                model.Parent = null;
            }

            model.Update();
            return ToJson(pass, pass ? ACTION_NOTICE_SUCCEED : ACTION_NOTICE_DENIED, SERIALIZE_DATA, model.Id);
        }

        #endregion
        #endregion

        #region 简历文本分析
        /// <summary>
        /// 获取简历文本分析
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult GetResumeByTextAnalyse(MemberShip user, ICBCRMQueryFactory factory, string personResumeText)
        {
            AnalyseResume analyser = new AnalyseResume();
            // Splitting on both CRLF and LF handles either line ending. StringSplitOptions.None
            // keeps blank lines, so each index in FullLines matches a line of the pasted text.
            analyser.FullLines = personResumeText.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

            // Analyse works from FullLines, so that array must be assigned before this call.
            DataPersonResume data = analyser.Analyse();
            Resume r = new Resume();
            r.Name = data.Name;
            r.HomePlace = data.HomePlace;
            r.Professional = data.Professional;
            r.Ministry = data.Ministry;
            r.Company = data.Company;
            r.Position = data.Position;
            r.Worktime = data.Worktime;
            long DEGREEID = 100004;
            long MARRYID = 100203;
            // One query loads the entries of both dictionaries, and the lookups below filter this
            // list in memory instead of querying again.
            List<DictionaryData> dictionaryList = factory.Create<DictionaryData>().Where(m => m.DictionaryId == DEGREEID || m.DictionaryId == MARRYID).ToList();

            DictionaryData dictionaryData;
            // The male character maps to 0 and the female character to 1. Any other value leaves
            // Sex at its default.
            if (data.Sex == '男')
            {
                r.Sex = 0;
            }
            else if (data.Sex == '女')
            {
                r.Sex = 1;
            }
            // The parsed degree text is looked up among the degree entries; a text with no entry
            // leaves Degree unset.
            dictionaryData = dictionaryList.Find(m => m.DictionaryId == DEGREEID && m.Data == data.DegreeText);
            if (dictionaryData != null)
            {
                r.Degree = dictionaryData.Id;
            }
            r.Birthday = data.Birthday;
            // Only the year of the graduation date is kept; a missing date gives null.
            r.Graduate = data.Graduate?.Year;
            // Same lookup for marital status among the marriage entries.
            dictionaryData = dictionaryList.Find(m => m.DictionaryId == MARRYID && m.Data == data.Marry);
            if (dictionaryData != null)
            {
                r.IsMarry = dictionaryData.Id;
            }
            // Height is copied only when the analyser parsed a numeric value.
            if (data.HightInt != null)
            {
                r.Height = data.HightInt.Value;
            }
            // The Resume is projected into an anonymous object with camelCase names, which becomes
            // the JSON data payload.
            var res = new
            {
                name = r.Name,
                birthday = r.Birthday,
                homePlace = r.HomePlace,
                graduate = r.Graduate,
                professional = r.Professional,
                ministry = r.Ministry,
                company = r.Company,
                position = r.Position,
                worktime = r.Worktime,
                height = r.Height,
                isMarry = r.IsMarry,
                sex = r.Sex,
                degree = r.Degree
            };
            return ToJson(true, "", "200", res);
        }
        #endregion
    }
}
