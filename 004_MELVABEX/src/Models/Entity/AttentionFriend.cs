namespace MELVABEX.Models.Entity
{
    /// <summary>A user another user follows (SettingsController.UserAccounts).</summary>
    public class AttentionFriend : Basic<long>
    {
        public virtual long UserId { get; set; }
        public virtual long AttentionFriendUserId { get; set; }
        public virtual bool? IsAttention { get; set; }
    }
}
