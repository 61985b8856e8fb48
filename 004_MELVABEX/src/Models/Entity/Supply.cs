namespace MELVABEX.Models.Entity
{
    /// <summary>A customer of that category, with its Supply part: the part's row has the customer's id (CustomerController.EditAndTransfer adds it when a customer changes to the category).</summary>
    public class Supply : Customer
    {
        /// <summary>The supply's fields CustomerController.SearchImportExport sends.</summary>
        public virtual string Model { get; set; }
        public virtual string Remark { get; set; }
        public virtual decimal? Low { get; set; }
        public virtual decimal? Amount { get; set; }
        public virtual string PriceConfig { get; set; }
        public virtual string Phone1 { get; set; }
        public virtual string FetchType { get; set; }
        public virtual User UpdateUser { get; set; }
        public virtual DictionaryData Source { get; set; }
    }
}
