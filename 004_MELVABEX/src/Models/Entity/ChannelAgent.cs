namespace MELVABEX.Models.Entity
{
    /// <summary>The ChannelAgent part of a customer of that category: its row has the customer's id (CustomerController.13 adds it when a customer changes to the category).</summary>
    public class ChannelAgent : Basic<long>
    {
        /// <summary>The channel's fields CustomerController.33 sends.</summary>
        public virtual long? ProductId { get; set; }
        public virtual string Model { get; set; }
        public virtual string SaleMode { get; set; }
        public virtual string FastFetch { get; set; }
        public virtual System.DateTime? UpdateTime { get; set; }
        public virtual DictionaryData Dictionary { get; set; }
    }
}
