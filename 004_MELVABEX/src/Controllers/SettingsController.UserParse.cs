using System.Collections.Generic;
using System.Linq;
using MELVABEX.Models.Entity;

namespace MELVABEX.Controllers
{
    /// <summary>What the user output handlers (.PageParsers) call: the names of the output's fields (each its own name,
    /// chosen here: no file gives them) and the users of a list of ids.</summary>
    public partial class SettingsController
    {
        private static class SysFieldMeta
        {
            public const string Id = "Id";
            public const string Data = "Data";
            public const string DataCollection = "DataCollection";
        }

        private static class userMeta
        {
            public const string UserName = "UserName";
            public const string RealName = "RealName";
            public const string Position = "Position";
            public const string Group = "Group";
            public const string Gender = "Gender";
        }

        /// <summary>The users of the given ids.</summary>
        private List<User> names(IList<long> ids)
        {
            return QueryFactory.Query<User>().ToList().Where(u => ids.Contains(u.Id)).ToList();
        }
    }
}
