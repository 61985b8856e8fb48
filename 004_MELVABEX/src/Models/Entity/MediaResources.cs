namespace MELVABEX.Models.Entity
{
    /// <summary>A customer of that category, with its MediaResources part: the part's row has the customer's id (CustomerController.EditAndTransfer adds it when a customer changes to the category).</summary>
    public class MediaResources : Customer
    {
    }
}
