using System;
using System.Collections.Generic;
using System.Linq;

namespace MELVABEX.Models.Entity
{
    public class Complaints : Basic<long>
    {
        public virtual DateTime? BeginTime { get; set; }
        public virtual long? ComplainByEmployeeId { get; set; }
        public virtual string Ttirle { get; set; }
        public virtual long? CustomerId { get; set; }
        public virtual bool IsDelete { get; set; }
        public virtual DisposeDetail DisposeDetail { get { return postedDetail; } }
        public virtual List<DisposeDetail> DetailList { get { return shownDetails; } }
        public virtual List<Contacts> children { get { return shownContacts; } }
        private DisposeDetail postedDetail = new DisposeDetail();
        private List<DisposeDetail> shownDetails = new List<DisposeDetail>();
        private List<Contacts> shownContacts = new List<Contacts>();

        /// <summary>维护客户最近跟踪时间：投诉的客户记下这次投诉的时间</summary>
        public virtual void CustomerComplaintUpdate()
        {
            var customerId = CustomerId ?? 0;
            var customer = GetRepository().Queryable<Customer>("Customer", "Customer", "").FirstOrDefault(c => c.Id == customerId);
            if (customer != null)
            {
                customer.LastVisit = AddTime ?? DateTime.Now;
                GetRepository().Update(customer);
            }
        }

        /// <summary>投诉修改或删除后，客户最近跟踪时间取其余未删除投诉中最近的一次</summary>
        public virtual void CustomerComplaintUpdateBySql(string customerIds)
        {
            var customerId = CustomerId ?? 0;
            var id = Id;
            var customer = GetRepository().Queryable<Customer>("Customer", "Customer", "").FirstOrDefault(c => c.Id == customerId);
            if (customer != null)
            {
                customer.LastVisit = GetRepository().Queryable<Complaints>("Complaints", "Complaints", "").Where(c => c.CustomerId == customerId && c.Id != id && c.IsDelete == false).ToList().Max(c => c.AddTime);
                if (!IsDelete && (customer.LastVisit == null || AddTime > customer.LastVisit))
                {
                    customer.LastVisit = AddTime;
                }
                GetRepository().Update(customer);
            }
        }
    }
}
