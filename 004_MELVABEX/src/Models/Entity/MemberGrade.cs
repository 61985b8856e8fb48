using System;

namespace MELVABEX.Models.Entity
{
    public class MemberGrade : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual decimal? Discount { get; set; }
        public virtual string GonghuiOnJob { get; set; }
        public virtual string BusinessOnJob { get; set; }
        public virtual long StatusId { get; set; }
        public virtual int Sort { get; set; }

        public virtual string Description { get; set; }
        public virtual string Title { get; set; }
        /// <summary>The area of the grade (ProductController.26 matches a sale price's AreaOrMemberGrade to it).</summary>
        public virtual long? Area { get; set; }
    }
}
