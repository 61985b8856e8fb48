using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>The serial-number record of a stock-taking inventory line (ProductController.BillSaveHandlers): its goods cross-reference.</summary>
    public class StorageInventorySN : Basic<long>
    {
        public virtual long? COID { get; set; }
    }
}
