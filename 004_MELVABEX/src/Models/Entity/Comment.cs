using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class Comment : Basic<long>
    {
        public virtual long ObjectId { get; set; }
        public virtual long CommentCreator { get; set; }
        public virtual string CommentCreatorName { get; set; }
        public virtual DateTime? CommentDate { get; set; }
        public virtual Comment ParentComment { get; set; }
    }
}
