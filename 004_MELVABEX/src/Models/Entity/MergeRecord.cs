namespace MELVABEX.Models.Entity
{
    /// <summary>A record of résumés merged into one (HRController.ResumeTracking).</summary>
    public class MergeRecord : Basic<long>
    {
        public virtual long ResumeId { get; set; }
    }
}
