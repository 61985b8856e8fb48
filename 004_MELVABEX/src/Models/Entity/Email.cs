namespace MELVABEX.Models.Entity
{
    public class Email : Basic<long>
    {
        public virtual bool haveRead { get; set; }
    }
}
