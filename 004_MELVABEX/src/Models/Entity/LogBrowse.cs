using System;

namespace MELVABEX.Models.Entity
{
    public class LogBrowse : Basic<long>
    {
        public virtual DateTime? UpdateDate { get; set; }
        public virtual User UpdateBy { get; set; }
    }
}
