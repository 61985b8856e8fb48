using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class Contract : Basic<long>
    {
        public virtual string ContractName { get; set; }
        public virtual string ContractNum { get; set; }
        public virtual DateTime? SignAContractDate { get; set; }
        public virtual decimal? Amount { get; set; }
        public virtual Customer Customer { get; set; }
        public virtual DateTime? StartDate { get; set; }
        public virtual DateTime? EndDate { get; set; }
        public virtual long State { get; set; }
        public virtual long CurrentStage { get; set; }
    }
}
