/*
 * Controller actions that read and write customer record entries through a query factory and send
 * results back as JSON via ToJson. The read actions filter records by customer id and record type.
 * The edit action updates the record whose Id matches the posted model, or otherwise inserts new
 * records. For one record type, the insert also adds an extra record for each configured entry
 * after the first. Every write path calls SubmitChange before it reads the Id it returns.
 */
namespace MELVABEX.Controllers
{
    using System;
    using System.Linq;
    using System.Web.Mvc;
    using MELVABEX.Models.Entity;
    using MELVABEX.Utility;
    using MELVABEX.Utils;
    using Brivenex.QDF.Core.Collections;
    using Brivenex.QDF.LinqToHqlProvider;

    public partial class CustomerController : BaseController
    {
        [HttpGet]
        [SysLogFilter("查看客户记事")]
        public ActionResult GetCustomerRecordById(ICBCRMQueryFactory factory, long id)
        {
            // FirstOrDefault yields null when no record has this id, and that null is passed to
            // ToJson as the data.
            var customer = factory.Create<CustomerRecord>().FirstOrDefault(p => p.Id == id);
            return this.ToJson(true, string.Empty, "查询成功", customer);
        }

        [HttpGet]
        [SysLogFilter("查看客户记事")]
        public ActionResult GetCustomerRecordByList(ICBCRMQueryFactory factory, long id, string type, int pageIndex = 1, int pageSize = 8)
        {
            // Filters on both customer id and record type. With the defaults, ToPagers takes page
            // 1 with 8 entries.
            var customerRecords = (from c in factory.Create<CustomerRecord>() where c.CoustomId == id && c.RecordName == type select c).ToPagers(pageIndex, pageSize);
            return this.ToJson(true, string.Empty, "查询成功", customerRecords);
        }

        [HttpGet]
        [SysLogFilter("查看客户记事数量")]
        public ActionResult GetCustomerRecordByCount(ICBCRMQueryFactory factory, long id, string type)
        {
            // Uses the same filter as the list action, ordered newest Id first, and hands the
            // query to ToJson without paging.
            var count = from c in factory.Create<CustomerRecord>() where c.CoustomId == id && c.RecordName == type orderby c.Id descending select c;
            return this.ToJson(true, string.Empty, "查询成功", count);
        }
        [SysLogFilter("编辑客户记事")]
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult EditCustomerRecord(ICBCRMQueryFactory factory, CustomerRecord model, MemberShip curr, SettingConfigs config)
        {
            int i = 0;
            long id = 0;
            // The posted Id picks the path: a matching row is updated, and no match takes one of
            // the insert branches.
            var customerRecord = factory.Create<CustomerRecord>(true).FirstOrDefault(p => p.Id == model.Id);
            if (customerRecord != null)
            {
                customerRecord.Name = model.Name;
                customerRecord.Content = model.Content;
                customerRecord.CoustomId = model.CoustomId;
                // Only the update audit fields are set here, so the stored create fields keep
                // their values.
                customerRecord.UpdateId = curr.Current.Id;
                customerRecord.UpdateName = curr.Current.FullName;
                customerRecord.UpdateDate = DateTime.Now;
                customerRecord.RecordName = model.RecordName;
                factory.Repository.Update(customerRecord, string.Empty, null);
                // SubmitChange runs before the Id is read, the same order the insert branches use.
                factory.Repository.SubmitChange();
                id = customerRecord.Id;
            }
            else
            {
                // One literal record type switches to a batch insert.
                if (model.RecordName == "日程")
                {
                    var customerRecords = config.Get("多附件分隔符");
                    // The posted model itself is saved as the first record, as it was posted.
                    factory.Repository.Save(model, null, string.Empty);
                    // The loop starts at index 1, so entry 0 is skipped. With three configured
                    // entries, two extra records are saved, named after entries 1 and 2, and
                    // neither gets Content.
                    for (i = 1; i < customerRecords.Count; i++)
                    {
                        var records = new CustomerRecord();
                        records.Name = customerRecords[i].Value;
                        records.CoustomId = model.CoustomId;
                        records.CreateId = curr.Current.Id;
                        records.CreateName = curr.Current.FullName;
                        records.CreateDate = DateTime.Now;
                        records.UpdateId = curr.Current.Id;
                        records.UpdateDate = DateTime.Now;
                        records.UpdateName = curr.Current.FullName;
                        records.RecordName = model.RecordName;
                        factory.Repository.Save(records, null, string.Empty);
                    }
                    // A single SubmitChange covers the model and all extra records, and the
                    // returned id is the model's.
                    factory.Repository.SubmitChange();
                    id = model.Id;
                }
                else
                {
                    // A fresh entity copies the posted fields, so the create and update audit
                    // values come from the current user and clock.
                    var record = new CustomerRecord();
                    record.Name = model.Name;
                    record.Content = model.Content;
                    record.CoustomId = model.CoustomId;
                    record.CreateId = curr.Current.Id;
                    record.CreateName = curr.Current.FullName;
                    record.CreateDate = DateTime.Now;
                    record.UpdateId = curr.Current.Id;
                    record.UpdateDate = DateTime.Now;
                    record.UpdateName = curr.Current.FullName;
                    record.RecordName = model.RecordName;
                    factory.Repository.Save(record, null, string.Empty);
                    factory.Repository.SubmitChange();
                    id = record.Id;
                }
            }
            // The saved record's Id goes back as a string in ToJson's second argument.
            return this.ToJson(true, id.ToString(), "查询成功");
        }
    }
}
