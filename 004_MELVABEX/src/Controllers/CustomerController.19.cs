namespace MELVABEX.Controllers
{
    using System;
    using System.Linq;
    using System.Web.Mvc;
    using MELVABEX.Models.Common;
    using MELVABEX.Models.DataAdapter;
    using MELVABEX.Models.DataAdapter.EfficientModel;
    using MELVABEX.Models.Entity;
    using MELVABEX.Models.Entity.LogicEntity;
    using MELVABEX.Mvc.Models;
    using MELVABEX.Utility;
    using MELVABEX.Utility.Extend;
    using MELVABEX.Utility.QueryFactory;
    using MELVABEX.Utils;
    using Brivenex.QDF.Core.Collections;
    using Brivenex.QDF.LinqToHqlProvider;

    public partial class CustomerController : BaseController
    {
        [HttpGet]
        [SysLogFilter("查看客户记事", SysLogType.Search)]
        public ActionResult GetCustomerRecordById(ICBCRMQueryFactory factory, long id)
        {
            var customer = factory.Create<CustomerRecord>().FirstOrDefault(p => p.Id == id);
            return this.ToJson(true, string.Empty, Messages.SuccessToQuery, customer);
        }

        [HttpGet]
        [SysLogFilter("查看客户记事", SysLogType.Search)]
        public ActionResult GetCustomerRecordByList(ICBCRMQueryFactory factory, long id, string type, int pageIndex = 1, int pageSize = 8)
        {
            var customerRecords = (from c in factory.Create<CustomerRecord>() where c.CoustomId == id && c.RecordName == type select c).ToPagers(pageIndex, pageSize);
            return this.ToJson(true, string.Empty, Messages.SuccessToQuery, customerRecords);
        }

        [HttpGet]
        [SysLogFilter("查看客户记事数量", SysLogType.Search)]
        public ActionResult GetCustomerRecordByCount(ICBCRMQueryFactory factory, long id, string type)
        {
            var count = from c in factory.Create<CustomerRecord>() where c.CoustomId == id && c.RecordName == type orderby c.Id descending select c;
            return this.ToJson(true, string.Empty, Messages.SuccessToQuery, count);
        }
        [SysLogFilter("编辑客户记事", SysLogType.Management)]
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult EditCustomerRecord(ICBCRMQueryFactory factory, CustomerRecord model, MemberShip curr, SettingConfigs config)
        {
            int i = 0;
            long id = 0;
            var customerRecord = factory.Create<CustomerRecord>(true).FirstOrDefault(p => p.Id == model.Id);
            if (customerRecord != null)
            {
                customerRecord.Name = model.Name;
                customerRecord.Content = model.Content;
                customerRecord.CoustomId = model.CoustomId;
                customerRecord.UpdateId = curr.User.Id;
                customerRecord.UpdateName = curr.User.Name;
                customerRecord.UpdateDate = DateTime.Now;
                customerRecord.RecordName = model.RecordName;
                factory.Dao.Update(customerRecord, string.Empty, null);
                factory.Dao.Commit();
                id = customerRecord.Id;
            }
            else
            {
                if (model.RecordName == "日程")
                {
                    var customerRecords = config.Get(SettingKeys.多附件分隔符);
                    factory.Dao.Save(model, null, string.Empty);
                    for (i = 1; i < customerRecords.Count; i++)
                    {
                        var records = new CustomerRecord();
                        records.Name = customerRecords[i].Value;
                        records.CoustomId = model.CoustomId;
                        records.CreateId = curr.User.Id;
                        records.CreateName = curr.User.Name;
                        records.CreateDate = DateTime.Now;
                        records.UpdateId = curr.User.Id;
                        records.UpdateDate = DateTime.Now;
                        records.UpdateName = curr.User.Name;
                        records.RecordName = model.RecordName;
                        factory.Dao.Save(records, null, string.Empty);
                    }
                    factory.Dao.Commit();
                    id = model.Id;
                }
                else
                {
                    var record = new CustomerRecord();
                    record.Name = model.Name;
                    record.Content = model.Content;
                    record.CoustomId = model.CoustomId;
                    record.CreateId = curr.User.Id;
                    record.CreateName = curr.User.Name;
                    record.CreateDate = DateTime.Now;
                    record.UpdateId = curr.User.Id;
                    record.UpdateDate = DateTime.Now;
                    record.UpdateName = curr.User.Name;
                    record.RecordName = model.RecordName;
                    factory.Dao.Save(record, null, string.Empty);
                    factory.Dao.Commit();
                    id = record.Id;
                }
            }
            return this.ToJson(true, id.ToString(), Messages.SuccessToQuery);
        }
    }
}
