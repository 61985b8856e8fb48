namespace MELVABEX.Models.Entity
{
    /// <summary>A dictionary entry of the résumé pages, by its code and number (HRController.ResumeTracking).</summary>
    public class Dictionaries : Basic<long>
    {
        public virtual string Vcode { get; set; }
        public virtual int Number { get; set; }
        public virtual string Data { get; set; }
    }
}
