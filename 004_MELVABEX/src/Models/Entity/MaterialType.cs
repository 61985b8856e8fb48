using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A kind of market material (MarketController.MarketUseInfo's gift form).</summary>
    public class MaterialType : Basic<long>
    {
        public virtual string TypeName { get; set; }
    }
}
