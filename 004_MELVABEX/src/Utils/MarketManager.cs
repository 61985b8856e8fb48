using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brivenex.QDF.Core.Collections;
using Brivenex.QDF.IDAL;
using MELVABEX.Models.Entity;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Utils
{
    /// <summary>The market activities, campaigns, surveys and survey feedback of MarketController.MarketManagement, kept through the application's repository.</summary>
    public static class MarketManager
    {
        private static IRepository Repository
        {
            get { return MELVABEXAppContext.GetQueryFactory().NRepository; }
        }

        private static T Find<T>(long id) where T : Basic<long>
        {
            return Repository.FindById(typeof(T), id) as T;
        }

        private static List<T> All<T>() where T : Basic<long>
        {
            return new EntityBiz<T>().FindAll().ToList();
        }

        /// <summary>A result whose linked records are written as their ids (the serializer would follow them without end).</summary>
        private static SysActionResult Answer(object data)
        {
            var ret = new SysActionResult { Result = data != null, Data = data };
            ret.OnParseProp += (sender, args) =>
            {
                if (args.Handled || !(args.Entity is Basic<long>)) return;
                var one = args.Val as Basic<long>;
                var many = args.Val as IEnumerable<Basic<long>>;
                if (one != null)
                    args.JObject[args.PropName] = new JObject(new JProperty("Id", one.Id));
                else if (many != null)
                    args.JObject[args.PropName] = new JArray(many.Select(m => new JObject(new JProperty("Id", m.Id))));
                else
                    return;
                args.Handled = true;
            };
            return ret;
        }

        /// <summary>One page of the rows, newest first.</summary>
        private static SysActionResult Page<T>(IEnumerable<T> rows, QueryPage page) where T : Basic<long>
        {
            var list = rows.OrderByDescending(r => r.Id).ToList();
            var index = Math.Max(page == null ? 1 : page.PageIndex, 1);
            var size = page == null || page.PageSize <= 0 ? Math.Max(list.Count, 1) : page.PageSize;
            return Answer(new Pagers<T>(list.Skip((index - 1) * size).Take(size).ToList(), index, size, list.Count));
        }

        private static bool Within(DateTime? time, DateTime? begin, DateTime? end)
        {
            return (begin == null || time >= begin) && (end == null || time <= end);
        }

        private static IList<User> Stored(IEnumerable<User> users)
        {
            return (users ?? new User[0]).Select(u => Find<User>(u.Id)).Where(u => u != null).ToList();
        }

        private static SysActionResult Save<T>(T obj, User user) where T : Basic<long>
        {
            obj.Id = 0;
            obj.AddBy = user;
            obj.AddTime = DateTime.Now;
            Repository.Save(obj);
            return Answer(obj);
        }

        private static SysActionResult Recycle<T>(IList<long> ids) where T : Basic<long>, new()
        {
            new T().MoveToRecycleBin(ids);
            return Answer(ids.Select(Find<T>).Where(e => e != null).ToList());
        }

        /// <summary>Adds the users of uIds to (add) or takes the users of ids off (!add) the members of the record id.</summary>
        private static SysActionResult Members<T>(long id, IList<long> ids, Func<T, IList<User>> members, Action<T, IList<User>> set, bool add) where T : Basic<long>
        {
            var stored = Find<T>(id);
            if (stored == null) return Answer(null);
            var list = (members(stored) ?? new List<User>()).ToList();
            if (add)
                list.AddRange(Stored((ids ?? new long[0]).Where(u => list.All(m => m.Id != u)).Select(u => new User { Id = u })));
            else
                list.RemoveAll(m => ids != null && ids.Contains(m.Id));
            set(stored, list);
            Repository.Update(stored);
            return Answer(stored);
        }

        #region activities
        public static SysActionResult GetMarketActivityInit(long userId)
        {
            return Answer(Find<User>(userId));
        }

        public static SysActionResult ListMarketActivity(long userId, long? org, string name, int? stage, DateTime? beginDate, DateTime? endDate, QueryPage page, bool onlyMa)
        {
            return Page(All<MarketActivity>().Where(a => (string.IsNullOrEmpty(name) || (a.ActivityTheme ?? "").Contains(name))
                && (stage == null || a.State == stage) && Within(a.PerformTime, beginDate, endDate)
                && (!onlyMa || (a.Master != null && a.Master.Id == userId))), page);
        }

        public static SysActionResult CreateMarketActivity(MarketActivity obj, User user)
        {
            obj.MarketingCampaignId = obj.Campaign == null ? obj.MarketingCampaignId : obj.Campaign.Id;
            obj.Master = obj.Master == null ? user : Find<User>(obj.Master.Id) ?? user;
            obj.Users = Stored(obj.Users);
            return Save(obj, user);
        }

        public static SysActionResult UpdateMarketActivity(MarketActivity obj)
        {
            var stored = Find<MarketActivity>(obj.Id);
            if (stored == null) return Answer(null);
            stored.ActivityTheme = obj.ActivityTheme;
            stored.State = obj.State;
            stored.Type = obj.Type;
            stored.PerformTime = obj.PerformTime;
            stored.MarketingCampaignId = obj.Campaign == null ? obj.MarketingCampaignId : obj.Campaign.Id;
            stored.Master = obj.Master == null ? stored.Master : Find<User>(obj.Master.Id);
            Repository.Update(stored);
            return Answer(stored);
        }

        public static SysActionResult DeleteMarketActivity(IList<long> ids)
        {
            return Recycle<MarketActivity>(ids);
        }

        public static SysActionResult CreateMarketActivityMembers(long id, IList<long> uIds)
        {
            return Members<MarketActivity>(id, uIds, a => a.Users, (a, u) => a.Users = u, true);
        }

        public static SysActionResult DeleteMarketActivityMembers(long id, IList<long> ids)
        {
            return Members<MarketActivity>(id, ids, a => a.Users, (a, u) => a.Users = u, false);
        }

        /// <summary>Not written: no file says which activity members the template's columns fill.</summary>
        public static SysActionResult ParseFromExcel(Stream stream, long importId, long userId)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region campaigns
        public static SysActionResult GetMarketingCampaignInit(long userId)
        {
            return Answer(Find<User>(userId));
        }

        /// <summary>The campaigns the user leads or takes part in.</summary>
        public static SysActionResult ListMarketingCampaign(long userId, string name, int? stage, DateTime? beginDate, DateTime? endDate, QueryPage page)
        {
            return Page(All<MarketingCampaign>().Where(c => (string.IsNullOrEmpty(name) || (c.CampaignTheme ?? "").Contains(name))
                && (stage == null || c.State == stage) && Within(c.PerformTime, beginDate, endDate)
                && ((c.Master != null && c.Master.Id == userId) || (c.Users != null && c.Users.Any(u => u.Id == userId)))), page);
        }

        public static SysActionResult CreateMarketingCampaign(MarketingCampaign obj)
        {
            obj.Master = Find<User>(obj.Master.Id);
            obj.Users = Stored(obj.Users);
            return Save(obj, obj.Master);
        }

        public static SysActionResult UpdateMarketingCampaign(MarketingCampaign obj)
        {
            var stored = Find<MarketingCampaign>(obj.Id);
            if (stored == null) return Answer(null);
            stored.CampaignTheme = obj.CampaignTheme;
            stored.AudienceTargetGroup = obj.AudienceTargetGroup;
            stored.PromotionalProducts = obj.PromotionalProducts;
            stored.State = obj.State;
            stored.PerformTime = obj.PerformTime;
            stored.Master = obj.Master == null ? stored.Master : Find<User>(obj.Master.Id);
            Repository.Update(stored);
            return Answer(stored);
        }

        public static SysActionResult DeleteMarketingCampaign(IList<long> ids)
        {
            return Recycle<MarketingCampaign>(ids);
        }

        public static SysActionResult DeleteMarketingCampaignMembers(long id, IList<long> ids)
        {
            return Members<MarketingCampaign>(id, ids, c => c.Users, (c, u) => c.Users = u, false);
        }

        public static SysActionResult CreateMarketingCampaignMember(long id, IList<long> uIds)
        {
            return Members<MarketingCampaign>(id, uIds, c => c.Users, (c, u) => c.Users = u, true);
        }
        #endregion

        #region surveys and their feedback
        /// <summary>The campaigns a survey can belong to.</summary>
        public static SysActionResult GetMarketProbeInit()
        {
            return Answer(All<MarketingCampaign>());
        }

        /// <summary>The surveys of a campaign, state and date span; onlyMa keeps those the user leads. The campaign theme
        /// is not read: it is a number here and a campaign's theme a text.</summary>
        public static SysActionResult ListMarketProbe(long userId, long? org, int? campaignid, int? campaigntheme, int? status, DateTime? beginDate, DateTime? endDate, QueryPage page, bool onlyMa)
        {
            return Page(Probes(campaignid, status, beginDate, endDate).Where(p => !onlyMa || (p.Master != null && p.Master.Id == userId)), page);
        }

        private static List<MarketProbe> Probes(long? campaignid, int? status, DateTime? beginDate, DateTime? endDate)
        {
            return All<MarketProbe>().Where(p => (campaignid == null || (p.Campaign != null && p.Campaign.Id == campaignid))
                && (status == null || p.Status == status) && Within(p.PerformTime, beginDate, endDate)).ToList();
        }

        public static SysActionResult CreateMarketProbe(MarketProbe obj, User user)
        {
            obj.Campaign = Find<MarketingCampaign>(obj.Campaign.Id);
            obj.Master = obj.Master == null ? user : Find<User>(obj.Master.Id) ?? user;
            obj.Users = Stored(obj.Users);
            return Save(obj, user);
        }

        public static SysActionResult UpdateMarketProbe(MarketProbe obj)
        {
            var stored = Find<MarketProbe>(obj.Id);
            if (stored == null) return Answer(null);
            stored.Campaign = obj.Campaign == null ? stored.Campaign : Find<MarketingCampaign>(obj.Campaign.Id);
            stored.Master = obj.Master == null ? stored.Master : Find<User>(obj.Master.Id);
            stored.PerformTime = obj.PerformTime;
            stored.Status = obj.Status;
            Repository.Update(stored);
            return Answer(stored);
        }

        public static SysActionResult CreateMarketProbeMembers(long id, IList<long> uIds)
        {
            return Members<MarketProbe>(id, uIds, p => p.Users, (p, u) => p.Users = u, true);
        }

        public static SysActionResult DeleteMarketProbeMembers(long id, IList<long> ids)
        {
            return Members<MarketProbe>(id, ids, p => p.Users, (p, u) => p.Users = u, false);
        }

        public static SysActionResult DeleteMarketProbe(IList<long> ids)
        {
            return Recycle<MarketProbe>(ids);
        }

        /// <summary>Not written: no file says which records the template's respondent columns fill.</summary>
        public static SysActionResult ParseMarketProbeFromExcel(Stream stream, long importId, long userId)
        {
            throw new NotSupportedException();
        }

        /// <summary>The feedback of a campaign, survey, state and date span (the campaign theme is not read, see ListMarketProbe).</summary>
        public static SysActionResult ListProbeReply(long? campaignid, int? campaigntheme, int? status, DateTime? beginDate, DateTime? endDate, long? probeId, QueryPage page)
        {
            return Page(Replies(campaignid, status, beginDate, endDate, probeId), page);
        }

        public static List<MarketProbeFeedback> Replies(long? campaignid, int? status, DateTime? beginDate, DateTime? endDate, long? probeId)
        {
            return All<MarketProbeFeedback>().Where(f => (campaignid == null || f.MarketingCampaignId == campaignid) && (status == null || f.State == status)
                && (probeId == null || (f.Probe != null && f.Probe.Id == probeId)) && Within(f.AddTime, beginDate, endDate)).ToList();
        }

        /// <summary>Feedback on a survey counts on the survey's campaign.</summary>
        public static SysActionResult CreateProbeReply(MarketProbeFeedback obj)
        {
            obj.Probe = Find<MarketProbe>(obj.Probe.Id);
            if (obj.Probe == null) return Answer(null);
            obj.MarketingCampaignId = obj.Probe.Campaign == null ? obj.MarketingCampaignId : obj.Probe.Campaign.Id;
            return Save(obj, MELVABEXSessionManager.Identity().Current);
        }

        public static SysActionResult UpdateProbeReply(MarketProbeFeedback obj)
        {
            var stored = Find<MarketProbeFeedback>(obj.Id);
            if (stored == null) return Answer(null);
            stored.Title = obj.Title;
            stored.State = obj.State;
            stored.Level = obj.Level;
            Repository.Update(stored);
            return Answer(stored);
        }
        #endregion
    }

    public static class UserManager
    {
        /// <summary>The users of the organisation (any, when none is given) whose ids the text lists (comma-separated).</summary>
        public static List<User> FindUserSpread(long? org, string userIds)
        {
            var ids = userIds.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).Select(long.Parse).ToList();
            return new EntityBiz<User>().FindAll().Where(u => ids.Contains(u.Id) && (org == null || u.OrganizationId == org)).ToList();
        }
    }
}
