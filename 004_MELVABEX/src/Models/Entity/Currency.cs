namespace MELVABEX.Models.Entity
{
    /// <summary>Currency and its exchange rate (币种汇率).</summary>
    public class Currency : Basic<long>
    {
        public virtual int? Sort { get; set; }
    }
}
