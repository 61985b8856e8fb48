namespace MELVABEX.Models.Entity
{
    /// <summary>A member's place in a post of a group's post (KnowledgeController.HomeAndNodes's access rights).</summary>
    public class UserPost : Basic<long>
    {
        public virtual User User { get; set; }
        public virtual long UserId { get; set; }
        public virtual long PostId { get; set; }
        public virtual long GroupPostId { get; set; }
    }
}
