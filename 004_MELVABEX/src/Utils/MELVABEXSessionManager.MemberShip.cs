using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Brivenex.QDF.LinqToHqlProvider;
using MELVABEX.Models.Entity;

namespace MELVABEX.Utils
{
    public partial class MELVABEXSessionManager
    {
        /// <summary>
        /// The session of a user: the current role is the user's chosen role, else the first
        /// available one; inner users and holders of an inner role are super admins; the
        /// authorities are those of all the user's available roles.
        /// </summary>
        static MemberShip CreateMemberShip(User user)
        {
            var ship = new MemberShip { Current = user, LoginDate = DateTime.Now };
            var roles = (user.Roles ?? new List<Role>()).Where(r => r.IsAvailable).ToList();
            ship.CurrRole = user.Role != null && roles.Any(r => r.Id == user.Role.Id) ? user.Role : roles.FirstOrDefault();
            ship.IsSuperAdmin = user.IsInnerUser || (ship.CurrRole != null && ship.CurrRole.IsInnerRole);
            var roleIds = roles.Select(r => r.Id).ToList();
            ship.Auths = roleIds.Count == 0
                ? new List<RoleAuths>()
                : getIRepository().Queryable<RoleAuths>().Where(a => a.Role.In(roleIds)).ToList();
            // The session outlives the request that loaded it: the member's department and the data
            // authorities are read now.
            NHibernate.NHibernateUtil.Initialize(user.Group);
            foreach (var auth in ship.Auths.Where(a => a.RoleDataAuth != null))
            {
                NHibernate.NHibernateUtil.Initialize(auth.RoleDataAuth);
                NHibernate.NHibernateUtil.Initialize(auth.RoleDataAuth.Users);
            }
            return ship;
        }

        /// <summary>State of the installation's licence.</summary>
        public static LicenseState LicenseState
        {
            get { return PELVORAAnswerBase.GetLicenseState(); }
        }

        /// <summary>A value of the current session; null outside a session.</summary>
        public static object Get(string key)
        {
            var context = HttpContext.Current;
            return context == null || context.Session == null ? null : context.Session[key];
        }
    }
}
