using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>A post of a group, with the members who hold it (KnowledgeController.HomeAndNodes's GroupPost; a table GroupPost is Group.Posts's link table).</summary>
    public class GroupPostEntry : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual IList<UserPost> UserPosts { get; set; }
    }
}
