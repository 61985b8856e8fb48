namespace MELVABEX.Models.Entity
{
    public class GoodsReturn : Basic<long>
    {
        public virtual string No { get; set; }

        public virtual string Process { get; set; }

        public virtual bool Captain { get; set; }

        public virtual int Select { get; set; }

        public virtual bool WorkUnit { get; set; }

        public virtual bool IsThird { get; set; }

        public virtual bool IsThirdTenancy { get; set; }

        public virtual bool IsDelete { get; set; }

        public virtual string MessageSelect { get; set; }
    }
}
