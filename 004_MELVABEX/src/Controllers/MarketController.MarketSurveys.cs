/*
 * Serves the market survey screens: it creates surveys and survey annual reports, pages surveys,
 * templates, campaigns and approved tools, and returns dictionary entries as JSON. The
 * create-style actions build a SysActionResult and attach OnParseEntity and OnParseProp handlers.
 * Those handlers write permission flags, display names or error messages into a.JObject under a
 * property name, and the result then goes to Create together with param. List actions either build
 * an HQL where-fragment and call EntityPageViewer with a Pager copied from the Pagination JSON, or
 * combine CreateWhereHql, OrderByHql and two EntityList calls into rows plus a total. The report,
 * summary, tool and batch actions read Session["filterList"] and Session["filterUsersList"] to
 * limit rows to the caller's groups and users, so those session entries must be filled before they
 * run.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Spring.Context;
using System.Web.Script.Serialization;
using System.Data;
using System.Collections;
using System.Web.Security;
using MELVABEX.Models;
using Group = MELVABEX.Models.Entity.Group;
namespace MELVABEX.Controllers
{
    public partial class MarketController : BaseController
    {
        //创建市场调查问卷
        public ActionResult CreateMarketSurvey(string param)
        {
            // The session identity is read once here and handed to Create; neither handler below
            // reads it.
            MemberShip m = MELVABEXSessionManager.Identity();
            var result = new SysActionResult();
            // Required-field check: for each property name listed in the switch, an empty text
            // value adds an error message keyed by that same property name. Property names that
            // are not listed pass through untouched. The check calls ToString on a.Val, so these
            // cases rely on a value being present.
            result.OnParseProp += (d, a) =>
            {
                var entity = a.Entity as MarketSurvey;
                switch (a.PropName)
                {
                    case "Survey_name":
                        {
                            if (string.IsNullOrEmpty(a.Val.ToString()))
                            {
                                a.JObject.Add(a.PropName, "名字不能为空");
                            }
                            break;
                        }
                    case "Survey_templateid":
                        {
                            if (string.IsNullOrEmpty(a.Val.ToString()))
                            {
                                a.JObject.Add(a.PropName, "请选择一个模板");
                            }
                            break;
                        }
                    case "Survey_provincecode":
                        {
                            if (string.IsNullOrEmpty(a.Val.ToString()))
                            {
                                a.JObject.Add(a.PropName, "请选择省");
                            }
                            break;
                        }
                    case "Survey_citycode":
                        {
                            if (string.IsNullOrEmpty(a.Val.ToString()))
                            {
                                a.JObject.Add(a.PropName, "请选择市");
                            }
                            break;
                        }
                    case "Survey_hospitalid":
                        {
                            if (string.IsNullOrEmpty(a.Val.ToString()))
                            {
                                a.JObject.Add(a.PropName, "医院ID不能为空");
                            }
                            break;
                        }
                }

            };

            // This second handler runs for every property, after the first one. It loads audited
            // users, provinces, hospitals and templates and looks in each list for an entry whose
            // Id equals a.Val. For every list without a match, while a.Val is non-null, it sets
            // the message for the current property name. Because it uses indexer assignment, each
            // later miss replaces the message written before it, including any message from the
            // first handler.
            result.OnParseProp += (d, a) =>
            {

                // Equals on the Id compares against the boxed a.Val, so a value of a different
                // runtime type, such as digits held in a string, does not count as a match.
                var users = EntityList<User>("all", "and o.AuditState=1 ");
                var user = users.Find(u => u.Id.Equals(a.Val));
                if (a.Val != null && user == null)
                {
                    // Indexer assignment creates the key or overwrites it; JObject.Add would throw
                    // if the first handler had already added this key.
                    a.JObject[a.PropName] = "找不到“创建人”信息";
                }

                var provinces = EntityList<SysProvince>("Sys_Province");
                var province = provinces.Find(u => u.Id.Equals(a.Val));
                if (a.Val != null && province == null)
                {
                    a.JObject[a.PropName] = "“省份”信息错误";
                }

                var hospitals = EntityList<Hospital>("EFrame_Hospital");
                var hospit = hospitals.Find(u => u.Id.Equals(a.Val));
                if (a.Val != null && hospit == null)
                {
                    a.JObject[a.PropName] = "“医院ID”信息错误";
                }

                var templates = EntityList<MarketSurveyTemplate>("Market_Survey_Template");
                var temp = templates.Find(u => u.Id.Equals(a.Val));
                if (a.Val != null && temp == null)
                {
                    a.JObject[a.PropName] = "“问卷模版”信息错误";
                }
            };
            // Create receives the result with both handlers attached; the same SysActionResult
            // object is then returned as the action's response.
            Create(param, m, result);
            return result;
        }
        //市场调查主列表
        public ActionResult GetMarketSurveyList(string param, bool isload = true)
        {
            // Only rows with AuditState 1 are listed.
            var where = "and o.AuditState=1 ";
             PageViewer<MarketSurvey> viewer = new PageViewer<MarketSurvey>();
             // With a param, the sort and paging fields of the Pagination JSON are copied into a
             // Pager. Without one, EntityPageViewer gets a null pager. In both cases the raw param
             // is also passed along.
             if (!String.IsNullOrEmpty(param))
             {
                 // Text that is not valid JSON makes DeserializeObject throw, so the action fails
                 // instead of falling back to the unpaged branch.
                 var pagers = JsonConvert.DeserializeObject<Pagination>(param);
                 var pager = new Pager();

                 pager.SortName = pagers.sortname;
                 pager.SortOrder = pagers.sortorder;
                 pager.CurrentPage = pagers.page;
                 pager.PagerSize = pagers.rp;
                 viewer = EntityPageViewer<MarketSurvey>("Market_Survey", pager, where, param);
             }
             else
             {
                 viewer = EntityPageViewer<MarketSurvey>("Market_Survey", null, where, param);
             }
             return Content(JsonConvert.SerializeObject(viewer));

        }
        //创建市场调查问卷
        public ActionResult Create(string param)
        {
            // Create(string param) carries the fullest set of handlers: permission flags per
            // entity, plus readable names for state, users, groups, probe type, province, city and
            // hospital.
            MemberShip m = MELVABEXSessionManager.Identity();

            var result = new SysActionResult();
            // For three virtual property names, writes a boolean flag into a.JObject. Permission
            // codes are tried in order with AuthCheckBehavior.Return, and the chain stops at the
            // first one granted. a.Entity is cast to Basic<long>, so any entity that reaches this
            // handler must derive from that type or the cast throws InvalidCastException.
            result.OnParseEntity += (d, a) =>
            {
                if (a.PropName.Equals("Market_CreateUserID"))
                {
                    // The first and third checks pass the entity Id; the second and fourth pass
                    // 0L. If none is granted, false is written so the key is always present for
                    // this property.
                    if (m.HasAuthorize(2020201, ((MELVABEX.Models.Entity.Basic<long>)a.Entity).Id, AuthCheckBehavior.Return))
                    {
                        a.JObject.Add(a.PropName, true);
                    }
                    else if (m.HasAuthorize(2020202, 0L, AuthCheckBehavior.Return))
                    {
                        a.JObject.Add(a.PropName, true);
                    }
                    else if (m.HasAuthorize(2020203, ((MELVABEX.Models.Entity.Basic<long>)a.Entity).Id, AuthCheckBehavior.Return))
                    {
                        a.JObject.Add(a.PropName, true);
                    }
                    else if (m.HasAuthorize(2020204, 0L, AuthCheckBehavior.Return))
                    {
                        a.JObject.Add(a.PropName, true);
                    }
                    else
                    {
                        a.JObject.Add(a.PropName, false);
                    }
                }
                else if (a.PropName.Equals("Market_AddBy"))
                {
                    // Same four-step chain as Market_CreateUserID, except that the first step
                    // checks 2020204 with the entity Id, where that branch checked 2020201.
                    if (m.HasAuthorize(2020204, ((MELVABEX.Models.Entity.Basic<long>)a.Entity).Id, AuthCheckBehavior.Return))
                    {
                        a.JObject.Add(a.PropName, true);
                    }
                    else if (m.HasAuthorize(2020202, 0L, AuthCheckBehavior.Return))
                    {
                        a.JObject.Add(a.PropName, true);
                    }
                    else if (m.HasAuthorize(2020203, ((MELVABEX.Models.Entity.Basic<long>)a.Entity).Id, AuthCheckBehavior.Return))
                    {
                        a.JObject.Add(a.PropName, true);
                    }
                    else if (m.HasAuthorize(2020204, 0L, AuthCheckBehavior.Return))
                    {
                        a.JObject.Add(a.PropName, true);
                    }
                    else
                    {
                        a.JObject.Add(a.PropName, false);
                    }
                }
                else if (a.PropName.Equals("Market_AuthWrite"))
                {
                    // Only two checks run here, and there is no else branch. When both fail, no
                    // Market_AuthWrite key is added at all, so a client sees the key missing
                    // rather than false.
                    if (m.HasAuthorize(2020202, 0L, AuthCheckBehavior.Return))
                    {
                        a.JObject.Add(a.PropName, true);
                    }
                    else if (m.HasAuthorize(2020203, ((MELVABEX.Models.Entity.Basic<long>)a.Entity).Id, AuthCheckBehavior.Return))
                    {
                        a.JObject.Add(a.PropName, true);
                    }
                } 
            };
            // Turns raw codes and ids into display text stored under new keys. Most lookups that
            // miss produce an empty string, or "--" for the modifier, rather than an error.
            result.OnParseProp += (d, a) =>
            {
                //市场调查主状态
                var dicts = EntityList<DictionaryData>("EFrame_DictionaryData", "and o.Dictionary_Owner.Dictionary_Code='104'");
                switch (a.PropName)
                {
                    case "Survey_state":
                        {
                            // An entry matches when its Type text equals the value text, so the
                            // number 2 and the string "2" both match an entry whose Type is 2; the
                            // first match wins. On a miss an "Id not found" message goes to
                            // Market_Typename and the state itself is written as an empty string.
                            var dictattr = dicts.Where(dict => dict.Type.ToString().Equals(a.Val.ToString())).FirstOrDefault();
                            string items = "";
                            if (dictattr != null)
                            {
                                items = (string)dictattr.Data;
                            }
                            else
                            {
                                a.JObject.Add("Market_Typename", "Id不存在");
                            }

                            // The state key is added on both paths, so Survey_state always appears
                            // in the output, even when it is empty.
                            a.JObject.Add(a.PropName, items);
                            break;
                        }
                    // Adds the creator's user name and the name of that user's group. An unknown
                    // user or group gives empty strings instead of an error.
                    case "Market_CreateUserID":
                        {
                            var users = EntityList<User>("all", "and o.AuditState=1 ");
                            // Users are matched only among those with AuditState 1, so a user who
                            // is not audited shows an empty name.
                            var user = users.Find(u => u.Id.Equals(a.Val));
                            if (user == null)
                            {
                                a.JObject.Add("Market_Username", "");
                            }
                            else
                            {
                                a.JObject.Add("Market_Username", user.UserName);
                            }

                            var departments = EntityList<Group>("all", "and o.Group_AuditState=1");
                            // The group is looked up among groups with Group_AuditState 1 by the
                            // user's Group Id. If the user has no group, Group?.Id is null and
                            // never equals an Id, so the group name stays empty.
                            var department = user == null ? null : departments.Find(u => u.Id.Equals(user.Group?.Id));

                            if (department == null)
                            {
                                a.JObject.Add("Market_Group_ParentName", "");
                            }
                            else
                            {
                                a.JObject.Add("Market_Group_ParentName", department.Name);
                            }
                            break;
                        }
                    // Same lookup as the creator case, written to the Market_Addname keys for the
                    // user held in Market_AddBy.
                    case "Market_AddBy":
                        {
                            var users = EntityList<User>("all", "and o.AuditState=1 ");
                            var user = users.Find(u => u.Id.Equals(a.Val));
                            if (user == null)
                            {
                                a.JObject.Add("Market_Addname", "");
                            }
                            else
                            {
                                a.JObject.Add("Market_Addname", user.UserName);
                            }

                            var departments = EntityList<Group>("all", "and o.Group_AuditState=1");
                            var department = user == null ? null : departments.Find(u => u.Id.Equals(user.Group?.Id));

                            if (department == null)
                            {
                                a.JObject.Add("Market_Addname_ParentName", "");
                            }
                            else
                            {
                                a.JObject.Add("Market_Addname_ParentName", department.Name);
                            }
                            break;
                        }
                    // The probe type text also comes from the owner-104 list loaded above, matched
                    // by Type the same way as the state.
                    case "Survey_probetype":
                        {

                            var dictattr = dicts.Where(dict => dict.Type.ToString().Equals(a.Val.ToString())).FirstOrDefault();
                            if (dictattr != null)
                            {
                                a.JObject.Add("Market_Probetype", dictattr.Data);
                            }
                            else
                            {
                                a.JObject.Add("Market_Probetype", "");
                            }

                            break;
                        }
                    // Same user and group lookup for the last modifier. Misses here are shown as
                    // "--" instead of an empty string.
                    case "Survey_list_modifyuser":
                        {
                            var users = EntityList<User>("all", "and o.AuditState=1 ");
                            var user = users.Find(u => u.Id.Equals(a.Val));
                            if (user == null)
                            {
                                a.JObject.Add("Market_Modifyusername", "--");
                            }
                            else
                            {
                                a.JObject.Add("Market_Modifyusername", user.UserName);
                            }

                            var departments = EntityList<Group>("all", "and o.Group_AuditState=1");
                            var department = user == null ? null : departments.Find(u => u.Id.Equals(user.Group?.Id));

                            if (department == null)
                            {
                                a.JObject.Add("Market_Modifyname_ParentName", "--");
                            }
                            else
                            {
                                a.JObject.Add("Market_Modifyname_ParentName", department.Name);
                            }
                            break;
                        }
                    case "Survey_provincecode":
                        {
                            // The province code is resolved against the owner-104 list loaded at
                            // the top of the handler; a miss gives an empty Market_Provincename.
                            var dictattr = dicts.Where(dict => dict.Type.ToString().Equals(a.Val.ToString())).FirstOrDefault();
                            if (dictattr == null)
                            {
                                a.JObject.Add("Market_Provincename", "");
                            }
                            else
                            {
                                a.JObject.Add("Market_Provincename", dictattr.Data);
                            }

                            break;
                        }
                    case "Survey_citycode":
                        {

                            // The city code is matched by Type in the same owner-104 list; a miss
                            // gives an empty Market_Cityname.
                            var dictattr = dicts.Where(dict => dict.Type.ToString().Equals(a.Val.ToString())).FirstOrDefault();

                            if (dictattr == null)
                            {
                                a.JObject.Add("Market_Cityname", "");
                            }
                            else
                            {
                                a.JObject.Add("Market_Cityname", dictattr.Data);
                            }

                            break;
                        }
                    case "Survey_hospitalid":
                        {
                            // The hospital is found by Id among all EFrame_Hospital rows, and its
                            // Hospital_Name becomes Market_Hospitalname.
                            var hospitals = EntityList<Hospital>("EFrame_Hospital");
                            var hospit = hospitals.Find(u => u.Id.Equals(a.Val));
                            if (hospit == null)
                            {
                                a.JObject.Add("Market_Hospitalname", "");
                                
                            }
                            else
                            {
                                a.JObject.Add("Market_Hospitalname", hospit.Hospital_Name);
                            }
                            break;
                        }
                        
                }
            };
            // This overload also passes the session identity m to Create, just as
            // CreateMarketSurvey does.
            Create(param, m, result);
            return result;
        }

        public ActionResult Get(long id)
        {

            // Loads one survey by its numeric id.
            var marketSurvey = Get<MarketSurvey>(id);
          

            JsonSerializerSettings Settings = new JsonSerializerSettings();
            // MarketSurveyTemplateConverter is registered so that survey's template is written
            // through that converter while the rest of the survey is serialized indented.
            Settings.Converters.Add(new MELVABEX.Models.EntityEx.MarketSurveyTemplateConverter());
            var json = JsonConvert.SerializeObject(marketSurvey, Formatting.Indented, Settings);

            return Content(json);
        }
        //按名称或代码查询单个数据字典
        public ActionResult GetDataDictionaryByOwner(int approve_state)
        {
            // The dictionary name and type are bound as named parameters :dic_Name and :dic_Type,
            // so approve_state is not pasted into the HQL text.
            var dicts = EntityList<DictionaryData>("EFrame_DictionaryData", "and o.Dictionary_Owner.Dictionary_Name=:dic_Name and o.Dictionary_Type = :dic_Type", 
                                                                              new FV("dic_Name","市场调查状态"),
                                                                              new FV("dic_Type",approve_state));
            // Only the first matching entry is returned, serialized with
            // DictionaryEventRptItemConverter. If nothing matches, the body is an empty string
            // instead of JSON.
            if (dicts.Count >= 1)
            {
                JsonSerializerSettings Settings = new JsonSerializerSettings();
                Settings.Converters.Add(new DictionaryEventRptItemConverter());
                var json = JsonConvert.SerializeObject(dicts[0], Formatting.Indented, Settings);
                return this.Content(json);
            }
            return Content("");
        }
        //查询所有数据字典
        public ActionResult GetAllStataus()
        {
            // Returns every entry whose owner code is 104, the same owner that Create's state and
            // probe-type lookups use.
            var dicts = EntityList<DictionaryData>("EFrame_DictionaryData", "and o.Dictionary_Owner.Dictionary_Code=:dic_Code", 
                                                                              new FV("dic_Code","104"));
                JsonSerializerSettings Settings = new JsonSerializerSettings();
                Settings.Converters.Add(new DictionaryEventRptItemConverter());
                var json = JsonConvert.SerializeObject(dicts, Formatting.Indented, Settings);
                return this.Content(json);
        }
        //查询调查所在省
        public ActionResult GetProvince()
        {
            // Same query and serialization as GetAllStataus, for owner code 107.
            var dicts = EntityList<DictionaryData>("EFrame_DictionaryData", "and o.Dictionary_Owner.Dictionary_Code=:dic_Code", 
                                                                              new FV("dic_Code","107"));
                JsonSerializerSettings Settings = new JsonSerializerSettings();
                Settings.Converters.Add(new DictionaryEventRptItemConverter());
                var json = JsonConvert.SerializeObject(dicts, Formatting.Indented, Settings);
                return this.Content(json);
        }
        //查询调查所在市
        public ActionResult GetCity()
        {
            // Same query and serialization as GetAllStataus, for owner code 108.
            var dicts = EntityList<DictionaryData>("EFrame_DictionaryData", "and o.Dictionary_Owner.Dictionary_Code=:dic_Code", 
                                                                              new FV("dic_Code","108"));
                JsonSerializerSettings Settings = new JsonSerializerSettings();
                Settings.Converters.Add(new DictionaryEventRptItemConverter());
                var json = JsonConvert.SerializeObject(dicts, Formatting.Indented, Settings);
                return this.Content(json);
        }
        //创建时查询数据字典Id
        public ActionResult GetDataDictionaryId(int id)
        {
            // Same query and output as GetDataDictionaryByOwner, with the dictionary type taken
            // from id.
            var dicts = EntityList<DictionaryData>("EFrame_DictionaryData", "and o.Dictionary_Owner.Dictionary_Name=:dic_Name and o.Dictionary_Type = :dic_Type", 
                                                                              new FV("dic_Name", "市场调查状态"),
                                                                              new FV("dic_Type", id));
            if (dicts.Count >= 1)
            {
                JsonSerializerSettings Settings = new JsonSerializerSettings();
                Settings.Converters.Add(new DictionaryEventRptItemConverter());
                var json = JsonConvert.SerializeObject(dicts[0], Formatting.Indented, Settings);
                return this.Content(json);
            }
            return Content("");
        }
        //主列表查询
        public ActionResult GetMarketSuveryListByConditions(string param)
        {
            // param is both the Pagination object and the carrier of the qarys filter value.
            Pagination p = JsonConvert.DeserializeObject<Pagination>(param);
            JToken obj=null;
            string str=null;
            if (p != null)
            {
                // Paging is clamped: page below 1 becomes 1 and rp below 10 becomes 10. For
                // example, page 0 with rp 5 becomes page 1 with rp 10, which keeps the offset in
                // GetMarketSuveryListByConditionAsList from going negative.
                p.page = p.page < 1 ? 1 : p.page;
                p.rp = p.rp < 10 ? 10 : p.rp;


                // The same JSON is parsed again as a JObject to read qarys. When qarys is absent,
                // str stays null and is later treated as "0".
                var paramObj = JsonConvert.DeserializeObject<JObject>(param);
                paramObj.TryGetValue("qarys", out obj);
                if (obj != null)
                {
                    str = obj.ToString();
                }

            }
            MemberShip m = MELVABEXSessionManager.Identity();

            // Rows and total come from two separate calls that apply the same filter; the count
            // call builds the query again without ordering.
            var result = new
            {
                List = GetMarketSuveryListByConditionAsList(p, str, m),
                Total = GetMarketSuveryListByConditionAsCount(p, str, m),
            };
            return Content(JsonConvert.SerializeObject(result));
        }
        /// <summary>
        /// 查询市场调查表，转换为list集合
        /// HQL(page,rp，qarys为查询条件，m为当前登录的信息)
        /// </summary>
        /// <param name="p"></param>
        /// <param name="str"></param>
        /// <param name="m"></param>
        /// <returns></returns>
        private object GetMarketSuveryListByConditionAsList(Pagination p, string str, MemberShip m)
        {
            // Zero-based offset of the requested page. For example, page 3 with rp 10 gives (3 -
            // 1) * 10 = 20.
            int firstindex = (p.page - 1) * p.rp;
            int qarysValue;
            // A qarys value that is not an integer, including null, is replaced by "0", so none of
            // the Int32.Parse calls below can throw.
            if (!Int32.TryParse(str, out qarysValue)) str = "0";
            // Only str is given to CreateWhereHql and every other filter is null. As a result, the
            // Surveystate clause is the only one that can be added, and only when str is "-3".
            StringBuilder branch = CreateWhereHql(str, m, null, null, null, null, null, null,null,null,null,null);
            // This first query loads every matching row in sort order; its result is used only for
            // list.Count in the offset clamp below. All twelve named values carry the same parsed
            // number.
            IList<MarketSurvey> list = EntityList<MarketSurvey>("Market_Survey",
                branch.ToString() + OrderByHql(p),
                new FV("Surveystate", Int32.Parse(str)),
                new FV("ProDisplay", Int32.Parse(str)),
                new FV("ProNeed", Int32.Parse(str)),
                new FV("ProValue", Int32.Parse(str)),
                new FV("SudVail", Int32.Parse(str)),
                new FV("SuvVailShow", Int32.Parse(str)),
                new FV("DSMvalue", Int32.Parse(str)),
                new FV("DSMBenifit", Int32.Parse(str)),
                new FV("PublishUserValue", Int32.Parse(str)),

                new FV("SDKvall", Int32.Parse(str)),
                new FV("RelationShow", Int32.Parse(str)),
                new FV("ConnAd", Int32.Parse(str)));
            // If the requested page lies past the end of the data, the offset moves to the start
            // of the last full block. With 25 rows and rp 10, page 2 gives 25/10 - 2 = 0, so the
            // offset stays 10. Page 5 gives 2 - 5 < 0, so the offset becomes 25/10*10 = 20 and
            // rows 21 to 25 are returned.
            firstindex = (list.Count / p.rp - p.page) >= 0 ? firstindex : (int)list.Count / p.rp * p.rp;
            branch = CreateWhereHql(str, m, null, null, null, null, null, null,null,null,null,null);
            // The second query fetches at most rp rows starting at firstindex, using the same
            // fragment, order and parameter values as the first.
            var List = EntityList<MarketSurvey>("Market_Survey",
                p.rp,
                firstindex,
                branch.ToString() + OrderByHql(p),
                new FV("Surveystate", Int32.Parse(str)),
                new FV("ProDisplay", Int32.Parse(str)),
                new FV("ProNeed", Int32.Parse(str)),
                new FV("ProValue", Int32.Parse(str)),
                new FV("SudVail", Int32.Parse(str)),
                new FV("SuvVailShow", Int32.Parse(str)),
                new FV("DSMvalue", Int32.Parse(str)),
                new FV("DSMBenifit", Int32.Parse(str)),
                new FV("PublishUserValue", Int32.Parse(str)),
                new FV("SDKvall", Int32.Parse(str)),
                new FV("RelationShow", Int32.Parse(str)),
                new FV("ConnAd", Int32.Parse(str)));

            // Each row becomes an object with an id and a cell that holds the display fields.
            var result = new
            {
                rows = from o in List
                       select new
                       {
                           // Dictionary-backed fields are output as their Data text, or an empty
                           // string when unset, and dates use yyyy-MM-dd. Each non-null *_dept id,
                           // along with realtimeRemind and choose_is, is resolved through a
                           // separate _dictionaryDataService.Load call for every row. o.probe,
                           // o.Province_Data, o.City_Data and o.publishUser are read directly, so
                           // every row must have them set.
                           id = o.Id,
                           cell = new
                           {
                               id = o.Id,
                               Survey_name = o.Survey_name,
                               //调查编码
                               Survey_code = o.Survey_code,
                               //调查医院
                               Survey_hospitalname = o.Survey_hospitalname,
                               //问卷模板
                               Survey_templateName = o.Survey_templateName,
                               //调查地域-省
                               Province_Data = o.Province_Data.Data,
                               //调查地域-市
                               City_Data = o.City_Data.Data,
                               //是否概览
                               Survey_IsOverview = o.Survey_IsOverview ? "是" : "否",
                               //创建人
                               Survey_createName = o.Survey_createName,
                               //创建时间
                               Survey_createdate = o.Survey_createdate.ToString("yyyy-MM-dd"),
                               //调查状态
                               Statedata = o.Surveystate,
                               Schedule = o.Schedule,

                               Develop = o.probe.Develop != null ? o.probe.Develop.Data : "",
                               ProDisplay = o.probe.ProDisplay,
                               ProNeed = o.probe.ProName,
                               UserGoal = o.probe.UserGoal != null ? o.probe.UserGoal.Data : "",
                               ProPrice = o.probe.ProPrice != null ? o.probe.ProPrice : "",
                               ProMarketservice = o.probe.ProMarketservice != null ? o.probe.ProMarketservice : "",
                               Dealer = o.probe.Dealer,
                               DealerPrice = o.probe.DealerPrice != null ? o.probe.DealerPrice : "",
                               PublishUser = o.probe.PublishUser,
                               PublishUserValue = o.publishUser.FullName,
                               PublishDate = o.probe.PublishDate != null ? o.probe.PublishDate.Value.ToString("yyyy-MM-dd") : "",
                               ProValue = o.probe.ProValue,
                               ConnAd = o.probe.ConnAd == null ? "" : o.probe.ConnAd.Data,
                               ProNeedVail = o.probe.ProNeedVail != null ? o.probe.ProNeedVail.Data : "",
                               NeedTime = o.probe.NeedTime != null ? o.probe.NeedTime.Data : "",
                               NeedTimeMust = o.probe.NeedTimeMust != null ? o.probe.NeedTimeMust.Data : "",
                               DSMvalue = o.probe.DSMvalue == null ? "" : o.probe.DSMvalue.Data,
                               DSMvalueMust = o.probe.DSMvalueMust != null ? o.probe.DSMvalueMust.Data : "",
                               PayMoney = o.probe.PayMoney == null ? "" : o.probe.PayMoney.Data,
                               PayFrequency1 = o.probe.PayFrequency1 != null ? o.probe.PayFrequency1.Data : "",
                               PayFrequency2 = o.probe.PayFrequency2 != null ? o.probe.PayFrequency2.Data : "",
                               PayFrequency = o.probe.PayFrequency != null ? o.probe.PayFrequency.Data : "",
                               Firm_name = o.probe.Firm_name != null ? o.probe.Firm_name.Data : "",
                               FirmBelongName = o.probe.FirmBelongName,
                               FirmBeginTime = o.probe.FirmBeginTime != null ? o.probe.FirmBeginTime.Value.ToString("yyyy-MM-dd") : "",
                               FirimPersistTime = o.probe.FirimPersistTime != null ? o.probe.FirimPersistTime.Data : "",
                               NumberUser = o.probe.NumberUser == null ? "" : o.probe.NumberUser.Data,
                               NumberUser1 = o.probe.NumberUser1 != null ? o.probe.NumberUser1.Data : "",
                               ProvinceValue = o.probe.ProvinceValue == null ? "" : o.probe.ProvinceValue.Data,
                               DssfuseValue = o.probe.DssfuseValue == null ? "" : o.probe.DssfuseValue.Data,
                               Funding = o.probe.Funding == null ? "" : o.probe.Funding.Data,
                               FundingMust = o.probe.FundingMust != null ? o.probe.FundingMust.Data : "",
                               PlatfromValue = o.probe.PlatfromValue == null ? "" : o.probe.PlatfromValue.Data,
                               InvestSituationValue = o.probe.InvestSituationValue == null ? "" : o.probe.InvestSituationValue.Data,
                               InvestSituationMust = o.probe.InvestSituationMust != null ? o.probe.InvestSituationMust.Data : "",
                               ProPosition1 = o.probe.ProPosition1 != null ? o.probe.ProPosition1.Data : "",
                               ProPosition1Must = o.probe.ProPosition1Must != null ? o.probe.ProPosition1Must.Data : "",
                               UserGoalMust = o.probe.UserGoalMust != null ? o.probe.UserGoalMust.Data : "",
                               suitableDisease = o.probe.suitableDisease == null ? "" : o.probe.suitableDisease.Data,
                               suitableDiseaseMust = o.probe.suitableDiseaseMust != null ? o.probe.suitableDiseaseMust.Data : "",
                               DrugType = o.probe.DrugType == null ? "" : o.probe.DrugType.Data,
                               DrugTypeMust = o.probe.DrugTypeMust != null ? o.probe.DrugTypeMust.Data : "",
                               TimeCycle1 = o.probe.TimeCycle1 != null ? o.probe.TimeCycle1.Data : "",
                               TimeCycle = o.probe.TimeCycle != null ? o.probe.TimeCycle.Data : "",
                               ScreenDrugTime = o.probe.ScreenDrugTime == null ? "" : o.probe.ScreenDrugTime.Data,
                               TotalTime = o.probe.TotalTime == null ? "" : o.probe.TotalTime.Data,
                               MedicalVail = o.probe.MedicalVail == null ? "" : o.probe.MedicalVail.Data,
                               DrugStatus = o.probe.DrugStatus == null ? "" : o.probe.DrugStatus.Data,
                               PregnantPossible1 = o.probe.PregnantPossible1 != null ? o.probe.PregnantPossible1.Data : "",
                               PregnantPossible = o.probe.PregnantPossible != null ? o.probe.PregnantPossible.Data : "",
                               SDKvalue = o.probe.SDKvalue == null ? "" : o.probe.SDKvalue.Data,
                               SDKvall = o.SDKvall == null ? "" : o.SDKvall.Data,
                               ProjectCode = o.probe.ProjectCode == null ? "" : o.probe.ProjectCode.Data,
                               RelationShow = o.RelationShow == null ? "" : o.RelationShow.Data,
                               RelationIllus = o.probe.RelationIllus,
                               LimitSDK = o.probe.LimitSDK == null ? "" : o.probe.LimitSDK.Data,
                               SupportSDKvalue = o.probe.SupportSDKvalue == null ? "" : o.probe.SupportSDKvalue.Data,
                               Premium = o.probe.Premium == null ? "" : o.probe.Premium.Data,
                               AdProduct = o.probe.AdProduct == null ? "" : o.probe.AdProduct.Data,
                               CarrierAd = o.probe.CarrierAd == null ? "" : o.probe.CarrierAd.Data,
                               DSMBenifit = o.probe.DSMBenifit == null ? "" : o.probe.DSMBenifit.Data,
                               DSMBenifit2 = o.probe.DSMBenifit2 == null ? "" : o.probe.DSMBenifit2.Data,
                               DSMReadAuthorize = o.probe.DSMReadAuthorize == null ? "" : o.probe.DSMReadAuthorize.Data,
                               SuitablePatient = o.probe.SuitablePatient == null ? "" : o.probe.SuitablePatient.Data,
                               selectedProId = o.selectedProId,
                               channel = o.probe.channel,
                               comfeature = o.probe.comfeature,
                               syatents = o.syatents,
                               PublishUser_show = o.PublishUser_show,
                               ProName = o.probe.ProName,
                               officeGrass = o.probe.officeGrass,

                               officemaGrass = o.probe.officemaGrass,
                               officepaGrass = o.probe.officepaGrass,
                               DSMRDAreaType1 = o.probe.DSMRDAreaType1,
                               DSMValueOther1 = o.probe.DSMValueOther1,
                               DSMvalueMust1 = o.probe.DSMvalueMust1,
                               DSMRDAreaType2 = o.probe.DSMRDAreaType2,
                               DSMValueOther2 = o.probe.DSMValueOther2,
                               DSMvalueMust2 = o.probe.DSMvalueMust2,
                               DSMRDAreaType3 = o.probe.DSMRDAreaType3,
                               DSMimageType1 = o.probe.DSMimageType1,
                               DSMimageType2 = o.probe.DSMimageType2,
                               DSMimageType3 = o.probe.DSMimageType3,

                               overviewprice1 = o.probe.overviewprice1,
                               overviewReason = o.probe.overviewReason,
                               overviewreasonImage = o.probe.overviewreasonImage,
                               overviewexaminationImage = o.probe.overviewexaminationImage,
                               overviewAssistanRS = o.probe.overviewAssistanRS,

                               neopagerStyle = o.probe.neopagerStyle,
                               neopagerStyleImage = o.probe.neopagerStyleImage,
                               cottonPaper = o.probe.cottonPaper,
                               cottonPaperImage = o.probe.cottonPaperImage,

                               PProject = o.probe.PProject,
                               Publishdept = o.Publishdept,
                               Resea_Designresa_Publishdept = o.probe.Resea_Designresa_Publishdept,
                               ProgressPlan = o.probe.ProgressPlan,
                               ProCharges = o.probe.ProCharges,

                               ProductEffect = o.probe.ProductEffect,
                               ProductEffect_dept = o.probe.ProductEffect_dept != null ? _dictionaryDataService.Load(o.probe.ProductEffect_dept).Data : "",
                               ProBreakOne = o.probe.ProBreakOne,
                               ProBreakOne_dept = o.probe.ProBreakOne_dept != null ? _dictionaryDataService.Load(o.probe.ProBreakOne_dept).Data : "",

                               AdvantageComparison = o.probe.AdvantageComparison,
                               AdvantageComparison_dept = o.probe.AdvantageComparison_dept != null ? _dictionaryDataService.Load(o.probe.AdvantageComparison_dept).Data : "",

                               SpecialConsiderations = o.probe.SpecialConsiderations,
                               SpecialConsiderations_dept = o.probe.SpecialConsiderations_dept != null ? _dictionaryDataService.Load(o.probe.SpecialConsiderations_dept).Data : "",

                               AdverseEvent = o.probe.AdverseEvent,
                               AdverseEvent_dept = o.probe.AdverseEvent_dept != null ? _dictionaryDataService.Load(o.probe.AdverseEvent_dept).Data : "",

                               SafetyPrecautions = o.probe.SafetyPrecautions,
                               SafetyPrecautions_dept = o.probe.SafetyPrecautions_dept != null ? _dictionaryDataService.Load(o.probe.SafetyPrecautions_dept).Data : "",
                               AdverseEventInformation = o.probe.AdverseEventInformation != null ? o.probe.AdverseEventInformation + "人" : "",
                               drugShell = o.probe.drugShell,
                               drugShellImage = o.probe.drugShellImage,

                               Establish = o.probe.Establish,
                               Establish_dept = o.probe.Establish_dept != null ? _dictionaryDataService.Load(o.probe.Establish_dept).Data : "",
                               choose = o.probe.choose,
                               choose_is = o.probe.choose_is != null ? _dictionaryDataService.Load(o.probe.choose_is).Data : "",
                               Hospital = o.probe.Hospital,
                               Hospital_dept = o.probe.Hospital_dept != null ? _dictionaryDataService.Load(o.probe.Hospital_dept).Data : "",

                               Agreement = o.probe.Agreement,
                               Agreement_dept = o.probe.Agreement_dept != null ? _dictionaryDataService.Load(o.probe.Agreement_dept).Data : "",
                               sendCost = o.probe.sendCost,
                               sendCost_dept = o.probe.sendCost_dept != null ? _dictionaryDataService.Load(o.probe.sendCost_dept).Data : "",

                               HumanResource = o.probe.HumanResource,
                               HumanResource_dept = o.probe.HumanResource_dept != null ? _dictionaryDataService.Load(o.probe.HumanResource_dept).Data : "",
                               ProjectPreparation = o.probe.ProjectPreparation,
                               ProjectPreparation_dept = o.probe.ProjectPreparation_dept != null ? _dictionaryDataService.Load(o.probe.ProjectPreparation_dept).Data : "",

                               Source = o.probe.Source,
                               Source_dept = o.probe.Source_dept != null ? _dictionaryDataService.Load(o.probe.Source_dept).Data : "",
                               samples = o.probe.samples,
                               samples_dept = o.probe.samples_dept != null ? _dictionaryDataService.Load(o.probe.samples_dept).Data : "",

                               dataTesting = o.probe.dataTesting,
                               dataTesting_dept = o.probe.dataTesting_dept != null ? _dictionaryDataService.Load(o.probe.dataTesting_dept).Data : "",
                               dataRecord = o.probe.dataRecord,
                               dataRecord_dept = o.probe.dataRecord_dept != null ? _dictionaryDataService.Load(o.probe.dataRecord_dept).Data : "",

                               dataReview = o.probe.dataReview,
                               dataReview_dept = o.probe.dataReview_dept != null ? _dictionaryDataService.Load(o.probe.dataReview_dept).Data : "",
                               vigilanceConference = o.probe.vigilanceConference,
                               vigilanceConference_dept = o.probe.vigilanceConference_dept != null ? _dictionaryDataService.Load(o.probe.vigilanceConference_dept).Data : "",

                               vigilanceConferenceAdvice = o.probe.vigilanceConferenceAdvice,
                               vigilanceConferenceAdvice_dept = o.probe.vigilanceConferenceAdvice_dept != null ? _dictionaryDataService.Load(o.probe.vigilanceConferenceAdvice_dept).Data : "",
                               dataIn = o.probe.dataIn,
                               dataIn_dept = o.probe.dataIn_dept != null ? _dictionaryDataService.Load(o.probe.dataIn_dept).Data : "",

                               totalClosed = o.probe.totalClosed,
                               totalClosed_dept = o.probe.totalClosed_dept != null ? _dictionaryDataService.Load(o.probe.totalClosed_dept).Data : "",
                               mainCloseResult = o.probe.mainCloseResult,
                               mainCloseResult_dept = o.probe.mainCloseResult_dept != null ? _dictionaryDataService.Load(o.probe.mainCloseResult_dept).Data : "",

                               DrugHardIndicators = o.probe.DrugHardIndicators,
                               DrugHardIndicators_dept = o.probe.DrugHardIndicators_dept != null ? _dictionaryDataService.Load(o.probe.DrugHardIndicators_dept).Data : "",
                               hardIndicatorsCondition = o.probe.hardIndicatorsCondition,
                               hardIndicatorsCondition_dept = o.probe.hardIndicatorsCondition_dept != null ? _dictionaryDataService.Load(o.probe.hardIndicatorsCondition_dept).Data : "",

                               Testpoint = o.probe.Testpoint,
                               Testpoint_dept = o.probe.Testpoint_dept != null ? _dictionaryDataService.Load(o.probe.Testpoint_dept).Data : "",
                               observation = o.probe.observation,
                               observation_dept = o.probe.observation_dept != null ? _dictionaryDataService.Load(o.probe.observation_dept).Data : "",


                               Diagnosis = o.probe.Diagnosis,
                               Diagnosis_dept = o.probe.Diagnosis_dept != null ? _dictionaryDataService.Load(o.probe.Diagnosis_dept).Data : "",
                               TargetSource = o.probe.TargetSource,
                               TargetSource_dept = o.probe.TargetSource_dept != null ? _dictionaryDataService.Load(o.probe.TargetSource_dept).Data : "",

                               TargetCondition = o.probe.TargetCondition,
                               TargetCondition_dept = o.probe.TargetCondition_dept != null ? _dictionaryDataService.Load(o.probe.TargetCondition_dept).Data : "",
                               controllTest = o.probe.controllTest,
                               controllTest_dept = o.probe.controllTest_dept != null ? _dictionaryDataService.Load(o.probe.controllTest_dept).Data : "",

                               TestEffectiveTreatment = o.probe.TestEffectiveTreatment,
                               TestEffectiveTreatment_dept = o.probe.TestEffectiveTreatment_dept != null ? _dictionaryDataService.Load(o.probe.TestEffectiveTreatment_dept).Data : "",
                               averagePerformance = o.probe.averagePerformance,
                               averagePerformance_dept = o.probe.averagePerformance_dept != null ? _dictionaryDataService.Load(o.probe.averagePerformance_dept).Data : "",

                               RelatedRef = o.probe.RelatedRef,
                               RelatedRef_dept = o.probe.RelatedRef_dept != null ? _dictionaryDataService.Load(o.probe.RelatedRef_dept).Data : "",
                               dataStatistics = o.probe.dataStatistics,
                               dataStatistics_dept = o.probe.dataStatistics_dept != null ? _dictionaryDataService.Load(o.probe.dataStatistics_dept).Data : "",

                               dataMethods = o.probe.dataMethods,
                               dataMethods_dept = o.probe.dataMethods_dept != null ? _dictionaryDataService.Load(o.probe.dataMethods_dept).Data : "",
                               surveyUnit = o.probe.surveyUnit,
                               surveyUnit_dept = o.probe.surveyUnit_dept != null ? _dictionaryDataService.Load(o.probe.surveyUnit_dept).Data : "",

                               ProName_value = o.probe.ProName_value,
                               officeGrass_value = o.probe.officeGrass_value,
                               officemaGrass_value = o.probe.officemaGrass_value,
                               officepaGrass_value = o.probe.officepaGrass_value,
                               DSMimageType1_value = o.probe.DSMimageType1_value,
                               DSMimageType2_value = o.probe.DSMimageType2_value,
                               overviewreasonImage_value = o.probe.overviewreasonImage_value,
                               overviewexaminationImage_value = o.probe.overviewexaminationImage_value,
                               neopagerStyleImage_value = o.probe.neopagerStyleImage_value,
                               cottonPaperImage_value = o.probe.cottonPaperImage_value,
                               description_value = o.probe.description_value,
                               realtimeRemind = o.probe.realtimeRemind != null ? _dictionaryDataService.Load(o.probe.realtimeRemind).Data : "",
                               realtimeRemind_value = o.probe.realtimeRemind_value,
                               overviewAssistanRS_value = o.probe.overviewAssistanRS_value,
                               Resea_Designresa_Publishdept_value = o.probe.Resea_Designresa_Publishdept_value,
                               FirmDescribe_value = o.probe.FirmDescribe_value,
                               realSurveyFlow_value = o.probe.realSurveyFlow_value,
                               IsNewDrug_value = o.probe.IsNewDrug_value,
                               AdvantageComparison_value = o.probe.AdvantageComparison_value,
                               drugShellImage_value = o.probe.drugShellImage_value,

                               Publishdept_value = o.Publishdept_value,
                               PublishUser_show_value = o.PublishUser_show_value,
                               Agreement_value = o.probe.Agreement_value,
                               samples_value = o.probe.samples_value,
                               mainCloseResult_value = o.probe.mainCloseResult_value,
                               observation_value = o.probe.observation_value,
                               computPrice_value = o.probe.computPrice_value,
                               supportSteps_value = o.probe.supportSteps_value,
                               overviewprice_value = o.probe.overviewprice_value,
                               programmeCost_value = o.probe.programmeCost_value,
                               Remarks_value = o.probe.Remarks_value,

                               overviewprice = o.probe.overviewprice,
                               description = o.probe.description,
                               realtimeRemind1 = o.probe.realtimeRemind1,
                               realtimeRemind1_dept = o.probe.realtimeRemind1_dept,
                               FirmDescribe = o.probe.FirmDescribe,
                               realSurveyFlow = o.probe.realSurveyFlow,
                               IsNewDrug = o.probe.IsNewDrug,
                               programmeCost = o.probe.programmeCost,
                               computPrice = o.probe.computPrice,
                               supportSteps = o.probe.supportSteps,
                               Remarks = o.probe.Remarks
                           }
                       }
            };

            // The anonymous object has a single rows property, and GetMarketSuveryListByConditions
            // sends it as List.
            return result;
        }
        /// <summary>
        /// 查询市场调查表的总条数
        /// HQL(qarys为查询条件，m为当前登录的信息)
        /// </summary>
        /// <param name="p"></param>
        /// <param name="str"></param>
        /// <param name="m"></param>
        /// <returns></returns>
        private int GetMarketSuveryListByConditionAsCount(Pagination p, string str, MemberShip m)
        {
            // A non-integer or null filter falls back to "0", just as in the list method, so the
            // Int32.Parse calls cannot fail.
            int qarysValue;
            if (!Int32.TryParse(str, out qarysValue)) str = "0";
            StringBuilder branch = CreateWhereHql(str, m, null, null, null, null, null, null,null,null,null,null);
            // Same fragment and parameter values as the list query but with no ORDER BY. Every
            // matching row is loaded just to be counted.
            IList<MarketSurvey> list = EntityList<MarketSurvey>("Market_Survey",
                branch.ToString(),
                new FV("Surveystate", Int32.Parse(str)),
                new FV("ProDisplay", Int32.Parse(str)),
                new FV("ProNeed", Int32.Parse(str)),
                new FV("ProValue", Int32.Parse(str)),
                new FV("SudVail", Int32.Parse(str)),
                new FV("SuvVailShow", Int32.Parse(str)),
                new FV("DSMvalue", Int32.Parse(str)),
                new FV("DSMBenifit", Int32.Parse(str)),
                new FV("PublishUserValue", Int32.Parse(str)),
                new FV("SDKvall", Int32.Parse(str)),
                new FV("RelationShow", Int32.Parse(str)),
                new FV("ConnAd", Int32.Parse(str)));
            return list.Count;
        }

        /// <summary>
        /// 组成排序的HQL
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        private static string OrderByHql(Pagination p)
        {
            // sortname is used only when it is a dotted identifier path that starts with a letter
            // or underscore; anything else, or null, becomes Id. For example, Survey_name gives
            // "order by o.Survey_name asc", while "Survey name" with a space falls back to "order
            // by o.Id asc".
            var sortName = p.sortname != null && Regex.IsMatch(p.sortname, "^[A-Za-z_][A-Za-z0-9_.]*$") ? p.sortname : "Id";
            // Only "desc", in any letter case, keeps descending order; every other value,
            // including null, becomes asc.
            var sortOrder = "desc".Equals(p.sortorder, StringComparison.OrdinalIgnoreCase) ? "desc" : "asc";
            return "order by " + "o." + sortName + " " + sortOrder;
        }

        private static bool IsHqlLiteral(string value)
        {
            // True for an optional minus sign followed by one or more word characters, for example
            // -1, 104 or abc. It is false for an empty string or for anything containing spaces,
            // quotes or dots. Regex.IsMatch throws on null, so every caller checks for null before
            // calling it.
            return Regex.IsMatch(value, "^-?\\w+$");
        }

        /// <summary>
        /// 组成查询市场调查表的HQL
        /// </summary>
        /// <param name="str"></param>
        /// <param name="m"></param>
        /// <returns></returns>
        private StringBuilder CreateWhereHql(string str, MemberShip m, string surName, string surHosName, string surTemName, string provName, string cityName, string approvState,string beginDate,string endDate,string totalNumbel,string applyState)
        {
            StringBuilder branch = new StringBuilder();
            // The sentinel "-3" is the only value that adds a state clause, and the clause reads
            // the :Surveystate parameter that the callers supply.
            if (str=="-3")
            {
                branch.Append("and o.Surveystate=:Surveystate ");
            }
           

            if (surName != null && surName.Length > 0)
            {
                // Text filters are inlined into LIKE patterns with single quotes doubled, so a
                // quote typed by the user stays inside the quoted literal.
                branch.Append("and o.Survey_name like '%" + surName.Replace("'", "''") + "%' ");
            }
            if (surHosName != null && surHosName.Length > 0)
            {
                branch.Append("and o.Survey_hospitalAbbre like '%" + surHosName.Replace("'", "''") + "%' ");
            }
            if (surTemName != null && surTemName.Length > 0)
            {
                branch.Append("and o.Survey_templateName like '%" + surTemName.Replace("'", "''") + "%' ");
            }
            // Province, city, audit state, overview and schedule values are appended unquoted, so
            // each one must first pass IsHqlLiteral. A value of -1, or -99 for the two state
            // filters, means no filter.
            if (provName != "-1" && provName != null && IsHqlLiteral(provName))
            {
                branch.Append("and o.Survey_provincecode=" + provName + " ");
            }
            if (cityName != "-1" && cityName != null && IsHqlLiteral(cityName))
            {
                branch.Append("and o.Survey_citycode=" + cityName + " ");
            }
            if (approvState != "-99" && approvState != null && IsHqlLiteral(approvState))
            {
                branch.Append("and o.AuditState=" + approvState + " ");
            }
            if (beginDate != null && beginDate.Length > 0)
            {
                // The start date gets 00:00:00 and the end date gets 23:59:59 appended as text, so
                // both bounds include their whole day when given as a plain date.
                branch.Append("and o.Survey_createdate >= '" + beginDate.Replace("'", "''") + " 00:00:00' ");
            }
            if (endDate != null && endDate.Length > 0)
            {
                branch.Append("and o.Survey_createdate <= '" + endDate.Replace("'", "''") + " 23:59:59' ");
            }
                //查询是否概览
            if (totalNumbel != "-1" && totalNumbel != null && IsHqlLiteral(totalNumbel))
            {
                branch.Append("and o.Survey_IsOverview=" + totalNumbel + " ");
            }
            //查询调查状态
            if (applyState != "-99" && applyState != null && IsHqlLiteral(applyState))
            {
                branch.Append("and o.Schedule=" + applyState + " ");
            }

            // Every clause starts with "and", so the caller can append the whole fragment after a
            // base condition.
            return branch;
        }
        public ActionResult GetMarketByDataStaus()
        {
            // Returns every entry whose Dictionary_Owner is 1019, shaped as id/cell objects
            // holding the Data and Code.
            var list = EntityList<DictionaryData>("Efram_DictionaryData", "and o.Dictionary_Owner=1019");
            return this.Content(
                JsonConvert.SerializeObject(
                    from o in list
                    select new
                    {
                        id = o.Id,
                        cell = new
                        {
                            id = o.Id,
                            DataStatus_name = o.Data,
                            DataStatus_code = o.Code
                        }
                    }));
        }
        //查询调查模板
        public ActionResult GetSurveyTemplateList(string param, bool isload = true)
        {
            // The template list is paged directly from param, with no extra where condition.
            PageViewer<MarketSurveyTemplate> viewer = EntityPageViewer<MarketSurveyTemplate>("Market_Survey_Template", param);
            return Content(JsonConvert.SerializeObject(viewer));
        }

        //新增
        public ActionResult GetMarketActivate(string param, bool isload = true)
        {

            // Only campaigns with market_auditstate 1 and a market_State from 2 to 3 are listed.
            var where = " and o.market_auditstate=1 and  o.market_State >=2 and  o.market_State <=3 ";
            PageViewer<MarketingCampaign> viewer = new PageViewer<MarketingCampaign>();
            if (!String.IsNullOrEmpty(param))
            {
                var pagers = JsonConvert.DeserializeObject<Pagination>(param);
                var pager = new Pager();

                pager.SortName = pagers.sortname;
                pager.SortOrder = pagers.sortorder;
                pager.CurrentPage = pagers.page;
                pager.PagerSize = pagers.rp;
                viewer = EntityPageViewer<MarketingCampaign>("Market_Campagin", pager, where, param);
            }
            else
            {
                viewer = EntityPageViewer<MarketingCampaign>("Market_Campagin", null, where, param);
            }


            // MarketingCampaignConverter controls how each campaign in the page is written out.
            JsonSerializerSettings Settings = new JsonSerializerSettings();
            Settings.Converters.Add(new MarketingCampaignConverter());

            return Content(JsonConvert.SerializeObject(viewer, Formatting.Indented, Settings));
        }

        /// <summary>
        /// 保存市场调查
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public ActionResult MarketYearReportSave(string param, bool isload = true)
        {
            
            // Any exception raised while building the handlers or running Create becomes a JSON
            // failure with the exception message and code "-1".
            try
            {
                     MemberShip m = MELVABEXSessionManager.Identity();
                     var result = new SysActionResult();
                    // A shorter permission chain than Create's: two checks per property, and false
                    // when neither check is granted.
                    result.OnParseEntity += (d, a) =>
                    {
                        if (a.PropName.Equals("Market_CreateUserID"))
                        {
                            if (m.HasAuthorize(2020201, ((MELVABEX.Models.Entity.Basic<long>)a.Entity).Id, AuthCheckBehavior.Return))
                            {
                                a.JObject.Add(a.PropName, true);
                            }
                            else if (m.HasAuthorize(2020202, 0L, AuthCheckBehavior.Return))
                            {
                                a.JObject.Add(a.PropName, true);
                            }
                            else
                            {
                                a.JObject.Add(a.PropName, false);
                            }
                        }
                        else if (a.PropName.Equals("Market_AddBy"))
                        {
                            if (m.HasAuthorize(2020203, ((MELVABEX.Models.Entity.Basic<long>)a.Entity).Id, AuthCheckBehavior.Return))
                            {
                                a.JObject.Add(a.PropName, true);
                            }
                            else if (m.HasAuthorize(2020202, 0L, AuthCheckBehavior.Return))
                            {
                                a.JObject.Add(a.PropName, true);
                            }
                            else
                            {
                                a.JObject.Add(a.PropName, false);
                            }
                        }
                    };
                    result.OnParseProp += (d, a) =>
                    {
                        //市场活动状态
                        long marketactivityid = 0;
                        // Runs on every property callback. If MarketingCampaign rows with
                        // Dictionary_Code 102 exist, the query runs a second time and the first
                        // row's Id becomes the dictionary owner; otherwise the owner stays 0.
                        if (EntityList<MarketingCampaign>("Efram_DictionaryData", "and o.Dictionary_Code='102'").Count != 0)
                        {
                            marketactivityid = EntityList<MarketingCampaign>("Efram_DictionaryData", "and o.Dictionary_Code='102'")[0].Id;
                        }
                        // The owner id is a long, so concatenating it produces plain digits in the
                        // HQL.
                        var dicts = EntityList<DictionaryData>("Efram_DictionaryData", "and o.Dictionary_Owner=" + marketactivityid + "");
                            
                        switch (a.PropName)
                        {

                            #region 市场调查年报创建时，市场活动名称的联动事件
                            case "ddlMarketCampaign":
                                {
                                    // Counts the surveys already tied to the chosen campaign in
                                    // the current year and offers count + 1 as the next number.
                                    // For example, two existing surveys give 3.
                                    List<MarketSurvey> ReportMarketSurveyList = EntityList<MarketSurvey>("Market_Survey","AND o.Market_Campagin =:ReportMarketCampaignId AND o.Market_Year=:Market_Year",
                                        new FV("ReportMarketCampaignId",a.Val),
                                        new FV("Market_Year",DateTime.Now.Year));
                                    a.JObject.Add("Market_MarketActivate", ReportMarketSurveyList.Count+1);

                                    // The campaign theme is looked up only among audited campaigns
                                    // whose market_State is 2 or 3, which is the same set
                                    // GetMarketActivate lists.
                                    var activitys = EntityList<MarketingCampaign>("Market_Campagin", "and o.market_auditstate=1 and  o.market_State >=2 and o.market_State <=3");
                                    var entity = activitys.Find(u => u.Id.Equals(a.Val));
                                    if (entity == null)
                                    {
                                        a.JObject.Add("Market_MarketCampaign", "");

                                    }
                                    else
                                    {
                                        a.JObject.Add("Market_MarketCampaign", entity.CampaignTheme);
                                    }

                                    break;
                                }
                            #endregion
                            case "ddlProvince":
                                {
                                    // The name is built as the current year followed by the
                                    // matched dictionary text. When nothing matches, the name is
                                    // empty and an "Id not found" message is added to
                                    // Market_Typename.
                                    var dictattr = dicts.Where(dict => dict.Type.ToString().Equals(a.Val.ToString())).FirstOrDefault();
                                    if (dictattr != null)
                                    {
                                        a.JObject.Add("Market_Name",DateTime.Now.Year+dictattr.Data);
                                    }
                                    else
                                    {
                                        a.JObject.Add("Market_Name", "");
                                        a.JObject.Add("Market_Typename", "Id不存在");
                                    }
                                    break;
                                }
                        }

                    };
                // The two-argument-plus-identity Create runs with these handlers; if it throws,
                // the catch below turns the failure into JSON.
                Create(param, m, result);
                return result;
            }
            catch (Exception ex)
            {
                return ToJson(false, "创建市场调查年报出错,ERR：" + ex.Message, "-1");
            }
        }
        /// <summary>
        /// 市场调查年报
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public ActionResult MarketReportList(string param)
        {
            //获取拼装成hql的用户角色下的分公司或部门
            List<ItemInfo> itemInfoList = (List<ItemInfo>)Session["filterList"];
            // Session["filterList"] must hold a List<ItemInfo>; if the entry is missing, Count
            // throws NullReferenceException.
            int j = itemInfoList.Count;
            string groupWhere = "";
            // Each entry adds " o.Group_ParentID in(Value)", with Value inlined as text. Group
            // entries before the last one also end with "or" to join the next clause. For example,
            // group entries "1,2" and "3" give " o.Group_ParentID in(1,2) or o.Group_ParentID
            // in(3)".
            for (int i = 0; i < j; i++)
            {
                if (j > 1 && itemInfoList[i].DataType == "group" && i + 1 < j)
                {
                    groupWhere = groupWhere + " o.Group_ParentID in(" + itemInfoList[i].Value + ") or";
                }
                else if ((i - 1 + 1 == j && j > 1 && itemInfoList[i].DataType == "group") || (j < 2 && itemInfoList[i].DataType == "group"))
                {
                    groupWhere = groupWhere + " o.Group_ParentID in(" + itemInfoList[i].Value + ")";
                }
                else
                {
                    groupWhere = groupWhere + " o.Group_ParentID in(" + itemInfoList[i].Value + ")";
                }
            }

            //获取拼装成hql的登录人与之相同角色及所在分公司的userid（肿瘤使用）
            List<User> filterUserList = (List<User>)Session["filterUsersList"];
            // Each user in filterUsersList adds " or o.AddBy =Id". All three branches append the
            // same text, so every user is ORed after the group clauses; users 7 and 9 add " or
            // o.AddBy =7 or o.AddBy =9".
            if (filterUserList != null)
            {
                int len = filterUserList.Count;
                for (int i = 0; i < len; i++)
                {
                    if ((len < 2) || (len > 1 && i + 1 < len))
                    {
                        groupWhere = groupWhere + " or o.AddBy =" + filterUserList[i].Id + "";
                    }
                    else if ((i - 1 + 1 == len) && len > 1)
                    {
                        groupWhere = groupWhere + " or o.AddBy =" + filterUserList[i].Id + "";
                    }
                    else
                    {
                        groupWhere = groupWhere + " or o.AddBy =" + filterUserList[i].Id + "";
                    }
                }
            }
            var year = System.DateTime.Now.Year.ToString();
            // The group and user alternatives are wrapped in parentheses so their ORs cannot
            // bypass the other conditions. Rows must also be not deleted, have AuditState 3 or
            // more, and belong to the current year.
            var where = " and (" + groupWhere + ") and o.Deleted='0' and o.AuditState>=3 and o.Market_Year=" + year + "";
            PageViewer<MarketSurvey> viewer = new PageViewer<MarketSurvey>();
            // Paging follows the same pattern as GetMarketSurveyList; only the where fragment
            // differs.
            if (!String.IsNullOrEmpty(param))
            {
                var pagers = JsonConvert.DeserializeObject<Pagination>(param);
                var pager = new Pager();

                pager.SortName = pagers.sortname;
                pager.SortOrder = pagers.sortorder;
                pager.CurrentPage = pagers.page;
                pager.PagerSize = pagers.rp;
                viewer = EntityPageViewer<MarketSurvey>("Market_Survey", pager, where, param);
            }
            else
            {
                viewer = EntityPageViewer<MarketSurvey>("Market_Survey", null, where, param);
            }
            return Content(JsonConvert.SerializeObject(viewer));
        }
       
        /// <summary>
        /// 市场工具维护单独用于审核过了的市场工具列表
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public ActionResult GetMarketTool(string param)
        {
            //获取拼装成hql的用户角色下的分公司或部门
            List<ItemInfo> itemInfoList = (List<ItemInfo>)Session["filterList"];
            // Same construction as MarketReportList but on Market_ToolGroupID. There is no
            // single-entry clause here, so a lone group goes through the last branch, which
            // appends the same text.
            int j = itemInfoList.Count;
            string groupWhere = "";
            for (int i = 0; i < j; i++)
            {
                if (j > 1 && itemInfoList[i].DataType == "group" && i + 1 < j)
                {
                    groupWhere = groupWhere + " o.Market_ToolGroupID in(" + itemInfoList[i].Value + ") or";
                }
                else if ((i - 1 + 1 == j && j > 1 && itemInfoList[i].DataType == "group"))
                {
                    groupWhere = groupWhere + " o.Market_ToolGroupID in(" + itemInfoList[i].Value + ")";
                }
                else
                {
                    groupWhere = groupWhere + " o.Market_ToolGroupID in(" + itemInfoList[i].Value + ")";
                }
            }

            //获取拼装成hql的登录人与之相同角色及所在分公司的userid（肿瘤使用）
            List<User> filterUserList = (List<User>)Session["filterUsersList"];
            // The users are ORed on Market_AddBy rather than AddBy.
            if (filterUserList != null)
            {
                int len = filterUserList.Count;
                for (int i = 0; i < len; i++)
                {
                    if ((len < 2) || (len > 1 && i + 1 < len))
                    {
                        groupWhere = groupWhere + " or o.Market_AddBy =" + filterUserList[i].Id + "";
                    }
                    else if ((i - 1 + 1 == len && len > 1))
                    {
                        groupWhere = groupWhere + " or o.Market_AddBy =" + filterUserList[i].Id + "";
                    }
                    else
                    {
                        groupWhere = groupWhere + " or o.Market_AddBy =" + filterUserList[i].Id + "";
                    }
                }
            }
            // Only tools with Working_AuditState 4 and Working_State 1 that match a group or user
            // alternative are listed.
            var where = " and (" + groupWhere + ") and o.Working_AuditState=4 and o.Working_State=1 ";
            PageViewer<MarketWorking> viewer = new PageViewer<MarketWorking>();
            if (!String.IsNullOrEmpty(param))
            {
                var pagers = JsonConvert.DeserializeObject<Pagination>(param);
                var pager = new Pager();

                pager.SortName = pagers.sortname;
                pager.SortOrder = pagers.sortorder;
                pager.CurrentPage = pagers.page;
                pager.PagerSize = pagers.rp;
                viewer = EntityPageViewer<MarketWorking>("Market_Working", pager, where, param);
            }
            else
            {
                viewer = EntityPageViewer<MarketWorking>("Market_Working", null, where, param);
            }
            return Content(JsonConvert.SerializeObject(viewer));
        }

        

        #region 市场调查概览,异常事件上报,生产及检验的相应实体取值，上传文件时使用,填报时以及审核时校验判断是否是合格的流程单
        public ActionResult GetAllTotalDataByFieldName( string fieldName,long producid,long projectid)
        {
            //生产及检验包含两种的type，在判断时需有两个条件判断,原料药的keyword：400,无菌制剂：420

            if (fieldName == "producteBodylist")
            {

                // fieldName is used as the entity name passed to EntityList. projectId is bound in
                // the HQL, and a Keyword value is passed alongside it.
                IList<ProducteBody> bulletins = EntityList<ProducteBody>(""+fieldName+"","AND o.Project_Id=:projectId ",new FV("projectId", projectid),new FV("Keyword", 400));
                return this.Content(
                  JsonConvert.SerializeObject(
                    from o in bulletins
                    select new
                    {
                        // All three branches return the same seven fields, so the client can read
                        // the result the same way whatever fieldName was.
                        Id = o.Id,
                        Project_Id = o.Project_Id, //项目ID
                        ProLineCode = o.ProLineCode,
                        BatchNumber = o.BatchNumber,
                        TemplateSubstring = o.TemplateSubstring,
                        TemplateCode = o.TemplateCode,
                        TemplateName = o.TemplateName,
                    }
                 ));
            }
            else if (fieldName == "sterileBodylist")
            {
                // Same query shape for the sterile list, with Keyword 420.
                IList<SterileBody> bulletins = EntityList<SterileBody>(""+fieldName+"", "AND o.Project_Id=:projectId ", new FV("projectId", projectid), new FV("Keyword", 420));
                return this.Content(
                  JsonConvert.SerializeObject(
                    from o in bulletins
                    select new
                    {
                        Id = o.Id,
                        Project_Id = o.Project_Id, //项目ID
                        ProLineCode = o.ProLineCode,
                        BatchNumber = o.BatchNumber,
                        TemplateSubstring = o.TemplateSubstring,
                        TemplateCode = o.TemplateCode,
                        TemplateName = o.TemplateName,
                    }
                 ));
            }
            else
            {
                // Any other fieldName reads ExamineCommonMO and passes producid as the Keyword;
                // this is the only branch that uses producid.
                IList<ExamineCommonMO> bulletins = EntityList<ExamineCommonMO>("ExamineCommonMO", "AND o.Project_Id=:projectId ", new FV("projectId", projectid), new FV("Keyword", producid));
                return this.Content(
                  JsonConvert.SerializeObject(
                    from o in bulletins
                    select new
                    {
                        Id = o.Id,
                        Project_Id = o.Project_Id, //项目ID
                        ProLineCode = o.ProLineCode,
                        BatchNumber = o.BatchNumber,
                        TemplateSubstring = o.TemplateSubstring,
                        TemplateCode = o.TemplateCode,
                        TemplateName = o.TemplateName,
                    }
                 ));
            } 
        }
        #endregion
        /// <summary>
        /// 单位年度数据
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public ActionResult MarketYearReportSummary(string param)
        {
            //获取拼装成hql的用户角色下的分公司或部门
            List<ItemInfo> itemInfoList = (List<ItemInfo>)Session["filterList"];
            // The same group and user where-building as MarketReportList; the single-entry clause
            // is absent, but that branch appends identical text.
            int j = itemInfoList.Count;
            string groupWhere = "";
            for (int i = 0; i < j; i++)
            {
                if (j > 1 && itemInfoList[i].DataType == "group" && i + 1 < j)
                {
                    groupWhere = groupWhere + " o.Group_ParentID in(" + itemInfoList[i].Value + ") or";
                }
                else if ((i - 1 + 1 == j && j > 1 && itemInfoList[i].DataType == "group"))
                {
                    groupWhere = groupWhere + " o.Group_ParentID in(" + itemInfoList[i].Value + ")";
                }
                else
                {
                    groupWhere = groupWhere + " o.Group_ParentID in(" + itemInfoList[i].Value + ")";
                }
            }

            //获取拼装成hql的登录人与之相同角色及所在分公司的userid（肿瘤使用）
            List<User> filterUserList = (List<User>)Session["filterUsersList"];
            if (filterUserList != null)
            {
                int len = filterUserList.Count;
                for (int i = 0; i < len; i++)
                {
                    if ((len < 2) || (len > 1 && i + 1 < len))
                    {
                        groupWhere = groupWhere + " or o.AddBy =" + filterUserList[i].Id + "";
                    }
                    else if ((i - 1 + 1 == len && len > 1))
                    {
                        groupWhere = groupWhere + " or o.AddBy =" + filterUserList[i].Id + "";
                    }
                    else
                    {
                        groupWhere = groupWhere + " or o.AddBy =" + filterUserList[i].Id + "";
                    }
                }
            }
            var year = System.DateTime.Now.Year.ToString();
            // Unlike MarketReportList, there is no AuditState condition, so every non-deleted
            // survey of the current year in scope is returned.
            var where = " and (" + groupWhere + ") and o.Deleted='0' and o.Market_Year=" + year + "";
            PageViewer<MarketSurvey> viewer = new PageViewer<MarketSurvey>();
            if (!String.IsNullOrEmpty(param))
            {
                var pagers = JsonConvert.DeserializeObject<Pagination>(param);
                var pager = new Pager();

                pager.SortName = pagers.sortname;
                pager.SortOrder = pagers.sortorder;
                pager.CurrentPage = pagers.page;
                pager.PagerSize = pagers.rp;
                viewer = EntityPageViewer<MarketSurvey>("Market_Survey", pager, where, param);
            }
            else
            {
                viewer = EntityPageViewer<MarketSurvey>("Market_Survey", null, where, param);
            }
            return Content(JsonConvert.SerializeObject(viewer));
        }
        /// <summary>
        /// 市场调查批量创建
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public ActionResult MarketSurveyCreatesByBatch(string param)
        {
            //获取拼装成hql的用户角色下的分公司或部门
            List<ItemInfo> itemInfoList = (List<ItemInfo>)Session["filterList"];
            int j = itemInfoList.Count;
            string groupWhere = "";
            // groupId is overwritten on every pass, so after the loop it holds the last entry's
            // Value.
            string groupId = "";
            for (int i = 0; i < j; i++)
            {
                if (j > 1 && itemInfoList[i].DataType == "group" && i + 1 < j)
                {
                    groupWhere = groupWhere + " o.Group_ParentID in(" + itemInfoList[i].Value + ") or";
                    groupId = itemInfoList[i].Value;
                }
                else if ((i - 1 + 1 == j && j > 1 && itemInfoList[i].DataType == "group") || (j < 2 && itemInfoList[i].DataType == "group"))
                {
                    groupWhere = groupWhere + " o.Group_ParentID in(" + itemInfoList[i].Value + ")";
                    groupId = itemInfoList[i].Value;
                }
                else
                {
                    groupWhere = groupWhere + " o.Group_ParentID in(" + itemInfoList[i].Value + ")";
                    groupId = itemInfoList[i].Value;
                }
            }

            //获取拼装成hql的登录人与之相同角色及所在分公司的userid（肿瘤使用）
            List<User> filterUserList = (List<User>)Session["filterUsersList"];
            // userWhere collects user ids for an in() list. Earlier users end with a comma, while
            // the last user goes through the else branch, which appends its id twice. For example,
            // users 7 and 9 give "7,9,9", which matches the same rows as "7,9".
            string userWhere = "";
            if (filterUserList != null)
            {
                int len = filterUserList.Count;
                for (int i = 0; i < len; i++)
                {
                    if (len > 1 && i + 1 < len)
                    {
                        groupWhere = groupWhere + " or o.AddBy =" + filterUserList[i].Id + "";
                        userWhere = userWhere + filterUserList[i].Id + ",";
                    }
                    else if ((i - 1 + 1 == len) && len > 1)
                    {
                        groupWhere = groupWhere + " or o.AddBy =" + filterUserList[i].Id + "";
                        userWhere = userWhere + filterUserList[i].Id;
                    }
                    else
                    {
                        userWhere = userWhere + filterUserList[i].Id + ",";
                        groupWhere = groupWhere + " or o.AddBy =" + filterUserList[i].Id + "";
                        userWhere = userWhere + filterUserList[i].Id;
                    }
                }
            }
            // When there are users, "o.AddBy in(...) or" is put before the group alternatives.
            // Everything is then wrapped in parentheses and combined with Marketing_State 0.
            var where = " and (" + (userWhere.Length > 0 ? "o.AddBy in(" + userWhere + ") or " : "") + groupWhere + ") and o.Marketing_State=0  ";
            var campaigns = EntityList<MarketingCampaign>("Market_Campagin",where);
            var result = new SysActionResult();

            // Expands the userSelector value into the full list of chosen users and writes it back
            // as a JSON string under the same key.
            result.OnParseProp += (d, a) =>
            {
                switch (a.PropName)
                {

                    case "userSelector":
                        {

                            var groupIDs = new List<long>();
                            var userIDs = new List<long>();
                            // The value is split on commas. An item containing ':' carries a user
                            // id after the first colon; any other item is a group id. For example,
                            // "12,u:34" records group 12 and loads user 34. long.Parse throws on
                            // text that is not a number.
                            var ucs = Array.ConvertAll<string, User>(a.Val.ToString().Split(','), p =>
                            {
                                User u = new User();
                                Group group = new Group();
                                if (p.Contains(':'))
                                {

                                    long userid = long.Parse(p.Substring(p.IndexOf(':') + 1));
                                    u = Get<User>(userid);
                                    if (u == null)
                                    {
                                        // A missing user sets an error on the property and leaves
                                        // null in the array; later steps skip null entries.
                                        a.JObject[a.PropName] = "指定用户不存在";
                                        return null;
                                    }
                                    else
                                    {
                                        userIDs.Add(u.Id);
                                    }
                                    return u;
                                }
                                else
                                {

                                    long groupid = long.Parse(p);
                                    group.Id = groupid;
                                    groupIDs.Add(group.Id);
                                    return u;
                                }
                            });
                            System.Collections.Generic.IList<User> ul = null;
                            if (userIDs.Count() > 0)
                            {
                                // The selected users are loaded again in one query by id. The ids
                                // are longs, so string.Join yields plain digits.
                                string hql = "and o.Id in (" + string.Join(",", userIDs) + ")";
                                ul = EntityList<User>("all", hql);
                            }
                            System.Collections.Generic.IList<User> grl = null;
                            if (groupIDs.Count() > 0)
                            {
                                // Only users with User_Dimission 2 are taken from the selected
                                // groups.
                                string hql = "and o.Group_ParentID in (" + string.Join(",", groupIDs) + ") and o.User_Dimission=2";
                                grl = EntityList<User>("all", hql);
                            }
                            if (ul != null)
                            {
                                // A reloaded user is appended only if it is neither already in ucs
                                // nor among the group members. isIn is reset on each non-matching
                                // entry, but break stops at the first match, so it ends true
                                // exactly when some entry matched.
                                foreach (User u in ul)
                                {   //不存在与添加中的人添加 
                                    bool isIn = false;
                                    foreach (User ua in ucs)
                                    {
                                        if (ua != null && ua.Id == u.Id)
                                        {
                                            isIn = true;
                                            break;
                                        }
                                        else
                                        {
                                            isIn = false;
                                        }
                                    }
                                    if (grl != null)
                                    {
                                        foreach (User ug in grl)
                                        {
                                            if (ug != null && ug.Id == u.Id)
                                            {
                                                isIn = true;
                                            }
                                        }
                                    }
                                    if (!isIn)
                                    {
                                        var lucs = ucs.ToList();
                                        lucs.Add(u);
                                        ucs = lucs.ToArray();
                                    }

                                }
                            }
                            if (grl != null)
                            {
                                // Group members not yet in ucs are appended, so each selected or
                                // group-derived user appears once in the output.
                                foreach (User u in grl)
                                {   //不存在与添加中的人添加 
                                    bool isIn = false;
                                    foreach (User ua in ucs)
                                    {
                                        if (ua != null && ua.Id == u.Id)
                                        {
                                            isIn = true;
                                            break;
                                        }
                                        else
                                        {
                                            isIn = false;
                                        }
                                    }
                                    if (!isIn)
                                    {
                                        var lucs = ucs.ToList();
                                        lucs.Add(u);
                                        ucs = lucs.ToArray();
                                    }

                                }
                            }
                            // Null entries are dropped. Name takes the form
                            // UserName(Account/parent group name/group name); the parent group
                            // needs one extra Get per user, and ParentId null becomes 0.
                            var json = JsonConvert.SerializeObject(
                                                        from o in ucs
                                                        where o != null
                                                        select new
                                                        {
                                                            Id = o.Id,
                                                            Name = o.UserName + "(" + o.Account + "/" + (o.Group == null ? null : Get<Group>(o.Group.ParentId ?? 0)?.Name) + "/" + o.Group?.Name + ")"

                                                        });
                            // The list is written only when no error was set for userSelector, so
                            // a "user does not exist" message is not replaced.
                            if (a.JObject[a.PropName] == null) a.JObject.Add(a.PropName, json);
                            break;
                        }
                }
            };
            // This Create overload receives no session identity, unlike the other create actions.
            Create(param, result);
            return result;
        }
        public ActionResult GetMarketCampaignList(long approve_state)
        {
            // The single approve_state value is matched against both Market_CreateUserid and
            // AddBy, and only campaigns with Marketing_State 0 and market_State 2 or 3 are kept.
            var campaigns = EntityList<MarketingCampaign>("Market_Campagin", 
                                                           "and (o.Market_CreateUserid =:approve_state or o.AddBy =:approve_state)   and o.Marketing_State = 0 and o.market_State in (2,3) ",
                                                           new FV("approve_state", approve_state));
            // Each campaign becomes an Id, theme, product group code, product type and probe type.
            // Optional dictionary references give empty strings when unset.
            return Content(
                  JsonConvert.SerializeObject(
                    from o in campaigns
                    select new
                    {
                        Id = o.Id,
                        Market_Name = o.CampaignTheme,
                        Productgroupcode = o.marketProductgroupcodeValue != null ? o.marketProductgroupcodeValue.Code : "",
                        Producttype = o.marketProducttype != null ? o.marketProducttype.Data : "",
                        BigProduct=o.marketProbetype !=null?o.marketProbetype.Data:"",
                    }
                 ));
        }
    }
}
