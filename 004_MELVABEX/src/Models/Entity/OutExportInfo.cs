namespace MELVABEX.Models.Entity
{
    /// <summary>A row of an export list of a kind (MarketController.GiftQueryForms's query form): its associate, target company, customer rank and area.</summary>
    public class OutExportInfo : Basic<long>
    {
        public virtual int? ExportType { get; set; }
        public virtual string Associate { get; set; }
        public virtual string IssuedEmployeeName { get; set; }
        public virtual string TargetCompany { get; set; }
        public virtual string CustomerRankId { get; set; }
        public virtual string TargetAreaId { get; set; }
    }
}
