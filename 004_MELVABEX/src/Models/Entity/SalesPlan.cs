namespace MELVABEX.Models.Entity
{
    public class SalesPlan : Basic<long>
    {
    }
}
