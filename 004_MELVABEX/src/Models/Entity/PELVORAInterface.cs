using System;

namespace MELVABEX.Models.Entity
{
    public class PELVORAInterface : Basic<long>
    {
    }
}
