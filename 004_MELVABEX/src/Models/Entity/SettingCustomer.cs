using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>Customer rules: protection and release to the public pool, visit intervals.</summary>
    public class SettingCustomer : Basic<long>
    {
        public virtual int Version { get; set; }
        public virtual bool IsAutoRelease { get; set; }
        /// <summary>Days a private customer is kept without signing before it is released.</summary>
        public virtual int? CustomerProtectDays { get; set; }
        public virtual int? NoVisitRecoveryDays { get; set; }
        public virtual int? CustomerVisitInterval { get; set; }
    }
}
