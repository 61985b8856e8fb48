namespace MELVABEX.Models.Entity
{
    public class GoodsStorageMiddleTable : Basic<long>
    {
        public virtual string GoodsNo { get; set; }

        public virtual int? Count { get; set; }

        public virtual int? State { get; set; }
    }
}
