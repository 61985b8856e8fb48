namespace MELVABEX.Models.Entity
{
    /// <summary>An entry of HRController.27's awards (PrizeComment, its name).</summary>
    public class PrizeComment : Basic<string>
    {
        public virtual string Name { get; set; }
    }
}
