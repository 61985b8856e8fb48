/*
 * Turns raw record property values into display text while a record is serialized into a JObject,
 * by resolving ids against lookup lists held by the scope. The five lists must be filled before
 * OnParseProp is wired to a parse event, and they are only read there. The handler gets one event
 * per property and switches on PropName. Prop0 replaces a User value with a three-key object; the
 * other known names add a sibling "<name>Text" property holding a looked-up name; unknown names
 * change nothing.
 */
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public partial class MarketController : BaseController
    {
        private sealed partial class RecordTextParseScope
        {
            /// <summary>
            /// Lookup sources for the id-to-text cases; a null list throws in Where only when its
            /// case receives a non-empty value.
            /// </summary>
            public List<DictionaryData> dicts;
            public List<Customer> customers;
            public List<User> users;
            public List<MarketActivity> activitys;
            public List<MarketingCampaign> campaigns;

            /// <summary>
            /// Each known case writes at most one key into args.JObject, and JObject.Add throws if
            /// that key already exists on the object.
            /// </summary>
            public void OnParseProp(object sender, ParsePropEventArgs args)
            {
                switch (args.PropName)
                {
                    // The nested object is added only when Val really is a User; any other value
                    // adds nothing, yet Handled is still set.
                    case "Prop0":
                        User user = args.Val as User;
                        if (user != null)
                        {
                            JObject userObject = new JObject();
                            userObject.Add("UserKey1", user.Account);
                            userObject.Add("UserKey2", user.Name);
                            userObject.Add("UserKey3", user.Id);
                            args.JObject.Add(args.PropName, userObject);
                        }
                        // Prop0 is the only case that sets Handled; the others leave it as
                        // received.
                        args.Handled = true;
                        return;

                    case "Prop1":
                        string dictText = "";
                        // Null or empty values skip the lookup, so "Prop1Text" is still added with
                        // an empty string.
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            // Ids are compared as strings, so the first dictionary entry whose Id
                            // text equals the value wins.
                            DictionaryData dict = dicts.Where(d => d.Id.ToString() == args.Val.ToString()).FirstOrDefault();
                            if (dict != null)
                            {
                                dictText = dict.Data;
                            }
                        }
                        args.JObject.Add("Prop1Text", dictText);
                        return;

                    case "Prop2":
                        string parsedDictText = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            // This case parses the value as a long, so non-numeric text throws
                            // FormatException instead of yielding empty text.
                            long dId = long.Parse(args.Val.ToString());
                            DictionaryData parsedDict = dicts.Where(d => d.Id == dId).FirstOrDefault();
                            if (parsedDict != null)
                            {
                                parsedDictText = parsedDict.Data;
                            }
                        }
                        args.JObject.Add("Prop2Text", parsedDictText);
                        return;

                    case "Prop3":
                        string otherDictText = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            DictionaryData otherDict = dicts.Where(d => d.Id.ToString() == args.Val.ToString()).FirstOrDefault();
                            if (otherDict != null)
                            {
                                otherDictText = otherDict.Data;
                            }
                        }
                        args.JObject.Add("Prop3Text", otherDictText);
                        return;

                    case "Prop4":
                        string names = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            // Leading and trailing commas are trimmed before splitting: ",3,7,"
                            // becomes "3,7" and then ["3","7"].
                            string[] fids = args.Val.ToString().Trim(new char[] { ',' }).Split(new char[] { ',' });
                            // Matches keep the order of dicts, not of the ids, and an id repeated
                            // in the value still yields one name per matching entry.
                            List<string> nameList = dicts.Where(d => fids.Contains(d.Id.ToString())).Select(d => d.Data).ToList();
                            if (nameList != null)
                            {
                                // With entries A (Id 7) then B (Id 3), the ids ["3","7"] give
                                // "ASeparatorB".
                                names = string.Join("Separator", nameList);
                            }
                        }
                        // This trim removes only commas at the ends of the joined text, not the
                        // separator.
                        args.JObject.Add("Prop4Text", names.Trim(new char[] { ',' }));
                        return;

                    case "Prop5":
                        string customerText = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            // Same string-id match as Prop1, yielding the customer's Name or an
                            // empty string.
                            Customer customer = customers.Where(c => c.Id.ToString() == args.Val.ToString()).FirstOrDefault();
                            if (customer != null)
                            {
                                customerText = customer.Name;
                            }
                        }
                        args.JObject.Add("Prop5Text", customerText);
                        return;

                    case "Prop6":
                        string userText = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            // Same string-id match, returning the user's Name and not the nested
                            // object built for Prop0.
                            User foundUser = users.Where(u => u.Id.ToString() == args.Val.ToString()).FirstOrDefault();
                            if (foundUser != null)
                            {
                                userText = foundUser.Name;
                            }
                        }
                        args.JObject.Add("Prop6Text", userText);
                        return;

                    case "Prop7":
                        string activityText = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            // Activities show their ActivityTheme, with an empty string when no id
                            // matches.
                            MarketActivity activity = activitys.Where(a => a.Id.ToString() == args.Val.ToString()).FirstOrDefault();
                            if (activity != null)
                            {
                                activityText = activity.ActivityTheme;
                            }
                        }
                        args.JObject.Add("Prop7Text", activityText);
                        return;

                    case "Prop8":
                        string campaignText = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            // Campaigns show their CampaignTheme, with an empty string when no id
                            // matches.
                            MarketingCampaign campaign = campaigns.Where(c => c.Id.ToString() == args.Val.ToString()).FirstOrDefault();
                            if (campaign != null)
                            {
                                campaignText = campaign.CampaignTheme;
                            }
                        }
                        args.JObject.Add("Prop8Text", campaignText);
                        return;

                    // Unlisted property names return without touching the JObject or Handled.
                    default:
                        return;
                }
            }
        }
    }
}
