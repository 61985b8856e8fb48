using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A channel (agent) a user belongs to (MarketController.40).</summary>
    public class Channel : Basic<long>
    {
    }
}
