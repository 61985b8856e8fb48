/*
 * Turns related ids into display names while objects are converted to JSON. OnParseProp handles
 * one property at a time: it switches on the property name in the event arguments, then either
 * writes a nested user object or looks the value up by Id in one of five in-memory lists and adds
 * the found text to the output JObject. The caller fills the lists before the handler runs; names
 * outside the six cases are ignored.
 */
using System.Collections.Generic;
using System.Linq;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    public partial class MarketController : BaseController
    {
        /// <summary>
        /// 转换 JSON 时，把关联的 id 替换为显示名称
        /// </summary>
        private sealed partial class PropParser
        {
            /// <summary>
            /// Lookup sources searched by Id; each must be assigned before a matching property is
            /// parsed, because Where on a null list throws.
            /// </summary>
            public List<DictionaryData> dicts;
            public List<Group> departments;
            public List<User> users;
            public List<MarketProbeFeedback> probeFeedbacks;
            public List<MarketingCampaign> campaigns;

            /// <summary>
            /// Property names that select a branch in OnParseProp; the match is exact and
            /// case-sensitive.
            /// </summary>
            private const string UserProp = "UserProp";
            private const string DictProp = "DictProp";
            private const string DepartmentProp = "DepartmentProp";
            private const string UserIdProp = "UserIdProp";
            private const string ProbeFeedbackProp = "ProbeFeedbackProp";
            private const string CampaignProp = "CampaignProp";

            /// <summary>
            /// Keys inside the nested object written for a UserProp value.
            /// </summary>
            private const string UserIdKey = "UserIdKey";
            private const string UserNameKey = "UserNameKey";
            private const string FullNameKey = "FullNameKey";

            /// <summary>
            /// Output keys for the id lookups are fixed rather than taken from the property name,
            /// so each can be added only once per JObject, since JObject.Add throws on an existing
            /// key.
            /// </summary>
            private const string DictTextKey = "DictTextKey";
            private const string DepartmentNameKey = "DepartmentNameKey";
            private const string UserFullNameKey = "UserFullNameKey";
            private const string ProbeFeedbackTitleKey = "ProbeFeedbackTitleKey";
            private const string CampaignThemeKey = "CampaignThemeKey";

            public void OnParseProp(object sender, ParsePropEventArgs args)
            {
                string propName = args.PropName;
                if (propName == null)
                {
                    return;
                }

                switch (propName)
                {
                    case UserProp:
                        //用户对象：输出 用户名、姓名、id
                        User user = args.Val as User;
                        // A null or non-User value writes nothing, yet the branch is still marked
                        // handled.
                        if (user != null)
                        {
                            JObject userObj = new JObject();
                            userObj.Add(UserNameKey, user.UserName);
                            userObj.Add(FullNameKey, user.FullName);
                            userObj.Add(UserIdKey, user.Id);
                            args.JObject.Add(args.PropName, userObj);
                        }
                        // Only this branch sets Handled; the lookup branches add an extra key and
                        // leave the flag as it was.
                        args.Handled = true;
                        break;

                    case DictProp:
                        //字典
                        string dictText = "";
                        // Null or empty values skip the lookup and yield an empty string, so the
                        // key is always added.
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            // The value is parsed once per element compared, so a non-numeric
                            // value such as "abc" throws FormatException whenever the list has
                            // entries. Example: value 5 gives "5", parsed to 5, and the entry with
                            // Id 5 supplies its Data; with no match the text stays empty.
                            DictionaryData dict = dicts.Where(dd => dd.Id == long.Parse(args.Val.ToString())).FirstOrDefault();
                            if (dict != null)
                            {
                                dictText = dict.Data;
                            }
                        }
                        args.JObject.Add(DictTextKey, dictText);
                        break;

                    case DepartmentProp:
                        //部门
                        string departmentName = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            Group department = departments.Where(gd => gd.Id == long.Parse(args.Val.ToString())).FirstOrDefault();
                            if (department != null)
                            {
                                departmentName = department.Name;
                            }
                        }
                        args.JObject.Add(DepartmentNameKey, departmentName);
                        break;

                    case UserIdProp:
                        //用户 id
                        string userFullName = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            // Same pattern as the dictionary lookup, but only the full name is
                            // output, not the nested object UserProp writes.
                            User foundUser = users.Where(uu => uu.Id == long.Parse(args.Val.ToString())).FirstOrDefault();
                            if (foundUser != null)
                            {
                                userFullName = foundUser.FullName;
                            }
                        }
                        args.JObject.Add(UserFullNameKey, userFullName);
                        break;

                    case ProbeFeedbackProp:
                        //市场探查
                        string probeTitle = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            MarketProbeFeedback probe = probeFeedbacks.Where(pf => pf.Id == long.Parse(args.Val.ToString())).FirstOrDefault();
                            if (probe != null)
                            {
                                probeTitle = probe.Title;
                            }
                        }
                        args.JObject.Add(ProbeFeedbackTitleKey, probeTitle);
                        break;

                    case CampaignProp:
                        //活动
                        string campaignTheme = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            MarketingCampaign campaign = campaigns.Where(mc => mc.Id == long.Parse(args.Val.ToString())).FirstOrDefault();
                            if (campaign != null)
                            {
                                campaignTheme = campaign.CampaignTheme;
                            }
                        }
                        // Adds the found theme, or an empty string when the value is missing or no
                        // campaign has that Id.
                        args.JObject.Add(CampaignThemeKey, campaignTheme);
                        break;
                }
            }
        }
    }
}
