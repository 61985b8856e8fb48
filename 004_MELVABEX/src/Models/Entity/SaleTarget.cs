using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class SaleTarget : Basic<long>
    {
        public virtual DateTime? CompleteDate { get; set; }
        public virtual long Employee { get; set; }
        /// <summary>The target's lister and group (MarketController.ChannelAgents's target list).</summary>
        public virtual long? Listuser { get; set; }
        public virtual long? Group { get; set; }
        public virtual int? CustomerNum { get; set; }
        public virtual int? SignAContract { get; set; }
        public virtual decimal? ReturnedMoney { get; set; }
        public virtual decimal? SignAContractMoney { get; set; }
        public virtual int CompleteSignAContract { get; set; }
        public virtual decimal CompleteSignAContractMoney { get; set; }
        public virtual decimal CompleteReturnedMoney { get; set; }
        public virtual int CompleteCustomerNum { get; set; }

        /// <summary>One more contract signed against the target.</summary>
        public virtual void SignContractUpdate(Brivenex.QDF.IDAL.IRepository repository)
        {
            CompleteSignAContract += 1;
            repository.Update(this);
        }

        /// <summary>A signed contract's amount added to the target's signed amount.</summary>
        public virtual void SignAContractMoneyUpdate(Brivenex.QDF.IDAL.IRepository repository, decimal amount)
        {
            CompleteSignAContractMoney += amount;
            repository.Update(this);
        }
    }
}
