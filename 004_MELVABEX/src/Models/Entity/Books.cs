using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class Books : Basic<long>
    {
        public virtual string BookNo { get; set; }

        public virtual int? BorrowCount { get; set; }

        public virtual int? BuyCount { get; set; }

        public virtual decimal? BuyPrice { get; set; }

        public virtual long? DepatrID { get; set; }

        public virtual int? InventoryQuantity { get; set; }

        public virtual string Name { get; set; }

        public virtual long? TypeId { get; set; }

        public virtual int? IsSync { get; set; }

        public virtual int? Number { get; set; }

        public virtual decimal? TotalMoney { get; set; }
    }
}
