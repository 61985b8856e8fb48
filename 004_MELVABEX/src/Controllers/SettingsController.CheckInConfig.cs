/*
 * Handles settings requests for check-in configuration items, check-in areas and extended member
 * fields, and answers each with JSON. The two save actions and the delete action read every record
 * not in the recycle bin into memory and find the one whose Id matches the posted model. They then
 * insert, update or flag that record through the shared repository. Deletion is soft: the record
 * stays stored with InRecycleBin set. MemberExpand routes on module and tag to a new
 * MemberExpandConfigController for each request, and attaches handlers that hide some properties
 * and add permission flags to each serialized entity before the call runs.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using MELVABEX.Utils;
using Brivenex.QDF.Core;
using Brivenex.QDF.IDAL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;


namespace MELVABEX.Controllers
{
    public partial class SettingsController : BaseController
    {
        /// <summary>
        /// 保存下拉框内容
        /// </summary>
        public ActionResult SaveCheckInConfig(bool isAdd, CheckInConfig model, MemberShip memberShip)
        {
            // Only records outside the recycle bin are loaded, so a recycled record with the
            // posted Id counts as absent, both for isNameValid and for the update lookup.
            var list = QueryFactory.NRepository.Queryable<CheckInConfig>()
                .Where(c => c.InRecycleBin == false).ToList();
            // True when no active record already has the posted Id; it is worked out before any
            // save and returned to the caller, but it never stops the insert or update.
            bool isNameValid = !list.Exists(d => d.Id == model.Id);
            if (isAdd)
            {
                // On insert the author and time come from the server, replacing whatever the
                // client posted.
                model.AddBy = memberShip.Current;
                model.AddTime = DateTime.Now;
                QueryFactory.NRepository.Save(model, null, "");
            }
            else
            {
                var dlist = list.Where(d => d.Id == model.Id).FirstOrDefault();
                if (dlist != null)
                {
                    // AddBy and AddTime are saved before ExtendValue and written back after it, so
                    // an edit keeps the record's original author and creation time whatever the
                    // posted model holds.
                    var addBy = dlist.AddBy;
                    var addTime = dlist.AddTime;
                    dlist.ExtendValue(model, false);
                    dlist.AddBy = addBy;
                    dlist.AddTime = addTime;
                    QueryFactory.NRepository.Update(dlist, "", null);
                }
            }
        // success is true in every branch, including an update whose Id matched no active record
        // and so changed nothing.
        return Json(new
            {
                success = true,
                isNameValid = isNameValid,
            });
        }

        /// <summary>
        /// 删除设置项
        /// </summary>
        /// <param name="model"></param>
        public ActionResult DeleteCheckInConfig(CheckInConfig model)
        {
            // Filters on Id in memory after loading every active record; an Id that is missing or
            // already recycled gives null, so the call changes nothing but still reports success.
            var existing = QueryFactory.NRepository.Queryable<CheckInConfig>()
                .Where(c => c.InRecycleBin == false).ToList()
                .Where(d => d.Id == model.Id).FirstOrDefault();
            if (existing != null)
            {
                // Soft delete: the flag hides the record from the InRecycleBin filters these
                // actions use, instead of removing it.
                existing.InRecycleBin = true;
                QueryFactory.NRepository.Update(existing, "", null);
            }
            return Json(new
            {
                success = true,
            });
        }


        /// <summary>
        /// 保存签到点设置
        /// </summary>
        public ActionResult SaACheckInArea(bool isAdd, CheckInArea model, MemberShip memberShip)
        {
            // Same flow as SaveCheckInConfig but for check-in areas: isNameValid is true when no
            // active area has the posted Id, and an update keeps the stored AddTime and AddBy.
            var list = QueryFactory.NRepository.Queryable<CheckInArea>().Where(c => c.InRecycleBin == false).ToList();
            bool isNameValid = !list.Exists(d => d.Id == model.Id);
            if (isAdd)
            {
                model.AddTime = DateTime.Now;
                model.AddBy = memberShip.Current;
                QueryFactory.NRepository.Save(model, null, "");
            }
            else
            {
                var dlist = list.Where(d => d.Id == model.Id).FirstOrDefault();
                if (dlist != null)
                {
                    var addTime = dlist.AddTime;
                    var addBy = dlist.AddBy;
                    dlist.ExtendValue(model, false);
                    dlist.AddTime = addTime;
                    dlist.AddBy = addBy;
                    QueryFactory.NRepository.Update(dlist, "", null);
                }
            }
            return Json(new
            {
                success = true,
                isNameValid = isNameValid,
            });
        }

        /// <summary>
        ///保存扩展成员单位库
        /// </summary>

        public JsonResult MemberExpand(string module, string tag, string data, MemberShip curr)
        {
            // Every branch requires module "settings"; any other module or tag falls through to
            // return null.
            if (module == "settings" && tag == "load")
            {
                MemberExpandConfigController.ParsePropEventHandler parse = (sender, args) =>
                {
                    // Assigns rather than only setting true, so Handled ends true for the Admin
                    // property and false for every other one.
                    args.Handled = args.PropName.Equals("Admin");
                };
                MemberExpandConfigController.ParseEntityEventHandler parse1 = (sender, args) =>
                {
                    // Permission flags are worked out per entity from the current member's
                    // authorization codes.
                    args.JObject.Add("isEditPower", (JToken)curr.HasAuthorize(9200003L));
                    args.JObject.Add("isDeletePower", (JToken)curr.HasAuthorize(9200004L));
                };
                MemberExpandConfigController ins =
                    new MemberExpandConfigController(QueryFactory.NRepository);
                ins.ParseProp += parse;
                ins.ParseEntity += parse1;

                return ins.LoadExpandedFields();
            }
            if (module == "settings" && tag == "save")
            {
                // s is captured by the closure, so it keeps its value between handler calls: once
                // a DefaultView event supplies an ExpandoFields entity, that call and every later
                // one add isRenderPower, while earlier calls add isDeletePower; a DefaultView
                // event without such an entity resets s to null.
                ExpandoFields s = null;
                MemberExpandConfigController.ParseEntityEventHandler parse2 = (sender, args) =>
                {
                    if (args.PropName == "DefaultView")
                    {
                        s = args.Entity as ExpandoFields;
                    }
                    if (s != null)
                    {
                        args.JObject.Add("isRenderPower", (JToken)curr.HasAuthorize(9200002L));
                    }
                    else
                        args.JObject.Add("isDeletePower", (JToken)curr.HasAuthorize(9200004L));


                };
                MemberExpandConfigController memberExpandConfigController =
                    new MemberExpandConfigController(QueryFactory.NRepository);
                memberExpandConfigController.ParseEntity += parse2;
                // The raw data string is deserialized into the PostModel type; malformed JSON
                // throws from JsonConvert before ExpandedFieldRemoteExecute is called.
                return memberExpandConfigController.ExpandedFieldRemoteExecute(JsonConvert.DeserializeObject<MemberExpandConfigController.PostModel>(data));
            }
            if (module == "settings" && tag == "delete")
            {
                MemberExpandConfigController memberExpandConfigController =
                    new MemberExpandConfigController(QueryFactory.NRepository);
                // The data string is handed to BatchDelete unparsed.
                return memberExpandConfigController.BatchDelete(data);
            }
            if (module == "settings" && tag == "edit")
            {
                // Unlike the load handler, this one only sets Handled to true, for Admin,
                // DefaultView and FieldName, and leaves it untouched for other properties.
                MemberExpandConfigController.ParsePropEventHandler parse = (sender, args) =>
                {
                    if (args.PropName == "Admin")
                    {
                        args.Handled = true;
                    }
                    else if (args.PropName == "DefaultView")
                    {
                        args.Handled = true;
                    }
                    else if (args.PropName == "FieldName")
                    {
                        args.Handled = true;
                    }
                };
                IEnumerable<ExpandoFields> source = QueryFactory.NRepository.Queryable<ExpandoFields>().ToArray<ExpandoFields>();
                // data must be a JSON array of longs and only its first element is used, so
                // "[5,7]" edits the field with Id 5, while an empty array throws.
                List<long> ids = new List<long>() { JsonConvert.DeserializeObject<List<long>>(data)[0] };
                // SingleOrDefault over all fields loaded into memory gives null when no field has
                // that Id and throws if more than one does.
                ExpandoFields expandoFields = source.Where(m => m.Id.Equals(ids[0])).SingleOrDefault();
                MemberExpandConfigController memberExpandConfigController =
                    new MemberExpandConfigController(QueryFactory.NRepository);
                memberExpandConfigController.ParseProp += parse;
                MemberExpandConfigController.ParseEntityEventHandler parse1 = (sender, args) =>
                {
                    // The DefaultView event gets render and delete flags and returns early; other
                    // events add edit and delete flags only when their entity is an ExpandoFields.
                    if (args.PropName == "DefaultView")
                    {
                        args.JObject.Add("isRenderPower", (JToken)curr.HasAuthorize(9200002L));
                        args.JObject.Add("isDeletePower", (JToken)curr.HasAuthorize(9200004L));
                        return;
                    }
                    ExpandoFields entity = args.Entity as ExpandoFields;
                    if (entity != null)
                    {
                        args.JObject.Add("isEditPower", (JToken)curr.HasAuthorize(9200003L));
                        args.JObject.Add("isDeletePower", (JToken)curr.HasAuthorize(9200004L));
                    }
                };
                memberExpandConfigController.ParseEntity += parse1;
                return memberExpandConfigController.EditRemoteExecute(expandoFields);
            }
            return null;
        }
    }
}
