using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class SaleTargetDepartment : Basic<long>
    {
    }
}
