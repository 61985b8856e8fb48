using System;

namespace MELVABEX.Models.Entity
{
    public class CompanySiteInterface : Basic<long>
    {
    }
}
