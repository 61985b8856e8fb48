using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using MELVABEX.Utils;

namespace MELVABEX.Models.Entity
{
    /// <summary>Receipt or payment bill (收款单/支出单); its lines are account-book entries, booked as such.</summary>
    public class ReceiptsBill : Basic<long>
    {
        public virtual bool IsDelete { get; set; }
        public virtual int BillState { get; set; }
        public virtual SalesOrder SourceBillId { get; set; }
        public virtual IList<ReceiptsBillPay> ReceiptsBillPay { get; set; }
        public virtual string No { get; set; }
        public virtual long? OrderId { get; set; }
        public virtual string DepartmentName { get; set; }
        public virtual System.DateTime? ReceiptDate { get; set; }
        public virtual decimal? ReceiptAmount { get; set; }
        public virtual Contract Contract { get; set; }
        public virtual long? CustomerID { get; set; }
        public virtual System.Collections.Generic.IList<Assets> Assets { get; set; }
        public virtual Project Project { get; set; }

        // Not stored: the bill's lines as shown or posted, the lines taken off, the write-offs
        // made with it and the write-offs taken back.
        public virtual List<AccountBook> ReceiptsDetail { get { return lines; } }
        private List<AccountBook> lines = new List<AccountBook>();
        public List<AccountBook> ReceiptsDetailDel;
        public List<ARAPWriteOff> WriteOff;
        public List<long> WriteOffIdsDel;

        /// <summary>Reads the bill's lines (outside the recycle bin) through the given factory.</summary>
        public virtual void Bulid(ICBCRMQueryFactory factory) { var bill = Id; lines = factory.Create<AccountBook>().Where(l => l.ReceiptBill == bill && l.InRecycleBin == false).ToList(); }

        /// <summary>Books the posted lines and write-offs of a new bill.</summary>
        public virtual void DoSaveDetail()
        {
            var factory = MELVABEXAppContext.GetQueryFactory();
            foreach (var line in ReceiptsDetail)
            {
                line.ReceiptBill = Id;
                if (line.Id > 0)
                    Business.AccountBook.UpdateAccountBook(factory, line);
                else
                    Business.AccountBook.AddAccountBook(factory, line);
            }
            foreach (var writeOff in WriteOff ?? new List<ARAPWriteOff>())
            {
                writeOff.ReceiptBill = Id;
                if (writeOff.Id < 1) Settle(factory, writeOff.ARAPId, writeOff.Amount);
                factory.Repository.SaveOrUpdate(writeOff);
            }
            factory.Repository.SubmitChange();
        }

        /// <summary>Books the posted lines, takes off the removed lines and write-offs.</summary>
        public virtual void DoUpdateDetail()
        {
            var factory = MELVABEXAppContext.GetQueryFactory();
            var removed = (ReceiptsDetailDel ?? new List<AccountBook>()).Select(l => l.Id).ToList();
            TakeOff(factory, removed.SelectMany(id => factory.Create<AccountBook>().Where(l => l.Id == id && l.InRecycleBin == false).ToList()).ToList());
            var writeOffs = WriteOffIdsDel ?? new List<long>();
            foreach (var id in writeOffs)
            {
                TakeBack(factory, w => w.Id == id);
            }
            DoSaveDetail();
        }

        /// <summary>Takes all the bill's lines off their accounts and takes back its write-offs.</summary>
        public virtual void DoDeleteDetail()
        {
            var factory = MELVABEXAppContext.GetQueryFactory();
            var bill = Id;
            TakeBack(factory, w => w.ReceiptBill == bill);
            TakeOff(factory, factory.Create<AccountBook>().Where(l => l.ReceiptBill == bill && l.InRecycleBin == false).ToList());
        }

        /// <summary>Takes back the write-offs the condition picks: settles their negative amount, then deletes them.</summary>
        private static void TakeBack(ICBCRMQueryFactory factory, Expression<System.Func<ARAPWriteOff, bool>> which)
        {
            factory.Create<ARAPWriteOff>().Where(which).ToList().ForEach(w => Settle(factory, w.ARAPId, -w.Amount));
            factory.NRepository.Delete(factory.Create<ARAPWriteOff>().Where(which));
        }

        /// <summary>Lowers the receivable/payable's unsettled money by a write-off's amount (raises it for a negative one).</summary>
        private static void Settle(ICBCRMQueryFactory factory, long? arapId, decimal? amount)
        {
            var key = arapId ?? 0;
            var arap = factory.Create<ARAP>().Where(a => a.Id == key).FirstOrDefault();
            if (arap == null) return;
            arap.NotSettleMoney -= amount ?? 0;
            factory.Repository.Update(arap);
        }

        private static void TakeOff(ICBCRMQueryFactory factory, List<AccountBook> lines)
        {
            foreach (var line in lines)
            {
                Business.AccountBook.RollBack(factory, line);
                line.InRecycleBin = true;
                factory.Repository.Update(line);
            }
            factory.Repository.SubmitChange();
        }
    }
}
