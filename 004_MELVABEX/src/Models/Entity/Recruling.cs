namespace MELVABEX.Models.Entity
{
    /// <summary>A post being recruited for (HRController.ResumeTracking).</summary>
    public class Recruling : Basic<long>
    {
        public virtual int Number { get; set; }
        public virtual int Recruiting { get; set; }
    }
}
