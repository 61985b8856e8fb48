using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>
    /// 院校
    /// </summary>
    public class University : Basic<long>
    {
        public virtual string TypeName { get; set; }
    }
}
