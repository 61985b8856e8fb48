// A company whose name ends in its number (ToolsController.CorrespondenceImport's RESERVEDDep).
using System;

namespace MELVABEX.Models.Entity
{
    public class Company : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual string Code { get; set; }
        public virtual int Type { get; set; }
        public virtual DateTime? ChangeDate { get; set; }
    }
}
