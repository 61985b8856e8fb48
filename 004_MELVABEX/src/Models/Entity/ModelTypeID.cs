using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A bill number handed out for one kind of bill (ProductController.GetModelTypeID/GetBillNo).</summary>
    public class ModelTypeID : Basic<long>
    {
        public virtual bool RecycleBin { get; set; }
        public virtual string ModelName { get; set; }
        public virtual string TypeNo { get; set; }
        public virtual int TypeId { get; set; }
        public virtual int Number { get; set; }
    }
}
