namespace MELVABEX.Models.Entity
{
    /// <summary>A step of a résumé's progress and who made it (HRController.ResumeTracking's tracking).</summary>
    public class Tracker : Basic<long>
    {
        public virtual long ResumeId { get; set; }
        public virtual int Number { get; set; }
        public virtual string IsRead { get; set; }
        public virtual User Operationer { get; set; }
        public virtual long ParseProcess { get; set; }
    }
}
