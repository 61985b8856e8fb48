namespace MELVABEX.Models.Entity
{
    public class BooksIC : Basic<long>
    {
        public virtual long BId { get; set; }

        public virtual long ICID { get; set; }
    }
}
