using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class FileAttribute : Basic<long>
    {
        public virtual string No { get; set; }
        public virtual string Name { get; set; }
        public virtual string Block { get; set; }
        public virtual string Client { get; set; }
        public virtual string Agency { get; set; }
        public virtual DateTime? PostDate { get; set; }
        public virtual DateTime? LastDate { get; set; }
    }
}
