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
        /// <summary>The grade's level, points, upgrade and prolongation values, organisation form and validity (CustomerController.DropdownData/.25).</summary>
        public virtual int? Grade { get; set; }
        public virtual int? Integral { get; set; }
        public virtual decimal? MemberUpgradeValue { get; set; }
        public virtual decimal? MemberProlongedValue { get; set; }
        public virtual string OrganizationForm { get; set; }
        public virtual int? ValidityPeriod { get; set; }
        /// <summary>The area of the grade (ProductController.PriceListExcel matches a sale price's AreaOrMemberGrade to it).</summary>
        public virtual long? Area { get; set; }
        /// <summary>The sales range, default flag, profit bounds and activation (CustomerController.SearchImportExport).</summary>
        public virtual int? MinSales { get; set; }
        public virtual int? MaxSales { get; set; }
        public virtual bool IsDefault { get; set; }
        public virtual decimal? LowProfit { get; set; }
        public virtual decimal? HighProfit { get; set; }
        public virtual DateTime? ActiveTime { get; set; }
    }
}
