namespace MELVABEX.Models.Entity
{
    /// <summary>A customer of that category, with its ChannelAgent part: the part's row has the customer's id (CustomerController.EditAndTransfer adds it when a customer changes to the category).</summary>
    public class ChannelAgent : Customer
    {
        /// <summary>The channel's fields CustomerController.SearchImportExport sends.</summary>
        public virtual string Model { get; set; }
        public virtual string SaleMode { get; set; }
        public virtual string FastFetch { get; set; }
    }
}
