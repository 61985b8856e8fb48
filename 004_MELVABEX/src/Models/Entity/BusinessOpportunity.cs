using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A customer's business opportunity (CustomerController.SearchImportExport lists them and moves them to another customer).</summary>
    public class BusinessOpportunity : Basic<long>
    {
        public virtual Customer Customer { get; set; }
        public virtual DictionaryData Dictionary { get; set; }
        public virtual string Title { get; set; }
        public virtual DateTime? CheckoutTime { get; set; }
        public virtual string Descript { get; set; }
        public virtual bool? Dealed { get; set; }
        public virtual string DealResult { get; set; }
        public virtual DateTime? UpdateTime { get; set; }
    }
}
