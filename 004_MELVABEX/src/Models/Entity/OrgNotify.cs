using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>An organisation notice for a user (ToolsController.MessageTemplates).</summary>
    public class OrgNotify : Basic<long>
    {
        public virtual User User { get; set; }
        public virtual string Content { get; set; }
    }
}
