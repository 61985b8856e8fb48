using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>A stored upload of a student's work (FinancialAffairsController.StudentFees).</summary>
    public class Blob : Basic<long>
    {
    }
}
