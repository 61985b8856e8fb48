using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A payment line of a receipt bill (ProductController.BillSaveHandlers).</summary>
    public class ReceiptsBillPay : Basic<long>
    {
        public virtual ReceiptsBill ReceiptsBill { get; set; }
        public virtual bool IsDelete { get; set; }
        public virtual string PaymentType { get; set; }
        public virtual decimal PaymentMoney { get; set; }
    }
}
