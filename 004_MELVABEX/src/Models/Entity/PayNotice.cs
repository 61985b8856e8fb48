using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>A payment notice (缴费通知单) (FinancialAffairsController.StudentFees).</summary>
    public class PayNotice : Basic<long>
    {
    }
}
