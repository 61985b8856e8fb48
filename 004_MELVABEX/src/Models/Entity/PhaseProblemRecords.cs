using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A problem recorded at a household's hand-over and its solving (MarketController.RealEstate).</summary>
    public class PhaseProblemRecords : Basic<long>
    {
        public virtual long? HouseholdId { get; set; }
        public virtual long? ContractId { get; set; }
        public virtual DateTime? PhaseDate { get; set; }
        public virtual long? PhaseTypeId { get; set; }
        public virtual string ProblemType { get; set; }
        public virtual string ProblemDesc { get; set; }
        public virtual int? SolveState { get; set; }
        public virtual DateTime? SolveDate { get; set; }
        public virtual string SolveMethod { get; set; }
        public virtual int? ReqEnterpriseState { get; set; }
        public virtual DateTime? ReqEnterpriseDate { get; set; }
        public virtual string ReqEnterpriseMethod { get; set; }
        public virtual int? CustomerState { get; set; }
        public virtual DateTime? Phonevisit4Pdate { get; set; }
        public virtual string CustomerFeedback { get; set; }
        public virtual DateTime? CustomerFeedbackDate { get; set; }
        public virtual string Remark { get; set; }
    }
}
