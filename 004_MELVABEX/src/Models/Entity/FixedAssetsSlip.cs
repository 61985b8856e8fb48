namespace MELVABEX.Models.Entity
{
    /// <summary>What the slips of a fixed asset's use, return and repair share (not stored itself).</summary>
    public abstract class FixedAssetsSlip : Basic<long>
    {
        public virtual FixedAssets Assets { get; set; }
        public virtual string BillNo { get; set; }
        public virtual string ReMark { get; set; }
        public virtual int? State { get; set; }
    }
}
