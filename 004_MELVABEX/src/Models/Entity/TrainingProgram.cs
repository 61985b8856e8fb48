using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class TrainingProgram : Basic<long>
    {
        public virtual string Subject { get; set; }
    }
}
