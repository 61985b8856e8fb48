namespace MELVABEX.Models.Entity
{
    /// <summary>A contract's payment plan line (回款计划).</summary>
    public class PlanOfPay : Basic<long>
    {
        public virtual long? Contract { get; set; }
        public virtual int? Num { get; set; }
        public virtual long? StudentId { get; set; }
        public virtual System.DateTime? CreateDate { get; set; }
        public virtual long? CreateOpId { get; set; }
        public virtual System.Collections.Generic.IList<Receipt> Receipt { get; set; }
        public virtual System.Collections.Generic.IList<PlanOfPay> Children { get; set; }
        public virtual bool? DelFlag { get; set; }
        public virtual PeroidReflect PeroidReflect { get; set; }
        public virtual long? Which { get; set; }
    }
}
