using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class GoodsPurchase : Basic<long>
    {
        public virtual string BillNo { get; set; }

        public virtual string GoodsNo { get; set; }

        public virtual string Name { get; set; }

        public virtual string Operator { get; set; }

        public virtual long? OperatorUserid { get; set; }

        public virtual DateTime? PurchaseDate { get; set; }

        public virtual int? State { get; set; }

        public virtual string Status { get; set; }

        public virtual string Status1 { get; set; }

        public virtual string Status2 { get; set; }

        public virtual string StatusText { get; set; }

        public virtual string StatusText1 { get; set; }

        public virtual string StatusText2 { get; set; }

        public virtual Goods Goods { get; set; }

        public virtual string ReMark { get; set; }

        public virtual decimal? Price { get; set; }
    }
}
