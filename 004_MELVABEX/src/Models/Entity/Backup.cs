using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A database backup record (ToolsController.MessageTemplates): its id names the backup file.</summary>
    public class Backup : Basic<long>
    {
        public virtual string Created { get; set; }
        public virtual User Creater { get; set; }
        public virtual string Modified { get; set; }
        public virtual User Modifier { get; set; }
        public virtual string Name { get; set; }
        public virtual string Remark { get; set; }
    }
}
