namespace MELVABEX.Models.Entity
{
    /// <summary>A contract's payment plan line (回款计划).</summary>
    public class PlanOfPay : Basic<long>
    {
        public virtual long? Contract { get; set; }
        public virtual int? Num { get; set; }
    }
}
