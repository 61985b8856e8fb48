// The captured state of AccountController.DueReminders's decompiled closure ci: the controller it runs for and the moment it runs at.
using System;

namespace MELVABEX.Controllers
{
    public partial class AccountController
    {
        private sealed partial class ci
        {
            public AccountController bqj;
            public DateTime now;
        }
    }
}
