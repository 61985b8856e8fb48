using System;

namespace MELVABEX.Models.Entity
{
    public class TrainedRecord : Basic<long>
    {
        public virtual long? EmployeeId { get; set; }
        public virtual bool IsEstimate { get; set; }
        public virtual TrainingProgram TrainingProgram { get; set; }
    }
}
