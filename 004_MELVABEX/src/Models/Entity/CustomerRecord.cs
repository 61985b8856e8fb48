using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A note (记事) of a customer: RecordName is its kind, CoustomId the customer's id.</summary>
    public class CustomerRecord : Basic<long>
    {
        public virtual long? CoustomId { get; set; }
        public virtual string RecordName { get; set; }
        public virtual string Name { get; set; }
        public virtual string Content { get; set; }
        public virtual DateTime? RecordDate { get; set; }
        public virtual string RecordItem { get; set; }
        public virtual string RecordContent { get; set; }
        public virtual long? CreateId { get; set; }
        public virtual string CreateName { get; set; }
        public virtual DateTime? CreateDate { get; set; }
        public virtual long? UpdateId { get; set; }
        public virtual string UpdateName { get; set; }
        public virtual DateTime? UpdateDate { get; set; }
    }
}
