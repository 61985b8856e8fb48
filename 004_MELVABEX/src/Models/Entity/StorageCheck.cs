using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class StorageCheck : Basic<long>
    {
        public virtual DateTime? EndTime { get; set; }
        public virtual bool IsCheck { get; set; }
        public virtual decimal AccountNumber { get; set; }
        public virtual string ActionBy { get; set; }
        public virtual string ActionByGroup { get; set; }
        public virtual DateTime? ActionTime { get; set; }
        public virtual decimal Differences { get; set; }
        public virtual int Flat { get; set; }
        public virtual string GroupCode { get; set; }
        public virtual string InventoryName { get; set; }
        public virtual string InventoryNo { get; set; }
        public virtual decimal Loss { get; set; }
        public virtual decimal ProductNumber { get; set; }
        public virtual decimal Profit { get; set; }
        public virtual decimal RealNumber { get; set; }

        /// <summary>A new check number: the prefix and the time to the millisecond.</summary>
        public virtual string GetCheckNo(string prefix)
        {
            return prefix + DateTime.Now.ToString("yyyyMMddHHmmssfff");
        }

        /// <summary>Saves the counted lines under this (saved) check's number.</summary>
        public virtual void AddList(List<StorageInventory> list)
        {
            foreach (var line in list)
            {
                line.InventoryNo = InventoryNo;
                line.ActionTime = ActionTime;
                GetRepository().Save(line);
            }
        }
    }
}
