using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class SaleTarget : Basic<long>
    {
        public virtual DateTime? CompleteDate { get; set; }
        public virtual long Employee { get; set; }
        public virtual int? CustomerNum { get; set; }
        public virtual int? SignAContract { get; set; }
        public virtual decimal? ReturnedMoney { get; set; }
        public virtual decimal? SignAContractMoney { get; set; }
        public virtual int CompleteSignAContract { get; set; }
        public virtual decimal CompleteSignAContractMoney { get; set; }
        public virtual decimal CompleteReturnedMoney { get; set; }
        public virtual int CompleteCustomerNum { get; set; }
    }
}
