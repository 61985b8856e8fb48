namespace MELVABEX.Models.Entity
{
    /// <summary>A member's post linked to a knowledge category's access list.</summary>
    public class UsersToUserGroups : Basic<long>
    {
        public virtual UserPost UserPost { get; set; }
        public virtual long UserPostId { get; set; }
        public virtual long UserGroupsId { get; set; }
    }
}
