using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class SpecialPrice : Basic<long>
    {
        public virtual decimal Unit { get; set; }
        public virtual long? CustomerId { get; set; }
        public virtual long? GradepriceId { get; set; }
        public virtual long? MemberGrade { get; set; }
        public virtual string PriceName { get; set; }
        public virtual Product Product { get; set; }
        public virtual long ProductId { get; set; }
        public virtual long? Spec { get; set; }
        public virtual int? Type { get; set; }
        public virtual long? TypeId { get; set; }
        public virtual decimal Value { get; set; }
        public virtual decimal to { get; set; }
        public virtual decimal? Prints { get; set; }
        /// <summary>Not stored: the name of its member grade (ProductController.ProductMaintenance).</summary>
        public string MemberGradeDisplay;
    }
}
