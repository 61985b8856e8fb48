namespace MELVABEX.Models.Entity
{
    public class GoodsRequisitionDetail : Basic<long>
    {
        public virtual GoodsRequisition GoodsRequisition { get; set; }
    }
}
