using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class Contacts : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual long? Belong { get; set; }
        public virtual bool? IsUse { get; set; }
        public virtual string Remark { get; set; }
        // The full name of the user the contact belongs to, "" without one (not mapped).
        internal virtual string UserRealName { get { var user = Belong == null ? null : (User)GetRepository().FindById(typeof(User), Belong.Value); return user == null ? "" : user.FullName ?? ""; } }
        public virtual string MobileNumber1 { get; set; }
        public virtual string MobileNumber2 { get; set; }
        public virtual string OfficeTel { get; set; }
        public virtual Customer Customer { get; set; }
        public virtual IList<long> ShareTo { get; set; }
        public virtual DateTime? BirthDay { get; set; }
        public virtual string FirstName { get; set; }
        public virtual string FirstNameLetter { get; set; }
        public virtual string JobName { get; set; }
        public virtual int? Sex { get; set; }
        public virtual long? ContactRoleId { get; set; }
        /// <summary>The customer's primary contact.</summary>
        public virtual bool IsFirst { get; set; }
        public virtual string Email { get; set; }
        public virtual string QQ { get; set; }
        public virtual string Wangwang { get; set; }
        /// <summary>The contact's relationship to its customer (SetContact/UpdateContact).</summary>
        public virtual string Relationship { get; set; }
        public virtual string Address { get; set; }
        public virtual long? IdCardType { get; set; }
        /// <summary>The contact's appellation (a dictionary entry) and whether he decides (CustomerController.ValidateAndSave).</summary>
        public virtual long? AppellationId { get; set; }
        public virtual bool IsDecisionMaker { get; set; }
        public virtual string Fax { get; set; }
        /// <summary>A follow-up contact's record (MarketController.DynamicRecords).</summary>
        public virtual SalesOpportunities SalesOpportunities { get; set; }
        public virtual User Seller { get; set; }
        public virtual DateTime? ContactsTime { get; set; }
        public virtual string ContactMode { get; set; }
        public virtual string ContactsResults { get; set; }
        public virtual string NextContactPurpose { get; set; }
        public virtual DateTime? NextContactTime { get; set; }
        public virtual string ContactsPurpose { get; set; }
        public virtual string CallStatus { get; set; }
        public virtual string FollowStatus { get; set; }
    }
}
