using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>How a note was handled, and by whom (FinancialAffairsController.StudentFees).</summary>
    public class NotesState : Basic<long>
    {
        public virtual string Description { get; set; }
        public virtual int HandleType { get; set; }
        public virtual long HandleWho { get; set; }
    }
}
