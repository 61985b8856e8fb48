namespace MELVABEX.Models.Entity
{
    /// <summary>An accounting subject of a kind (FinancialAffairsController.ArapLedger).</summary>
    public class Subject : Basic<long>
    {
        public virtual string SubjectName { get; set; }
        public virtual string SubjectAccount { get; set; }
        public virtual DictionaryData Type { get; set; }
        public enum SubjectType { HTYS, HTYF }
    }
}
