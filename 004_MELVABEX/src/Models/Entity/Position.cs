using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A contact position of a customer (0: the general ones), as MarketController.22 looks them up.</summary>
    public class Position : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual long Customer_Id { get; set; }
    }
}
