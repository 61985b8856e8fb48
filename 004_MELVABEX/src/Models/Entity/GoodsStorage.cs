using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class GoodsStorage : Basic<long>
    {
        public virtual string BillNo { get; set; }

        public virtual string Name { get; set; }

        public virtual int? Type { get; set; }

        public virtual string BusinessType { get; set; }

        public virtual string ReMark { get; set; }

        public virtual string OutStorageOperator { get; set; }

        public virtual long TemporaryId { get; set; }

        public virtual string GoodsNo { get; set; }

        public virtual long? PurchaseId { get; set; }
    }
}
