using System;

namespace MELVABEX.Models.Entity
{
    public class TelNumSet : Basic<long>
    {
        public virtual long EmployeeId { get; set; }
        public virtual string Ext { get; set; }
        /// <summary>The numbers and the text of a test message (SettingsController.SystemAdmin).</summary>
        public virtual string TelNum { get; set; }
        public virtual string Message { get; set; }

    }
}
