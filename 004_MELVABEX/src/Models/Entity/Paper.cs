// A paper by its code (ToolsController.CorrespondenceImport's RESERVED).
using System;

namespace MELVABEX.Models.Entity
{
    public class Paper : Basic<long>
    {
        public virtual string Code { get; set; }
        public virtual DateTime CreateTime { get; set; }
    }
}
