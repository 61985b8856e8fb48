// A user's place in a department, as SettingsController.SystemAdmin's organisation page lists them.
using System.Collections.Generic;
using MELVABEX.Controllers;

namespace MELVABEX.Models.Entity
{
    public class UserAndDepart : Basic<long>
    {
        public static IList<UserAndDepart> query(Hql hql)
        {
            return new UserAndDepart().find(hql);
        }
    }
}
