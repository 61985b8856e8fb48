using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class CompanyInfo : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual string CompanyName { get; set; }
        public virtual string ShortName { get; set; }
        public virtual long? CountryId { get; set; }
        public virtual long? ProvinceId { get; set; }
        public virtual long? CityId { get; set; }
        public virtual long? AreaId { get; set; }
    }
}
