using System;

namespace MELVABEX.Models.Entity
{
    public class TelPopupWindow : Basic<long>
    {
    }
}
