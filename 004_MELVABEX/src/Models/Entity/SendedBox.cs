namespace MELVABEX.Models.Entity
{
    public class SendedBox : Basic<long>
    {
        public virtual User EFromUser { get; set; }
    }
}
