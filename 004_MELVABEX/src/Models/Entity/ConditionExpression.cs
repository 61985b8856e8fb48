namespace MELVABEX.Models.Entity
{
    public class ConditionExpression : Basic<long>
    {
    }
}
