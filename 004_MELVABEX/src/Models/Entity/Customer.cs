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
        public virtual IList<Contacts> Contacts { get; set; }
        public virtual int Type { get; set; }
        public virtual long? CompanyCountryId { get; set; }
        public virtual long? CompanyProvinceId { get; set; }
        public virtual long? CompanyCityId { get; set; }
        public virtual long? CompanyAreaId { get; set; }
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

        /// <summary>Puts the customers of ids in the centre-expert pool and saves each of them.</summary>
        public virtual void MoveToCenterExpert(long? operatorId, string operatorName, IList<long> ids)
        {
            foreach (var id in ids ?? new List<long>())
            {
                var customer = GetRepository().FindById(typeof(Customer), id) as Customer;
                if (customer == null) continue;
                customer.MoveToCenterExpert(operatorId, operatorName);
                GetRepository().Update(customer);
            }
        }
        /// <summary>Puts the customer in the centre-expert pool; the caller saves it.</summary>
        public virtual void MoveToCenterExpert(long? operatorId, string operatorName)
        {
            OwnerType = CENTEREXPERTOWNERTYPE;
            OwnerTime = DateTime.Now;
        }
        public virtual long? SuperiorCategoryId { get; set; }
        public virtual long? CategoryId { get; set; }
        public virtual string CompanyTel1 { get; set; }
        public virtual string CompanyTel2 { get; set; }
        public virtual long? StageId { get; set; }
        public virtual long? MemberGrade { get; set; }
    }
}
