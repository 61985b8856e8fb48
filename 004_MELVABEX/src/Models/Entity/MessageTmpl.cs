using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A message template in its category (ToolsController.MessageTemplates).</summary>
    public class MessageTmpl : Basic<long>
    {
        public virtual MessageTmplCategory Category { get; set; }
    }
}
