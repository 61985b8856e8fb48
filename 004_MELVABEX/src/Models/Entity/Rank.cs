namespace MELVABEX.Models.Entity
{
    public class Rank : Basic<long>
    {
        public virtual string Name { get; set; }
    }
}
