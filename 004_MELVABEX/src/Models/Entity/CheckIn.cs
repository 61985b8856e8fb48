using System;

namespace MELVABEX.Models.Entity
{
    public class CheckIn : Basic<long>
    {
        public virtual bool IsCheckOut { get; set; }
        public virtual bool IsDeleted { get; set; }
        public virtual string Latitude { get; set; }
        public virtual string Longitude { get; set; }
        public virtual string Remark { get; set; }
        public virtual string Status { get; set; }
        public virtual string SubmitterName { get; set; }
        public virtual string Picture { get; set; }
    }
}
