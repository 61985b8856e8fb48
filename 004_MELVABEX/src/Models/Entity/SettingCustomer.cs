using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>Customer rules: protection and release to the public pool, visit intervals.</summary>
    public class SettingCustomer : Basic<long>
    {
        public virtual int Version { get; set; }
        public virtual bool IsAutoRelease { get; set; }
        public virtual bool IsShareEnabled { get; set; }
        /// <summary>Days a private customer is kept without signing before it is released.</summary>
        public virtual int? CustomerProtectDays { get; set; }
        public virtual int? NoVisitRecoveryDays { get; set; }
        public virtual int? CustomerVisitInterval { get; set; }
        /// <summary>Public-pool customers may be picked only within the two daily windows (hour/minute from and to).</summary>
        public virtual bool? IfTimeSpan { get; set; }
        public virtual int? TimeSpan1H1 { get; set; }
        public virtual int? TimeSpan1M1 { get; set; }
        public virtual int? TimeSpan1H2 { get; set; }
        public virtual int? TimeSpan1M2 { get; set; }
        public virtual int? TimeSpan2H1 { get; set; }
        public virtual int? TimeSpan2M1 { get; set; }
        public virtual int? TimeSpan2H2 { get; set; }
        public virtual int? TimeSpan2M2 { get; set; }
    }
}
