namespace MELVABEX.Utils
{
    /// <summary>
    /// A binary condition: operator and its two operands.
    /// </summary>
    public interface IBinaryExpression
    {
        string Op { get; }

        object Operand1 { get; }

        object Operand2 { get; }
    }
}
