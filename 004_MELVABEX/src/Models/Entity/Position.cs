using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>A contact position of a customer (0: the general ones), as MarketController.MarketActivities looks them up.</summary>
    public class Position : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual long Customer_Id { get; set; }
        /// <summary>A job position's description, its department (an Area) and the ids of its posts (SettingsController.SystemAdmin).</summary>
        public virtual string Description { get; set; }
        public virtual long AreaId { get; set; }
        public virtual IList<long> post { get; set; }
    }
}
