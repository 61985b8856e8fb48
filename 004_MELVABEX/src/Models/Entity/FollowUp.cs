using System;
using System.Collections.Generic;
using System.Linq;
using Brivenex.QDF.IDAL;

namespace MELVABEX.Models.Entity
{
    public class FollowUp : Basic<long>
    {
        public virtual DateTime? ReturnTime { get; set; }
        public virtual long? ReturnExecutor { get; set; }
        public virtual string Theme { get; set; }
        public virtual long CustomerId { get; set; }
        public virtual int CustomerType { get; set; }
        public virtual long? ParentId { get; set; }
        public virtual bool IsNextReturn { get; set; }
        public virtual DateTime? NextReturnTime { get; set; }
        public virtual string NextReturnContent { get; set; }
        public virtual string ContactBak { get; set; }
        public virtual string ServiceResult { get; set; }
        public virtual DateTime ServiceTime { get; set; }
        public virtual long? PolicyId { get; set; }
        public virtual string PolicyCode { get; set; }
        public virtual long? ServiceType { get; set; }
        public virtual long? ServiceWay { get; set; }
        public virtual long? Dealer { get; set; }
        public virtual int Status { get; set; }
        public virtual int ChangeVal { get; set; }
        public virtual bool Enable { get; set; }
        public virtual List<Contacts> children { get { return shownContacts; } }
        private List<Contacts> shownContacts = new List<Contacts>();
        public virtual bool? Plan { get; set; }
        public virtual Calls LinkCall { get; set; }
        public virtual bool? DatefromPlan { get; set; }
        public virtual DictionaryData CusFollowLevel { get; set; }
        public virtual int? TemplateVisitTimes { get; set; }
        public virtual int? VisitTimes { get; set; }
        // The customer of CustomerId (not mapped; read where the service lists name it).
        internal virtual Customer Customer { get { return (Customer)GetRepository().FindById(typeof(Customer), CustomerId); } }

        /// <summary>新建时补上添加人和添加时间</summary>
        public virtual void FillBasicInfo(FollowUp model, long userId)
        {
            model.AddBy = (User)Repository.FindById(typeof(User), userId);
            model.AddTime = model.AddTime ?? DateTime.Now;
        }

        /// <summary>整条记录（所有字段）写回</summary>
        public virtual void UpdateAll()
        {
            GetRepository().SaveOrUpdate(this);
        }

        public virtual void SaveOrUpdate()
        {
            GetRepository().SaveOrUpdate(this);
            ((ITranRepository)Repository).SubmitChange();
        }

        /// <summary>回访删除后，客户最近拜访时间取其余回访中最近的一次</summary>
        public virtual void CustomerVisitUpdateBySql(string customerIds)
        {
            ((ITranRepository)Repository).SubmitChange();
            var customerId = CustomerId;
            var customer = GetRepository().Queryable<Customer>("Customer", "Customer", "").FirstOrDefault(c => c.Id == customerId);
            if (customer != null)
            {
                customer.LastVisit = GetRepository().Queryable<FollowUp>("FollowUp", "FollowUp", "").Where(f => f.CustomerId == customerId && f.Enable == false && f.InRecycleBin == false).Max(f => f.AddTime);
                GetRepository().Update(customer);
                ((ITranRepository)Repository).SubmitChange();
            }
        }

        /// <summary>批量删除：选中的回访移入回收站</summary>
        public virtual void DeleteAll(List<long> ids)
        {
            foreach (var followUp in ids.Select(id => (FollowUp)Repository.FindById(typeof(FollowUp), id)).Where(f => f != null))
            {
                followUp.InRecycleBin = true;
                GetRepository().Update(followUp);
            }
            ((ITranRepository)Repository).SubmitChange();
        }
    }
}
