namespace MELVABEX.Models.Entity
{
    /// <summary>The MediaResources part of a customer of that category: its row has the customer's id (CustomerController.13 adds it when a customer changes to the category).</summary>
    public class MediaResources : Basic<long>
    {
    }
}
