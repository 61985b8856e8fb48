using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>
    /// One entry of the account book (收支记账): an income, an expense or one side of a transfer,
    /// booked against an asset account whose balance it moves.
    /// </summary>
    public class AccountBook : Basic<long>
    {
        public virtual int? No { get; set; }
        public virtual long? AccountId { get; set; }
        public virtual string AccountName { get; set; }
        public virtual long? TargetAccountId { get; set; }
        public virtual string TargetAccountName { get; set; }
        public virtual long? ProjectId { get; set; }
        public virtual decimal? Amount { get; set; }
        public virtual DateTime? BookDate { get; set; }
        public virtual DateTime? ReceiptDate { get; set; }
        public virtual string Summary { get; set; }
        public virtual string Remark { get; set; }
        public virtual int? Status { get; set; }
        public virtual int IsTransfer { get; set; }
        public virtual long? CustomId { get; set; }
        /// <summary>The entry's category, subject and fee type as the customer's activity names it (CustomerController.AssignPhoneDynamics).</summary>
        public virtual string Category { get; set; }
        public virtual string Subject { get; set; }
        public virtual string FeeType { get; set; }
        public virtual long? Contract { get; set; }
        public virtual long? Bill { get; set; }
        public virtual long? ReceiptBill { get; set; }
        public virtual string Accounting { get; set; }
        public virtual string Examiner { get; set; }
        public virtual string Teller { get; set; }
        public virtual string Checker { get; set; }
        public virtual string Broker { get; set; }

        public virtual decimal? BefoceAmount { get; set; }
        public virtual long? TransferAccountId { get; set; }
        public virtual long? Type { get; set; }
        public virtual string AccountBookInput { get; set; }
        public virtual string AccountBookOutput { get; set; }
        public virtual DictionaryData AccountBookType { get; set; }
        public virtual DateTime? AccountBookTime { get; set; }
        public virtual string AccountBookInfo { get; set; }
        public virtual decimal? TransferAmount { get; set; }

        // Not stored: the user booking the entry and the records shown with the entry's detail.
        public long currUserId;
        public virtual List<Contract> contracts { get { return shownContracts; } }
        public virtual List<Assets> assets { get { return shownAssets; } }
        public virtual List<ReceiptsBill> receipt { get { return shownReceipts; } }
        public virtual List<Bill> bills { get { return shownBills; } }
        public virtual List<DictionaryData> dicts { get { return shownDicts; } }
        private List<Contract> shownContracts = new List<Contract>();
        private List<Assets> shownAssets = new List<Assets>();
        private List<ReceiptsBill> shownReceipts = new List<ReceiptsBill>();
        private List<Bill> shownBills = new List<Bill>();
        private List<DictionaryData> shownDicts = new List<DictionaryData>();

        /// <summary>A new entry is numbered and booked against its account (AddAccountBook); a stored one is saved.</summary>
        public override void SaveOrUpdate()
        {
            if (Id == 0) Business.AccountBook.AddAccountBook(MELVABEX.Utils.MELVABEXAppContext.GetQueryFactory(), this);
            else base.SaveOrUpdate();
        }

        /// <summary>Books the entry to the given customer.</summary>
        public virtual void UpdateCustomerInfo(long? customId)
        {
            CustomId = customId;
        }
    }
}
