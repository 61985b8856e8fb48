namespace MELVABEX.Models.Entity
{
    /// <summary>Write-off (核销) of a receivable or payable by a receipt or payment.</summary>
    public class ARAPWriteOff : Basic<long>
    {
        public virtual long? ARAPId { get; set; }
        public virtual long? ReceiptBill { get; set; }
        public virtual decimal? Amount { get; set; }
        public virtual string AccountingNo { get; set; }
        public virtual int? Type { get; set; }
        public virtual string ModelCode { get; set; }
        public virtual System.Collections.Generic.IList<Apply> Apply { get; set; } = new System.Collections.Generic.List<Apply>();
        public virtual string FlowState { get; set; }
        public virtual string ExamName { get; set; }
    }
}
