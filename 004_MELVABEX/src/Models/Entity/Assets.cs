using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>Asset account (资产账户): cash, bank or other account whose balance the account book moves.</summary>
    public class Assets : Basic<long>
    {
        public virtual string AccountName { get; set; }
        public virtual int? AccountTypeId { get; set; }
        public virtual decimal? Balance { get; set; }
        public virtual DateTime? BeginData { get; set; }
        public virtual bool? Hide { get; set; }
        public virtual int? Sort { get; set; }
        public virtual string Addresses { get; set; }
    }
}
