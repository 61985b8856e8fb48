using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class StorageTrans : Basic<long>
    {
        public virtual long? ActionGroupId { get; set; }
        public virtual string ActionGroupName { get; set; }
        public virtual DateTime? ActionTime { get; set; }
        public virtual string ActionUser { get; set; }
        public virtual DateTime? ArrivaTime { get; set; }
        public virtual DateTime? ArrivalTime { get; set; }
        public virtual long? BillInId { get; set; }
        public virtual DateTime? EditTime { get; set; }
        public virtual decimal InNum { get; set; }
        public virtual long? InStorageId { get; set; }
        public virtual decimal OutNum { get; set; }
        public virtual long OutStorageId { get; set; }
        public virtual string Remark { get; set; }
        public virtual int State { get; set; }
        public virtual long? StorageTransId { get; set; }
        public virtual string TransCompany { get; set; }
        public virtual decimal TransMoney { get; set; }
        public virtual string TransNo { get; set; }
        public virtual int TransType { get; set; }

        /// <summary>A new transfer number: the prefix and the time to the millisecond.</summary>
        public virtual string GetTransId(string prefix)
        {
            return prefix + DateTime.Now.ToString("yyyyMMddHHmmssfff");
        }
    }
}
