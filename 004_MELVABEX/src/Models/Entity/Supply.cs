namespace MELVABEX.Models.Entity
{
    /// <summary>The Supply part of a customer of that category: its row has the customer's id (CustomerController.13 adds it when a customer changes to the category).</summary>
    public class Supply : Basic<long>
    {
        /// <summary>The supply's fields CustomerController.33 sends.</summary>
        public virtual long? ProductId { get; set; }
        public virtual string Model { get; set; }
        public virtual string Remark { get; set; }
        public virtual decimal? Low { get; set; }
        public virtual decimal? Amount { get; set; }
        public virtual string PriceConfig { get; set; }
        public virtual string Phone1 { get; set; }
        public virtual string FetchType { get; set; }
        public virtual User UpdateUser { get; set; }
        public virtual System.DateTime? UpdateTime { get; set; }
        public virtual DictionaryData Source { get; set; }
    }
}
