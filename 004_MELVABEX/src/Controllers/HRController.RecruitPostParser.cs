/*
 * Adds readable fields to JSON built from recruit-post entities and marks some entity properties
 * as hidden. CreatePostPropHandler returns a callback that holds preloaded lists of departments,
 * dictionary entries, recruit categories and resumes. For each parsed property, it adds a matching
 * display field next to the raw value, so the lists are looked up in memory and never queried
 * again. MarkEntityProps works at the entity level: it adds hide flags to the JSON of the Recruits
 * and instance properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Newtonsoft.Json.Linq;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Common.Logging;

namespace MELVABEX.Controllers {
    /// <summary>
    /// 人事管理控制器
    /// </summary>
    public partial class HRController : BaseController {
        /// <summary>
        /// 招聘职位属性解析
        /// </summary>
        /// <param name="depart">部门</param>
        /// <param name="dicts">字典数据</param>
        /// <param name="Recruits">招聘类别</param>
        /// <param name="Resumes">简历</param>
        /// <returns></returns>
        private Action<object, ParsePropEventArgs> CreatePostPropHandler(List<Group> depart, List<DictionaryData> dicts, List<RecruitCategory> Recruits, List<Resume> Resumes) {
            // The delegate runs once per property and compares PropName by exact, case-sensitive
            // match. A property with any other name gets no added field and keeps Handled
            // unchanged.
            return delegate(object sender, ParsePropEventArgs args) {
                if (args.PropName.Equals("Id")) {
                    int resumeCount = 0;
                    // A null or empty value skips the lookup, so ResumeCount is written as 0 and
                    // the key is always present for Id.
                    if (args.Val != null && args.Val.ToString() != "") {
                        // Counts the preloaded resumes whose PostId equals the post id. For
                        // example, Val "12" with three resumes having PostId 12 gives ResumeCount
                        // 3. A value that is not numeric makes long.Parse throw a FormatException.
                        resumeCount = Resumes.Where(w => w.PostId == long.Parse(args.Val.ToString())).Count();
                    }
                    args.JObject.Add("ResumeCount", resumeCount);
                } else if (args.PropName.Equals("DepartId")) {
                    string departName = "";
                    if (args.Val != null && args.Val.ToString() != "") {
                        // FirstOrDefault takes the first department with that id. If no department
                        // matches, DepartName stays empty rather than being left out.
                        var group = depart.Where(w => w.Id == long.Parse(args.Val.ToString())).FirstOrDefault();
                        if (group != null) {
                            departName = group.Name;
                        }
                    }
                    args.JObject.Add("DepartName", departName);
                } else if (args.PropName.Equals("Recruit")) {
                    string recruitName = "";
                    if (args.Val != null && args.Val.ToString() != "") {
                        var recruit = Recruits.Where(w => w.Id == long.Parse(args.Val.ToString())).FirstOrDefault();
                        if (recruit != null) {
                            recruitName = recruit.Name;
                        }
                    }
                    args.JObject.Add("RecruitName", recruitName);
                } else if (args.PropName.Equals("Education")) {
                    string education = "";
                    if (args.Val != null && args.Val.ToString() != "") {
                        // Education, Experience and Nature all search the same dicts list by Id
                        // and use its Data text. Each of them falls back to an empty string when
                        // there is no value or no match.
                        var dict = dicts.Where(w => w.Id == long.Parse(args.Val.ToString())).FirstOrDefault();
                        if (dict != null) {
                            education = dict.Data;
                        }
                    }
                    args.JObject.Add("EducationName", education);
                } else if (args.PropName.Equals("Experience")) {
                    string experience = "";
                    if (args.Val != null && args.Val.ToString() != "") {
                        var dict = dicts.Where(w => w.Id == long.Parse(args.Val.ToString())).FirstOrDefault();
                        if (dict != null) {
                            experience = dict.Data;
                        }
                    }
                    args.JObject.Add("ExperienceName", experience);
                } else if (args.PropName.Equals("Nature")) {
                    string nature = "";
                    if (args.Val != null && args.Val.ToString() != "") {
                        var dict = dicts.Where(w => w.Id == long.Parse(args.Val.ToString())).FirstOrDefault();
                        if (dict != null) {
                            nature = dict.Data;
                        }
                    }
                    args.JObject.Add("NatureName", nature);
                } else if (args.PropName.Equals("Creator")) {
                    // Only a User object is turned into a small JSON object with UserName,
                    // FullName and Id. Any other value adds no Creator key.
                    var user = args.Val as User;
                    if (user != null) {
                        JObject userObj = new JObject();
                        userObj.Add("UserName", user.UserName);
                        userObj.Add("FullName", user.FullName);
                        userObj.Add("Id", user.Id);
                        args.JObject.Add(args.PropName, userObj);
                    }
                    // Handled is set for every Creator property, even when nothing was added.
                    args.Handled = true;
                }
            };
        }

        /// <summary>
        /// 实体属性标记
        /// </summary>
        private static void MarkEntityProps(object sender, ParseEntityEventArgs args) {
            // Recruits and instance each add their own flag together with the shared "hidden"
            // flag.
            if (args.PropName.Equals("Recruits")) {
                args.JObject.Add("hideRecruits", true);
                args.JObject.Add("hidden", true);
            }
            if (args.PropName.Equals("instance")) {
                args.JObject.Add("hideInstance", true);
                args.JObject.Add("hidden", true);
            }
        }
    }
}
