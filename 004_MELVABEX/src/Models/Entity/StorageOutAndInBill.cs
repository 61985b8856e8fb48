using System;
using System.Collections.Generic;
using System.Linq;

namespace MELVABEX.Models.Entity
{
    /// <summary>
    /// A stock in/out bill. Its lines (StorageOutAndIn) move the stock totals (StorageTotal) of their
    /// storage and product: a bill of direction 0 puts the quantities in, any other takes them out.
    /// </summary>
    public class StorageOutAndInBill : Basic<long>
    {
        public virtual User ActionBy { get; set; }
        public virtual string ActionByGroup { get; set; }
        public virtual string ActionByGroupName { get; set; }
        public virtual string ActionByName { get; set; }
        public virtual DateTime ActionTime { get; set; }
        public virtual string ActionUserName { get; set; }
        public virtual string BillNo { get; set; }
        public virtual long? ContractId { get; set; }
        public virtual decimal ContractNum { get; set; }
        public virtual int Direction { get; set; }
        public virtual long? FromId { get; set; }
        public virtual string FromNo { get; set; }
        public virtual decimal InventoryNumber { get; set; }
        public virtual string Remark { get; set; }
        public virtual int State { get; set; }
        public virtual string StateName { get; set; }
        public virtual long StorageId { get; set; }
        public virtual string StorageName { get; set; }
        public virtual string StorageNo { get; set; }
        public virtual long? SupplyId { get; set; }
        public virtual string SupplyName { get; set; }
        public virtual decimal TotalMoney { get; set; }
        public virtual string Type { get; set; }
        public virtual int Version { get; set; }
        /// <summary>When and by which bill the stock was finally put in.</summary>
        public virtual DateTime? LeadTime { get; set; }
        public virtual string LeadBillNo { get; set; }
        /// <summary>The storage space of the bill and its keeper.</summary>
        public virtual StorageSpace StorageSpace { get; set; }
        public virtual User Keeper { get; set; }

        /// <summary>The answer AddList and Del give when they are done.</summary>
        private const string DONE = "正在初始化...";

        /// <summary>A new bill number: the prefix and the time to the millisecond.</summary>
        public virtual string GetBillNo(string prefix)
        {
            return prefix + DateTime.Now.ToString("yyyyMMddHHmmssfff");
        }

        /// <summary>Saves the lines under this (saved) bill and moves the stock totals by them.</summary>
        public virtual string AddList(List<StorageOutAndIn> list)
        {
            if (list == null || list.Count == 0)
                return "请选择产品";
            foreach (var line in list)
            {
                line.BillId = Id;
                line.BillNo = BillNo;
                line.Direction = Direction;
                GetRepository().Save(line);
                Move(line, Direction == 0 ? line.Number : -line.Number);
            }
            return DONE;
        }

        /// <summary>Deletes the lines of this bill and takes their quantities back out of the stock totals.</summary>
        public virtual void DelBill()
        {
            var billId = Id;
            foreach (var line in GetRepository().Queryable<StorageOutAndIn>().Where(l => l.BillId == billId).ToList())
            {
                Move(line, line.Direction == 0 ? -line.Number : line.Number);
                GetRepository().Delete(line);
            }
        }

        /// <summary>Deletes the lines (undoing their stock) and puts the bill into the recycle bin.</summary>
        public virtual object Del()
        {
            DelBill();
            InRecycleBin = true;
            GetRepository().Update(this);
            return DONE;
        }

        /// <summary>A transfer has arrived: its inbound lines are booked into the stock totals and the
        /// transfer (with its arrival state) is stored.</summary>
        public virtual void AddTransTotal(StorageTrans trans, List<StorageOutAndIn> list)
        {
            foreach (var line in list)
                Move(line, line.Number);
            GetRepository().Update(trans);
        }

        /// <summary>A transfer's outbound bill: saved for the transfer's source storage, its lines take the stock out.</summary>
        public virtual void AddTransOut(User user, StorageTrans trans, StorageOutAndInBill bill, List<StorageOutAndIn> list)
        {
            Fill(user, trans, 1, trans.OutStorageId);
            Save();
            foreach (var line in list ?? new List<StorageOutAndIn>())
                line.StorageId = StorageId;
            AddList(list);
        }

        /// <summary>A transfer's inbound bill: saved for the target storage, its lines put the stock in at once.</summary>
        public virtual void AddTransIn(User user, StorageTrans trans, StorageOutAndInBill bill, List<StorageOutAndIn> list)
        {
            Fill(user, trans, 0, trans.InStorageId);
            Save();
            foreach (var line in list ?? new List<StorageOutAndIn>())
                line.StorageId = StorageId;
            AddList(list);
            trans.BillInId = Id;
            GetRepository().Update(trans);
        }

        /// <summary>A transfer's inbound bill whose lines wait (state 3) for the arrival (AddTransTotal) to put the stock in.</summary>
        public virtual void AddTransInUnTotal(User user, StorageTrans trans, StorageOutAndInBill bill, List<StorageOutAndIn> list)
        {
            Fill(user, trans, 0, trans.InStorageId);
            Save();
            foreach (var line in list ?? new List<StorageOutAndIn>())
            {
                line.BillId = Id;
                line.BillNo = BillNo;
                line.Direction = 0;
                line.StorageId = StorageId;
                line.State = 3;
                GetRepository().Save(line);
            }
            trans.BillInId = Id;
            GetRepository().Update(trans);
        }

        /// <summary>Books the bill's waiting lines (state 3, as AddTransInUnTotal leaves them) into the stock, in or out by the
        /// bill's direction, and leaves them in the state AddList's lines have (0), so a bill is booked once.</summary>
        public virtual void ChangeToFinalState()
        {
            var billId = Id;
            foreach (var line in GetRepository().Queryable<StorageOutAndIn>().Where(l => l.BillId == billId && l.State == 3 && l.InRecycleBin == false).ToList())
            {
                Move(line, Direction == 0 ? line.Number : -line.Number);
                line.State = 0;
                GetRepository().Update(line);
            }
        }
        private void Fill(User user, StorageTrans trans, int direction, long? storageId)
        {
            Direction = direction;
            StorageId = storageId ?? 0;
            BillNo = GetBillNo(trans.TransNo + "-");
            FromId = trans.StorageTransId;
            FromNo = trans.TransNo;
            ActionBy = user;
            AddBy = user;
            ActionTime = DateTime.Now;
        }

        private void Move(StorageOutAndIn line, decimal change)
        {
            var total = GetRepository().Queryable<StorageTotal>().Where(t => t.StorageId == line.StorageId && t.ProductId == line.ProductId).FirstOrDefault();
            if (total == null)
            {
                GetRepository().Save(new StorageTotal { StorageId = line.StorageId, SpaceId = line.SpaceId, ProductId = line.ProductId, Inventory = change });
                return;
            }
            total.Inventory += change;
            GetRepository().Update(total);
        }
    }
}
