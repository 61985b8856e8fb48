/*
 * Serves the market-use actions of MarketController. Each action takes a JSON string, creates a
 * MarketUseResult and attaches OnParseProp handlers before calling one of Format, Read, Query,
 * Edit, Add or DeleteReplace on it. The handlers add readable name keys next to raw ids by looking
 * them up in Customer, User, Contacts, MaterialsGift and DictionaryData rows. Lookup tables come
 * from EntityBiz<T>.FindAll and are filtered in memory. Edit, Add and Delete also parse paramJson
 * again after a successful call and write or drop CustomerLog entries typed
 * CusLogColumn.MarketUseInfo. Each action returns the result's JSON text through Content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    public partial class MarketController : BaseController
    { 
        /// <summary>
        /// 格式化处理
        /// </summary>
        public ActionResult Format (string paramJson)
        {
            // Format's handler matches bare property names: Customer, User, Contacts and
            // MaterialsGift. Each branch adds one "...Name" key to the JObject being parsed. A
            // null value or an id with no matching row gives an empty string.
            MarketUseResult ret = new MarketUseResult();
            // The handler runs once for each property event, and names outside the four branches
            // add nothing. Several branches end with return, which only leaves this lambda, so
            // other properties are not affected.
            ret.OnParseProp += (sender, args) => {
                if (args.PropName == "Customer") {
                    
                        if (args.Val == null) {
                            args.JObject.Add("CustomerName", "");
                            return;
                        }
                        // A value that is present but not an integer string, "" included, makes
                        // long.Parse throw, because only null is screened out above.
                        long uid = long.Parse(args.Val.ToString());
                        // The whole Customer table is read again for every Customer property
                        // event, so a batch of N rows costs N full reads.
                        List<Customer> customes = new EntityBiz<Customer>().FindAll().OrderByDescending(o => o.Id).ToList();

                        // All rows matching the id share the same Id, so sorting by Id first
                        // leaves the matched customer unchanged; the name is taken from the first
                        // match.
                        Customer cusObj=customes.Where(c=>c.Id==uid).FirstOrDefault();
                        if (cusObj == null) {
                            args.JObject.Add("CustomerName", "");
                            return;
                        }
                        string amName = cusObj.Name;
                        args.JObject.Add("CustomerName", amName);
                   
                }
                else if(args.PropName=="User")
                {
                    if(args.Val==null)
                    {
                        // The key is spelled "UsernameName", and Edit and Add write the same key
                        // for User, so these responses share one name.
                        args.JObject.Add("UsernameName","");
                        return;
                    }
                    long uid = long.Parse(args.Val.ToString());
                    // This loads all users for each event and resolves the id to FullName, not
                    // Name.
                    List<User> users = new EntityBiz<User>().FindAll().OrderByDescending(o=>o.Id).ToList();
                    User user = users.Where(d=>d.Id==uid).FirstOrDefault();
                    if (user == null) {
                        args.JObject.Add("UsernameName", "");
                        return;
                    }
                    string bm = user.FullName;
                    args.JObject.Add("UsernameName", bm);

                }
                else if (args.PropName == "Contacts") {

                    if (args.Val == null)
                    {
                        args.JObject.Add("ContactsName", "");
                        return;
                    }
                    // Contacts are not sorted before matching, unlike customers and users.
                    long contractid =long.Parse(args.Val.ToString());
                    List<Contacts> contacts = new EntityBiz<Contacts>().FindAll().ToList();
                    var enObj = contacts.Where(c => c.Id == contractid).FirstOrDefault();
                    if (enObj == null)
                    {
                        args.JObject.Add("ContactsName", "");
                        return;
                    }
                    string consType = enObj.Name;
                    args.JObject.Add("ContactsName", consType);
                 
                }
                else if (args.PropName == "MaterialsGift")
                {

                    if (args.Val == null)
                    {
                        args.JObject.Add("MaterialsGiftName", "");
                        return;
                    }
                    long gid = long.Parse(args.Val.ToString());
                    // FindAll's result is used as a list directly here, with no extra ToList copy.
                    List<MaterialsGift> gifts = new EntityBiz<MaterialsGift>().FindAll();
                    var enObj = gifts.Where(c => c.Id == gid).FirstOrDefault();
                    if (enObj == null)
                    {
                        args.JObject.Add("MaterialsGiftName", "");
                        return;
                    }
                    string consType = enObj.Name;
                    args.JObject.Add("MaterialsGiftName", consType);

                }
            };
          
            // The handler has to be attached before Format is called, because it is the only place
            // the name keys are added. The returned string goes out unchanged.
            string str=ret.Format(paramJson);
            return Content(str);
        }
      
        /// <summary>
        ///查询返回对应的物资吧
        /// </summary>
        /// <param name="paramJson"></param>
        /// <returns></returns>
        public ActionResult Read(string paramJson)
        {
            // Property names arrive as
            // "Entity.Property" paths, and the added keys replace the dot with an underscore.
            MarketUseResult ret = new MarketUseResult();
            // Read's keys follow two patterns. The MarketCensus and UsePeople keys end in "_Name",
            // while the config and MarketInfo keys end in "Name" with no underscore, so renaming
            // one must match what the client reads.
            ret.OnParseProp += (sender, args) => {
                if (args.PropName == "MarketCensus.Customer")
                {
                    if (args.Val == null)
                    {
                        args.JObject.Add("MarketCensus_Customer_Name", "");
                        return;
                    }
                    // This uses the same in-branch full-table load as Format. An id that is
                    // present but non-numeric throws at long.Parse.
                    long uid = long.Parse(args.Val.ToString());
                    List<Customer> customes = new EntityBiz<Customer>().FindAll().OrderByDescending(o => o.Id).ToList();

                    Customer cusObj = customes.Where(c => c.Id == uid).FirstOrDefault();
                    if (cusObj == null) {
                        args.JObject.Add("MarketCensus_Customer_Name", "");
                        return;
                    }
                    string amName = cusObj.Name;
                    args.JObject.Add("MarketCensus_Customer_Name", amName);
                }
                else if (args.PropName == "MarketCensus.Contacts")
                {

                    if (args.Val == null)
                    {
                        args.JObject.Add("MarketCensus_Contacts_Name", "");
                        return;
                    }
                    // Contacts ids resolve to Contacts.Name with no sorting.
                    long contractid = long.Parse(args.Val.ToString());
                    List<Contacts> contacts = new EntityBiz<Contacts>().FindAll().ToList();
                    var enObj = contacts.Where(c => c.Id == contractid).FirstOrDefault();
                    if (enObj == null)
                    {
                        args.JObject.Add("MarketCensus_Contacts_Name", "");
                        return;
                    }
                    string consType = enObj.Name;
                    args.JObject.Add("MarketCensus_Contacts_Name", consType);

                }
                else if (args.PropName == "MarketCensus.MaterialsGift")
                {

                    if (args.Val == null)
                    {
                        args.JObject.Add("MarketCensus_MaterialsGift_Name", "");
                        return;
                    }
                    // Gift ids resolve to MaterialsGift.Name. The branch mirrors Format but with
                    // the dotted key.
                    long gid = long.Parse(args.Val.ToString());
                    List<MaterialsGift> gifts = new EntityBiz<MaterialsGift>().FindAll();
                    var enObj = gifts.Where(c => c.Id == gid).FirstOrDefault();
                    if (enObj == null)
                    {
                        args.JObject.Add("MarketCensus_MaterialsGift_Name", "");
                        return;
                    }
                    string consType = enObj.Name;
                    args.JObject.Add("MarketCensus_MaterialsGift_Name", consType);

                }
                else if (args.PropName == "MarketUseInfo.UsePeople")
                {
                    if (args.Val == null)
                    {
                        args.JObject.Add("MarketUseInfo_UsePeople_Name", "");
                        return;
                    }
                    // UsePeople is a User id and gets FullName. A missing user gives "".
                    long uid = long.Parse(args.Val.ToString());
                    List<User> users = new EntityBiz<User>().FindAll().OrderByDescending(o => o.Id).ToList();
                    User user = users.Where(d => d.Id == uid).FirstOrDefault();
                    if (user == null) {
                        args.JObject.Add("MarketUseInfo_UsePeople_Name", "");
                        return;
                    }
                    string bm = user.FullName;
                    args.JObject.Add("MarketUseInfo_UsePeople_Name", bm);
                }
                else if (args.PropName == "MarketUseInfo.MaterialTypeConfig") {
                    // The two config branches look rows up by their Code string, not by a numeric
                    // id, so there is no parse step. For example, a value "A1" selects the first
                    // DictionaryData whose Code is "A1" and adds its Data text.
                    if (args.Val == null) {
                        args.JObject.Add("MarketUseInfo_MaterialTypeConfigName", "");
                        return;
                    }
                    string key= args.Val.ToString();
                    // The whole dictionary table is loaded and searched by Code alone, so equal
                    // Codes in different groups would resolve to whichever row comes first.
                    List<DictionaryData> dicts = new EntityBiz<DictionaryData>().FindAll().ToList();
                    var dictdataObj = dicts.Where(d => d.Code == key).FirstOrDefault();
                    if (dictdataObj == null) {
                        args.JObject.Add("MarketUseInfo_MaterialTypeConfigName", "");
                        return;
                    }
                    args.JObject.Add("MarketUseInfo_MaterialTypeConfigName", dictdataObj.Data);
                }
                else if (args.PropName == "MarketUseInfo.CountUnitConfig")
                {

                    if (args.Val == null)
                    {
                        args.JObject.Add("MarketUseInfo_CountUnitConfigName", "");
                        return;
                    }
                    // This is the same Code lookup as MaterialTypeConfig, written under the
                    // CountUnitConfigName key.
                    string key = args.Val.ToString();
                    List<DictionaryData> dicts = new EntityBiz<DictionaryData>().FindAll().ToList();
                    var dictdataObj = dicts.Where(d => d.Code == key).FirstOrDefault();
                    if (dictdataObj == null)
                    {
                        args.JObject.Add("MarketUseInfo_CountUnitConfigName", "");
                        return;
                    }
                    args.JObject.Add("MarketUseInfo_CountUnitConfigName", dictdataObj.Data);
                }
                else if (args.PropName == "MarketInfo.MarketPeople")
                {
               
                    if (args.Val == null)
                    {
                        args.JObject.Add("MarketInfo_MarketPeopleName", "");
                        return;
                    }
                    // MarketPeople and MarketLeader are both User ids resolved to FullName. Their
                    // keys are MarketInfo_MarketPeopleName and MarketInfo_MarketLeaderName.
                    long marketpeople = long.Parse(args.Val.ToString());
                    List<User> users = new EntityBiz<User>().FindAll().OrderByDescending(o => o.Id).ToList();
                    User user = users.Where(d => d.Id == marketpeople).FirstOrDefault();
                    if (user == null)
                    {
                        args.JObject.Add("MarketInfo_MarketPeopleName", "");
                        return;
                    }
                    string bm = user.FullName;
                    args.JObject.Add("MarketInfo_MarketPeopleName", bm);
                }
                else if (args.PropName == "MarketInfo.MarketLeader")
                {
                    if (args.Val == null)
                    {
                        args.JObject.Add("MarketInfo_MarketLeaderName", "");
                        return;
                    }
                    long marketleader = long.Parse(args.Val.ToString());
                    List<User> users = new EntityBiz<User>().FindAll().OrderByDescending(o => o.Id).ToList();
                    User user = users.Where(d => d.Id == marketleader).FirstOrDefault();
                    if (user == null)
                    {
                        args.JObject.Add("MarketInfo_MarketLeaderName", "");
                        return;
                    }
                    string bm = user.FullName;
                    args.JObject.Add("MarketInfo_MarketLeaderName", bm);
                }
            };


            // Read runs with the handler attached and its JSON is returned as is.
            string str = ret.Read(paramJson);
            return Content(str);
        }


        public ActionResult Delete(string paramJson)
        {
            MarketUseResult ret = new MarketUseResult();

            // Log cleanup happens only when DeleteReplace on "MarketUseInfo" returns true. When it
            // returns false, nothing is parsed and no log call is made.
            if (ret.DeleteReplace("MarketUseInfo", paramJson))
            {

             
                // The input is parsed again as a JSON array of objects. Only entries whose
                // LogicDelete is present and equal to 1 give their Id. For example,
                // [{Id:5,LogicDelete:1},{Id:6}] yields [5].
                List<long> deleteIds = JArray.Parse(paramJson)
                    .Children<JObject>()
                    .Where(d => d["LogicDelete"] != null && d["LogicDelete"].Value<int>() == 1)
                    .Select(d => d["Id"].Value<long>())
                    .ToList();

                // The ids are paired with CusLogColumn.MarketUseInfo. Edit and Add write log
                // entries with that same Type, setting LinkId to the record Id.
                this.DelelteCusLog(deleteIds,CusLogColumn.MarketUseInfo);
              
                ret.Succeeded = true;
            }
            else
            {
                // On failure, Succeeded is set false explicitly and a fixed failure message goes
                // into Message.
                ret.Succeeded = false;
                ret.Message = "删除失败";
            }

            // The response is ret serialized by its own ToString, so Succeeded and Message are
            // part of it.
            string str = ret.ToString();
            return Content(str);
        }

        /// <summary>
        ///修改整体信息
        /// </summary>
        /// <param name="paramJson"></param>
        /// <returns></returns>
        public ActionResult Edit(string paramJson)
        {
            // isNew is captured by the Contacts handler below and read later in the log loop. It
            // is one flag for the whole request, not one per row.
            MarketUseResult ret = new MarketUseResult();
            bool isNew = false;

     
            // The tables are loaded once, before the handler is attached, so lookups inside the
            // handler search these in-memory lists instead of querying per event.
            List<DictionaryData> dicts = new EntityBiz<DictionaryData>().FindAll().ToList();

            List<Customer> customes =new EntityBiz<Customer>().FindAll().OrderByDescending(o => o.Id).ToList();
            List<Contacts> contacts = new EntityBiz<Contacts>().FindAll().ToList();
            List<User> users = new EntityBiz<User>().FindAll().OrderByDescending(o => o.Id).ToList();
            MemberShip curr = MELVABEXSessionManager.Identity();
            List<long> usIds = new List<long>();

            List<long> cusIds = new List<long>();
            List<long> conIds = new List<long>();
            ret.OnParseProp += (sender, args) => {
                if (args.PropName == "Customer")
                {

                    // An empty string counts as absent. In that case no CustomerName key is added,
                    // which differs from Format, which adds "" only for null.
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        long supliersid = long.Parse(args.Val.ToString());
                        // Each customer id is recorded at most once.
                        if (!cusIds.Contains(supliersid))
                        {
                            cusIds.Add(supliersid);
                        }

                        string cusName = "";
                        Customer cusObj = customes.Where(c => c.Id == supliersid).FirstOrDefault();
                        if (cusObj != null) {
                            cusName = cusObj.Name;
                        }
                        args.JObject.Add("CustomerName", cusName);
                    }
                }
                else if (args.PropName == "User")
                {
                    // User adds "UsernameName" on every event: the FullName, or "" when the value
                    // is empty or the user is unknown.
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        long uid = long.Parse(args.Val.ToString());

                        if (!usIds.Contains(uid))
                        {
                            usIds.Add(uid);
                        }


                        string userName = "";
                        User userObj = users.Where(d => d.Id == uid).FirstOrDefault();
                        if (userObj != null) {
                            userName = userObj.FullName;
                        }

                        args.JObject.Add("UsernameName", userName);
                    }
                    else {
                        args.JObject.Add("UsernameName", "");
                    }
                }
                else if (args.PropName == "Contacts")
                {
                    // A non-empty Contacts value only sets isNew and adds no ContactsName key. An
                    // empty or null value adds an empty ContactsName.
                    if (args.Val != null && args.Val.ToString() != "")
                    {

                        // Because the flag is shared, one row with Contacts makes every
                        // non-deleted row below get the creation description. For example, rows A
                        // (with Contacts) and B (without) are both logged as new.
                        isNew = true;
                    }
                    else {
                        args.JObject.Add("ContactsName", "");
                    }
                }
               
            };
            // isNew and the id lists hold whatever the handler calls made while Edit ran, so the
            // log loop must stay after this call.
            if (ret.Edit(paramJson))
            {
                // Input elements that are not objects are skipped here. Contacts and Customer
                // values that are not empty are parsed and added to conIds and cusIds without
                // duplicates.
                JArray array = JArray.Parse(paramJson);
                foreach (var item in array.Children())
                {
                    JObject obj = item as JObject;
                    if (obj != null)
                    {
                        JToken token = null;
                        
                        // TryGetValue fails for a missing key. A JSON null token has an empty
                        // ToString, so the inner check skips it too.
                        if (obj.TryGetValue("Contacts", out token) && token!=null)
                        {
                            if (token.ToString() != "")
                            {
                                long contractid = long.Parse(token.ToString());
                                if (!conIds.Contains(contractid))
                                {
                                    conIds.Add(contractid);
                                }
                            }
                        }
                            
                        if ( obj.TryGetValue("Customer", out  token) && token!=null )
                        {
                            if (token.ToString() != "") {
                                long cid = long.Parse(token.ToString());
                                if (!cusIds.Contains(cid)) {
                                    cusIds.Add(cid);
                                }
                            }
                        }
                            
                    }
                }

                #region 客户活动记录
                // Casting each element to JObject throws InvalidCastException for any element that
                // is not an object, unlike the `as` check in the loop above.
                foreach (JObject item in JArray.Parse(paramJson))
                {
                    // A missing or empty "User" gives 0. An unknown user id gives an empty name
                    // in the log description.
                    JToken userToken = item["User"];
                    // Convert.ToInt64 on the token converts its underlying value, so a numeric
                    // string such as "12" also gives 12.
                    long uid = userToken != null && userToken.ToString() != "" ? Convert.ToInt64(userToken) : 0;
                    var user =  users.Where(u => u.Id == uid).FirstOrDefault();
                    string userFullName = user != null ? user.FullName : "";
                    // A row flagged LogicDelete 1 gets one deletion entry and then continue, so it
                    // never also gets an edit entry.
                    if (item["LogicDelete"] != null && Convert.ToInt32(item["LogicDelete"]) == 1)
                    {
                        // String.Join over the Customers token joins its child tokens with commas.
                        // For example, a Customers array [3,7] gives "3,7".
                        this.SaveCusLog(new CustomerLog
                        {
                            CustomerIds = String.Join(",", item["Customers"]),
                            Type = CusLogColumn.MarketUseInfo,
                            Desc = String.Format("删除{0}使用记录", userFullName),
                            LinkId = Convert.ToInt64(item["Id"])
                        });
                        continue;
                    }
                    // The description is the creation text when isNew is set for the request.
                    // Otherwise it is the edit text with the user's full name formatted in.
                    this.SaveCusLog(new CustomerLog
                    {
                        CustomerIds = String.Join(",", item["Customers"]),
                        Type = CusLogColumn.MarketUseInfo,
                        Desc = isNew?"新建市场使用记录":String.Format("修改{0}市场使用记录", userFullName),
                        LinkId = Convert.ToInt64(item["Id"])
                    });
                }
                #endregion

                // The success message is set here, but Succeeded itself is left to whatever
                // ret.Edit recorded.
                ret.Message = "修改成功";
            }
            else
            {
                ret.Message = "修改失败";
            }
            string str = ret.ToString();
            return Content(str);
        }

        public ActionResult Query(string paramJson)
        {
            // All four tables are loaded once per request and searched in memory by the second
            // handler.
            List<Customer> customes = new EntityBiz<Customer>().FindAll().OrderByDescending(o => o.Id).ToList();
            List<Contacts> contacts = new EntityBiz<Contacts>().FindAll().ToList();
            List<User> users = new EntityBiz<User>().FindAll().OrderByDescending(o => o.Id).ToList();
            List<MaterialsGift> gifts = new EntityBiz<MaterialsGift>().FindAll();
      
            MarketUseResult ret = new MarketUseResult();
            // gIdList collects distinct gift ids across every GiftId event. It later selects which
            // Warehouse rows are reported under Gifts.
            List<long> gIdList = new List<long>();
            // This first handler ignores args.Val beyond checking that it is non-empty. It takes
            // GiftId from the query filter, defaulting to 0 when null, and looks it up with
            // FastFindWhere. If no gift matches, FirstOrDefault gives 0, and 0 is added once.
            ret.OnParseProp += (sender, args) => {
                if (args.PropName == "MarketCensus.GiftId" && args.Val!=null && args.Val.ToString()!="")
                {
                    // The filter is converted to MarketCensusQuery through JToken.FromObject so
                    // the nested MarketCensus.GiftId can be read typed.
                    MarketCensusQuery qObj = JToken.FromObject(ret.QueryParamInfo.Filter).ToObject<MarketCensusQuery>();
                    List<long> giftIds = new EntityBiz<MaterialsGift>().FastFindWhere("Id", qObj.MarketCensus.GiftId??0).Select(d=>d.Id).ToList();
                    if (!gIdList.Contains(giftIds.FirstOrDefault()))
                    {
                        gIdList.Add(giftIds.FirstOrDefault());
                    }
                }
            };
            // Both handlers are on the same event, and a multicast delegate invokes them in
            // subscription order, so the gift id is collected before this handler marks the
            // property handled.
            ret.OnParseProp += (sender, args) => {
                // A null property name ends this handler at once. The first handler's string
                // comparison already returns false for null.
                if (args.PropName == null)
                {
                    return;
                }
                if (args.PropName == "MarketCensus.GiftId")
                {
                    // GiftId is marked Handled on the args and gets no name key.
                    args.Handled = true;
                }
                else if (args.PropName == "MarketInfo.MarketPeople")
                {
                    // In Query each of these branches always adds its name key, with "" when the
                    // value is empty, null or unmatched, so every row carries the same key set.
                    string peopleName = "";
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        long uid = long.Parse(args.Val.ToString());
                        User user = users.Where(d => d.Id == uid).FirstOrDefault();
                        if (user != null)
                        {
                            peopleName = user.FullName;
                        }
                    }
                    args.JObject.Add("MarketInfo_MarketPeopleName", peopleName);
                }
                else if (args.PropName == "MarketInfo.MarketLeader")
                {
                    string leaderName = "";
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        long uid = long.Parse(args.Val.ToString());
                        User user = users.Where(d => d.Id == uid).FirstOrDefault();
                        if (user != null)
                        {
                            leaderName = user.FullName;
                        }
                    }
                    args.JObject.Add("MarketInfo_MarketLeaderName", leaderName);
                }
                else if (args.PropName == "MarketCensus.Customer")
                {
                    string cusName = "";
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        long supliersid = long.Parse(args.Val.ToString());
                        Customer cusObj = customes.Where(c => c.Id == supliersid).FirstOrDefault();
                        if (cusObj != null)
                        {
                            cusName = cusObj.Name;
                        }
                    }
                    args.JObject.Add("MarketCensus_Customer_Name", cusName);
                }
                else if (args.PropName == "MarketCensus.Contacts")
                {
                    string conName = "";
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        long contractid = long.Parse(args.Val.ToString());
                        Contacts conObj = contacts.Where(c => c.Id == contractid).FirstOrDefault();
                        if (conObj != null)
                        {
                            conName = conObj.Name;
                        }
                    }
                    args.JObject.Add("MarketCensus_Contacts_Name", conName);
                }
                else if (args.PropName == "MarketCensus.MaterialsGift")
                {
                    string giftName = "";
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        // Gift names come from the gifts list loaded at the top, not from a
                        // per-event read.
                        long gid = long.Parse(args.Val.ToString());
                        MaterialsGift giftObj = gifts.Where(c => c.Id == gid).FirstOrDefault();
                        if (giftObj != null)
                        {
                            giftName = giftObj.Name;
                        }
                    }
                    args.JObject.Add("MarketCensus_MaterialsGift_Name", giftName);
                }
            };
            // On success, the returned string is not used. The response is rebuilt from ret.Count
            // and ret.Data so that a Gifts section can be added; on failure ret.ToString is
            // returned instead.
            string list=ret.Query(paramJson);
            string str = "";
            if (ret.Succeeded)
            {
                JObject obj=new JObject();
                obj.Add("Succeeded", true);
                obj.Add("Count", ret.Count);
                obj.Add("Data", new JArray(ret.Data.ToArray()));
                List<MaterialType> mTypeList = new EntityBiz<MaterialType>().FindAll();
                GiftFormData giftForm = new GiftFormData();
                // Only warehouse rows whose GiftId is in gIdList are reported, as GiftId and
                // AccountCount pairs. An empty gIdList gives an empty count list.
                giftForm.count = new EntityBiz<Warehouse>().FindAll().Where(d => gIdList.Contains(d.GiftId)).Select(d => new {GiftId=d.GiftId,AccountCount=d.AccountCount }).ToList();
                // types and listTypeId are projected from the same list in the same order, so
                // index i of each refers to the same MaterialType.
                giftForm.types = mTypeList.Select(d => d.TypeName).ToList();
                giftForm.listTypeId = mTypeList.Select(d =>   d.Id  ).ToList();

                // The form data goes through ToKvArray into a JObject under the "Gifts" key.
                obj.Add("Gifts", new JObject(giftForm.ToKvArray()));
                str = obj.ToString();
            }
            else {
                str = ret.ToString();
            }
           
            return Content(str);
        }

        /// <summary>
        /// 新建类
        /// </summary>
        /// <returns></returns>
        public ActionResult Add(string paramJson)
        {
            // Add repeats Edit's preparation: tables are loaded once, and the handler fills cusIds
            // and usIds and adds name keys during ret.Add.
            MarketUseResult ret = new MarketUseResult();

            List<Customer> customes = new EntityBiz<Customer>().FindAll().OrderByDescending(o => o.Id).ToList();
            List<Contacts> contacts = new EntityBiz<Contacts>().FindAll().ToList();
            List<User> users = new EntityBiz<User>().FindAll().OrderByDescending(o => o.Id).ToList();
            MemberShip curr = MELVABEXSessionManager.Identity();
            List<long> usIds = new List<long>();

            List<long> cusIds = new List<long>();
            List<long> conIds = new List<long>();
            ret.OnParseProp += (sender, args) => {
                if (args.PropName == "Customer")
                {

                    // As in Edit, an empty Customer value adds no CustomerName key. A value that
                    // is present but non-numeric throws at long.Parse.
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        long supliersid = long.Parse(args.Val.ToString());
                        if (!cusIds.Contains(supliersid))
                        {
                            cusIds.Add(supliersid);
                        }

                        Customer cusObj = customes.Where(c => c.Id == supliersid).FirstOrDefault();
                        string cusName = "";
                        if (cusObj != null)
                        {
                            cusName = cusObj.Name;
                        }
                        args.JObject.Add("CustomerName", cusName);
                    }
                }
                else if (args.PropName == "User")
                {
                    // User always adds "UsernameName", with "" when the value is empty or the user
                    // is unknown.
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        long uid = long.Parse(args.Val.ToString());

                        if (!usIds.Contains(uid))
                        {
                            usIds.Add(uid);
                        }

                        User userObj = users.Where(d => d.Id == uid).FirstOrDefault();
                        string userName = "";
                        if (userObj != null) {
                            userName = userObj.FullName;
                        }
                        args.JObject.Add("UsernameName", userName);
                    }
                    else
                    {
                        args.JObject.Add("UsernameName", "");
                    }
                }
                else if (args.PropName == "Contacts")
                {
                    // Add never sets isNew. Contacts only adds an empty ContactsName when the
                    // value is missing; a present value adds nothing.
                    if (args.Val == null || args.Val.ToString() == "")
                    {
                        args.JObject.Add("ContactsName", "");
                    }
                 
                }

            };
            // The input is parsed again only after a successful Add, and elements that are not
            // objects are skipped.
            if (ret.Add(paramJson))
            {
                JArray array = JArray.Parse(paramJson);
                foreach (var item in array.Children())
                {
                    JObject obj = item as JObject;
                    if (obj != null)
                    {
                        JToken token = null;

                        // Contacts and Customer ids from the input go into conIds and cusIds
                        // without duplicates; cusIds is shared with the Customer handler.
                        if (obj.TryGetValue("Contacts", out token) && token != null)
                        {
                            if (token.ToString() != "")
                            {
                                long contractid = long.Parse(token.ToString());
                                if (!conIds.Contains(contractid))
                                {
                                    conIds.Add(contractid);
                                }
                            }
                        }

                        if (obj.TryGetValue("Customer", out token) && token != null)
                        {
                            if (token.ToString() != "")
                            {
                                long cid = long.Parse(token.ToString());
                                if (!cusIds.Contains(cid))
                                {
                                    cusIds.Add(cid);
                                }
                            }
                        }

                    }
                }

                #region 客户活动记录
                // The log entry is built from the first element of ret.Data rather than from
                // paramJson, so its Id and Customers are taken from what Add placed in Data. First
                // throws if Data is empty, and further rows get no entry.
                JObject ligJson = JObject.Parse(ret.Data.First().ToString());
                // One creation entry is written for each successful Add, typed MarketUseInfo with
                // LinkId set to the record's Id, which matches what Delete passes to
                // DelelteCusLog.
                this.SaveCusLog(new CustomerLog
                {
                    CustomerIds = String.Join(",", ligJson["Customers"]),
                    Type = CusLogColumn.MarketUseInfo,
                    Desc = "新建市场使用记录",
                    LinkId = Convert.ToInt64(ligJson["Id"])
                });
                #endregion

                // The messages are fixed texts for success and failure, and ToString below
                // serializes them with the rest of ret.
                ret.Message = "新建成功";
            }
            else
            {
                ret.Message = "新建失败";
            }
            string str = ret.ToString();
            return Content(str);
        }
    }
}
