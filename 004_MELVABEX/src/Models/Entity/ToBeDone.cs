using System;

namespace MELVABEX.Models.Entity
{
    public class ToBeDone : Basic<long>
    {
        public virtual User From { get; set; }

        public virtual string FromName { get; set; }

        public virtual User To { get; set; }

        public virtual string ToName { get; set; }

        public virtual int RelationType { get; set; }

        public virtual string Title { get; set; }

        public virtual string Content { get; set; }

        public virtual long RelationId { get; set; }
    }
}
