using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A customer's sales protection: its start and end, by whom, and the expiry at each (CustomerController.SearchImportExport).</summary>
    public class PrptHis : Basic<long>
    {
        public virtual Customer Customer { get; set; }
        public virtual DateTime SPTime { get; set; }
        public virtual User SPUser { get; set; }
        public virtual DateTime EPTime { get; set; }
        public virtual User EPUser { get; set; }
        public virtual DateTime? SExpireTime { get; set; }
        public virtual DateTime? EExpireTime { get; set; }
    }
}
