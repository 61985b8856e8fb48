using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class Customer : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual long? Owner { get; set; }
        public virtual DateTime? OwnerTime { get; set; }
        public virtual int OwnerType { get; set; }
        public virtual int? State { get; set; }
        public virtual IList<long> ShareTo { get; set; }
        public virtual DateTime? FirstSign { get; set; }
        public virtual DateTime? LastVisit { get; set; }
        /// <summary>Start of the private protection count: released once CustomerProtectDays pass unsigned.</summary>
        public virtual DateTime? IwCountTime { get; set; }

        /// <summary>Owner type of the centre-expert pool (专管), whose customers get service rows (BaseController.9).</summary>
        public const int CENTEREXPERTOWNERTYPE = 2;

        /// <summary>Owner type of a customer in a user's own (private) pool.</summary>
        public const int PERSONOWNERTYPE = 0;

        /// <summary>Owner type of the company pool: the type between the private (0) and centre-expert (2) pools.</summary>
        public const int COMPANYTYPE = 1;

        /// <summary>
        /// Releases the customer from its owner to the public pool (国际区) after protectDays without a
        /// signing; the protection count stops. Saved through Repository.
        /// </summary>
        public virtual void MoveToInternational(int protectDays)
        {
            Owner = null;
            OwnerTime = DateTime.Now;
            IwCountTime = null;
            Update();
        }

        /// <summary>Puts the customer in the centre-expert pool; the caller saves it.</summary>
        public virtual void MoveToCenterExpert(long? operatorId, string operatorName)
        {
            OwnerType = CENTEREXPERTOWNERTYPE;
            OwnerTime = DateTime.Now;
        }
    }
}
