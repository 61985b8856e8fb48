using System;

namespace MELVABEX.Models.Entity
{
    public class MessageTmplCategory : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual int Sort { get; set; }
        public virtual MessageTmplCategory Parent { get; set; }
        public virtual long? ParentId { get; set; }
        public virtual User User { get; set; }
        public virtual int? Level { get; set; }
    }
}
