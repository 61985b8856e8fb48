using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class Post : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual int Sort { get; set; }
        public virtual int? NumberOfPeoples { get; set; }
        public virtual string SalaryLevel { get; set; }
        public virtual Post Parent { get; set; }
        public virtual IList<User> Users { get; set; }
    }
}
