namespace MELVABEX.Models.Entity
{
    /// <summary>The Supply part of a customer of that category: its row has the customer's id (CustomerController.13 adds it when a customer changes to the category).</summary>
    public class Supply : Basic<long>
    {
    }
}
