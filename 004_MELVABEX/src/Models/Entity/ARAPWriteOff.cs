namespace MELVABEX.Models.Entity
{
    /// <summary>Write-off (核销) of a receivable or payable by a receipt or payment.</summary>
    public class ARAPWriteOff : Basic<long>
    {
        public virtual long? ARAPId { get; set; }
        public virtual long? ReceiptBill { get; set; }
        public virtual decimal? Amount { get; set; }
    }
}
