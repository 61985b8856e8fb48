/*
 * Serves two office actions for articles. ArticlesNotic reads the newest non-recycled articles in
 * three groups through a data-auth filtered query and returns them as JSON, passing an AddBy
 * parser to ToJson. ArticlesAdd checks the add permission, saves the article with its author and
 * time, and records a MessageFlow. Then, only if the article can be published, it builds push text
 * from the type name, title and a shortened summary and sends it through BPushApi. Push errors are
 * caught and reported in the returned message, while the saved article and flow remain.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public partial class OfficeController : BaseController
    {
        private Action<SysActionResult> articlesNoticeParser;

        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult ArticlesNotic(ICBCRMQueryFactory factory)
        {
            // Stays 0 when no non-recycled type is named 通知, so the notice query then matches only
            // articles whose TypeId is 0.
            long notice_cid = 0;
            List<Articles> noticeList,proList,hotList;
            //获取熏新闻栏目
            ArticlesType type = factory.Query<ArticlesType>().FirstOrDefault(x => x.Name == "通知" && x.InRecycleBin == false);
            if (type != null) {
                notice_cid = type.Id;
            }
            //获取熏新闻
            noticeList = factory.Query<Articles>(false, new DataAuthAdapterMetaData(4020100L, "AddUserId", "")).Where(x => x.InRecycleBin == false && x.TypeId == notice_cid).OrderByDescending(x => x.AddTime).Take(4).ToList();

            // Each list sorts by AddTime newest first and is capped: four notice items, four
            // project items and ten hot items. The project and hot lists match on Category text,
            // not TypeId.
            proList = factory.Query<Articles>(false, new DataAuthAdapterMetaData(4020100L, "AddUserId", "")).Where(x => x.InRecycleBin == false && x.Category.Contains("项目")).OrderByDescending(x => x.AddTime).Take(4).ToList();

            hotList = factory.Query<Articles>(false, new DataAuthAdapterMetaData(4020100L, "AddUserId", "")).Where(x => x.InRecycleBin == false && x.Category.Contains("热点")).OrderByDescending(x => x.AddTime).Take(10).ToList();
            // articlesNoticeParser is set to the AddBy parser the first time, before being passed to ToJson.
            if (articlesNoticeParser == null)
            {
                articlesNoticeParser = ParseAddByAction;
            }
            return ToJson(true, "", "", new
            {
                noticeList = noticeList,
                proList = proList,
                hotList = hotList
            }, articlesNoticeParser);
        }
        //新增新闻
        [HttpPost]
        [ValidateInput(false)]
        [SysLogFilter("新增新闻")]
        public ActionResult ArticlesAdd(ICBCRMQueryFactory factory, Articles model, MemberShip memberShip)
        {
            //判断是否存在新增权限
            bool HasAuth = memberShip.HasAuthorize(4020102L, 0, AuthCheckBehavior.Return);
            if (!HasAuth)
            {
                // Returns before anything is saved.
                return ToJson(false, "没有权限操作", "");
            }
            string message = "";
            model.AddBy = memberShip.Current; model.AddTime = DateTime.Now;
            // The article is stored before the type lookup, message flow and push, so later
            // failures do not undo it.
            model.Save(null);
            ArticlesType type = null;
            long? cid = model.TypeId;
            // A null or non-positive TypeId leaves type null, and the push text has no type prefix.
            if (cid > 0)
            {
                type = factory.Query<ArticlesType>().FirstOrDefault(x => x.Id == cid);
            }
            //发送消息
            MessageFlow flow = MessageFlow.CreateModel(memberShip.Current, model, "新闻发布");
            // The flow is submitted before any push, so a failed push leaves it recorded.
            factory.Repository.Save(flow, null, "");
            factory.Repository.SubmitChange();
            bool pushed = false;
            if (model.CanPublish)
            {
                try
                {
                    //推送消息开始
                    ClientFlage flage = LicenseHelper.GetFlag();
                    // Uses the license flag's CmyCode and falls back to "Android" when either the
                    // flag or the code is null.
                    String Climent_Type = flage?.CmyCode;//  客户端类型
                    if (Climent_Type == null)
                    {
                        Climent_Type = "Android";
                    }
                    string title = "";
                    if (type != null && !type.Name.IsNull())
                    {
                        title = type.Name + "：";
                    }
                    // For example, type "通知" and title "T" give "通知：T", and a non-empty summary is
                    // appended after a CRLF.
                    string Content = title + model.Title;
                    // Uses Content when Summary.IsNull(), then strips HTML and cuts the text to 50
                    // with a "..." suffix.
                    string summary = model.Summary.IsNull() ? model.Content : model.Summary;
                    summary = StringHelper.CutString(StringHelper.RemoveHtml(summary), 50, "...");
                    if (!summary.IsNull())
                    {
                        Content = Content + "\r\n" + summary;
                    }
                    BPushResult push = BPushApi.Push(Climent_Type, Content, model.Id.ToString(), 1);
                    // pushed stays false when CanPublish is false or the push throws.
                    pushed = push.Ok;
                    if (push.Ok)
                    {
                        message += "新闻推送成功";
                    }
                    else
                    {
                        message += "新闻推送失败:" + push.ErrorMsg;
                    }
                }
                catch (Exception ex)
                {
                    message += "新闻推送失败:" + ex.Message;


                }
            }
            // Reports success even when the push fails, with the push outcome carried in message
            // and pushed, and CanPublish sent back as pause.
            return ToJson(true, message, "", new
            {
               model.Id,
               pause=model.CanPublish,
               pushed
            });
        }
    }
}
