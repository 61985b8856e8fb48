namespace MELVABEX.Models.Entity
{
    /// <summary>A sentence of the day shown with a customer (CustomerController.OpenSeaBinding), of a kind (a dictionary entry).</summary>
    public class DailySentence : Basic<long>
    {
        public virtual string Sentence { get; set; }
        public virtual string Person { get; set; }
        public virtual DictionaryData Type { get; set; }
    }
}
