using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A gift's stock count (MarketController.MarketUseInfo's gift form).</summary>
    public class Warehouse : Basic<long>
    {
        public virtual long GiftId { get; set; }
        public virtual int AccountCount { get; set; }
    }
}
