namespace MELVABEX.Models.Entity
{
    /// <summary>A communication record of a résumé (HRController.ResumeTracking).</summary>
    public class Communicate : Basic<long>
    {
        public virtual string Communicaterecord { get; set; }
        public virtual Concat Concat { get; set; }
        public virtual User Operationer { get; set; }
        public virtual DictionaryData CommunicateType { get; set; }
    }
}
