using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>Who may see a knowledge category: members, whole group posts and posts; the three lists of links are not stored (one type in three lists of one owner, which the mapping convention gives one table).</summary>
    public class UserGroups : Basic<long>
    {
        public virtual KnowledgeCategory KnowledgeCategory { get; set; }
        public virtual long KnowledgeCategoryId { get; set; }
        public IList<UsersToUserGroups> Users = new List<UsersToUserGroups>();
        public IList<UsersToUserGroups> Groups = new List<UsersToUserGroups>();
        public IList<UsersToUserGroups> Posts = new List<UsersToUserGroups>();
    }
}
