// The captured state of AccountController.DueReminders's decompiled closure DueReminderScope: the controller it runs for and the moment it runs at.
using System;

namespace MELVABEX.Controllers
{
    public partial class AccountController
    {
        private sealed partial class DueReminderScope
        {
            public AccountController controller;
            public DateTime now;
        }
    }
}
