namespace MELVABEX.Models.Entity
{
    /// <summary>A notice on a résumé (HRController.ResumeTracking clears them when it is terminated).</summary>
    public class ResumeStatus : Basic<long>
    {
        public virtual long ResumeId { get; set; }
    }
}
