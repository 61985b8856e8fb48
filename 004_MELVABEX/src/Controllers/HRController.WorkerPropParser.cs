/*
 * Turns one raw worker property, given as a name and value in the event arguments, into a readable
 * entry added to the same JSON object under the property name plus "Text". The caller passes in
 * already loaded user and dictionary lists, and every lookup here searches only those lists. Prop0
 * and Prop7 resolve user ids to full names, Prop1 to Prop6 resolve dictionary ids to their Data
 * text, and any other property name leaves the object unchanged.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using MELVABEX.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public partial class HRController : BaseController
    {
        /// <summary>
        /// Runs once per property, so args.JObject must not already hold the target "...Text" key,
        /// because JObject.Add throws on a duplicate name. Every handled case adds its key even
        /// when the lookup fails, using an empty string, so the set of keys added does not depend
        /// on the data.
        /// </summary>
        private void ParseWorkerProp(List<User> users, List<DictionaryData> dicts, ParsePropEventArgs args)
        {
            switch (args.PropName)
            {
                case "Prop0":
                    {
                        string userName = "";
                        // A null or empty value skips the lookup and yields "". Otherwise the
                        // value's text must parse as a long: text such as "abc" makes long.Parse
                        // throw a FormatException as soon as the filter reaches a user, though an
                        // empty users list never runs the filter.
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            // FirstOrDefault takes the first user with a matching id, so if ids
                            // repeat, the earlier user in the list wins; no match leaves the name
                            // empty.
                            User user = users.Where(w => w.Id == long.Parse(args.Val.ToString())).FirstOrDefault();
                            if (user != null)
                                userName = user.FullName;
                        }
                        args.JObject.Add("Prop0Text", userName);
                        break;
                    }
                case "Prop1":
                    {
                        string text = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            // Same rule as Prop0 but against the dictionary list, returning the
                            // entry's Data: value 12 with an entry of Id 12 gives that entry's
                            // Data, and no Id 12 gives "".
                            DictionaryData dict = dicts.Where(w => w.Id == long.Parse(args.Val.ToString())).FirstOrDefault();
                            if (dict != null)
                                text = dict.Data;
                        }
                        args.JObject.Add("Prop1Text", text);
                        break;
                    }
                // Prop2 to Prop6 repeat the Prop1 dictionary lookup unchanged and differ only in
                // the output key, so a change to the lookup rule has to be made in each case
                // separately.
                case "Prop2":
                    {
                        string text = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            DictionaryData dict = dicts.Where(w => w.Id == long.Parse(args.Val.ToString())).FirstOrDefault();
                            if (dict != null)
                                text = dict.Data;
                        }
                        args.JObject.Add("Prop2Text", text);
                        break;
                    }
                case "Prop3":
                    {
                        string text = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            DictionaryData dict = dicts.Where(w => w.Id == long.Parse(args.Val.ToString())).FirstOrDefault();
                            if (dict != null)
                                text = dict.Data;
                        }
                        args.JObject.Add("Prop3Text", text);
                        break;
                    }
                case "Prop4":
                    {
                        string text = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            DictionaryData dict = dicts.Where(w => w.Id == long.Parse(args.Val.ToString())).FirstOrDefault();
                            if (dict != null)
                                text = dict.Data;
                        }
                        args.JObject.Add("Prop4Text", text);
                        break;
                    }
                case "Prop5":
                    {
                        string text = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            DictionaryData dict = dicts.Where(w => w.Id == long.Parse(args.Val.ToString())).FirstOrDefault();
                            if (dict != null)
                                text = dict.Data;
                        }
                        args.JObject.Add("Prop5Text", text);
                        break;
                    }
                case "Prop6":
                    {
                        string text = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            DictionaryData dict = dicts.Where(w => w.Id == long.Parse(args.Val.ToString())).FirstOrDefault();
                            if (dict != null)
                                text = dict.Data;
                        }
                        args.JObject.Add("Prop6Text", text);
                        break;
                    }
                case "Prop7":
                    {
                        string names = "";
                        // Here Val has to be a List<long>: the as cast turns any other type into
                        // null, which string.Join rejects with an ArgumentNullException. An empty
                        // list still passes this check, because its ToString text is not empty,
                        // and it then yields "".
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            // The ids are joined into one comma string, for example 3, 7 and 9
                            // become "3,7,9", and each user id is compared whole with the listed ids.
                            string eIds = string.Join<long>(",", args.Val as List<long>);
                            // Names follow the order of the users list, not the order of the ids,
                            // a repeated id adds no second name, and ids with no user are dropped.
                            // For example, ids [9,3] against users 3 (named A) and 9 (named B),
                            // listed in that order, give "A,B".
                            List<string> nameList = users.Where(w => eIds.Split(',').Contains(w.Id.ToString())).Select(u => u.FullName).ToList();
                            if (nameList != null)
                                names = string.Join(",", nameList);
                        }
                        args.JObject.Add("Prop7Text", names);
                        break;
                    }
            }
        }
    }
}
