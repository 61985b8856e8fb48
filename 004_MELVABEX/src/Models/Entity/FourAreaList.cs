using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A fourth-level area list entry of the area statistics.</summary>
    public class FourAreaList : Basic<long>
    {
    }
}
