namespace MELVABEX.Models.Entity
{
    public class ToEmail : Basic<long>
    {
        public virtual long UserId { get; set; }
        public virtual long EmailId { get; set; }
    }
}
