using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A message template in its category (ToolsController.14).</summary>
    public class MessageTmpl : Basic<long>
    {
        public virtual MessageTmplCategory Category { get; set; }
    }
}
