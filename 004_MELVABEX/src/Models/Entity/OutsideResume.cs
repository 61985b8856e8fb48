using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>外部简历</summary>
    public class OutsideResume : Basic<long>
    {
        public virtual string ResumeName { get; set; }
        public virtual Sex Sex { get; set; }
        public virtual string SimplePhone { get; set; }
        public virtual string WorkPhone { get; set; }
        public virtual string Email { get; set; }
        public virtual string Position { get; set; }
        public virtual DateTime? InputTime { get; set; }
        public virtual User User { get; set; }
        public virtual string maliyou { get; set; }
    }
}
