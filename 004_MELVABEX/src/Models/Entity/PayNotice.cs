using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>A payment notice (缴费通知单) (FinancialAffairsController.18).</summary>
    public class PayNotice : Basic<long>
    {
    }
}
