namespace MELVABEX.Models.Entity
{
    /// <summary>A contract made with a résumé's candidate (HRController.ResumeTracking's tracking page).</summary>
    public class ContractManagement : Basic<long>
    {
        public virtual Resume Resume { get; set; }
    }
}
