using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>
    /// 学位类型
    /// </summary>
    public class DegreeType : Basic<long>
    {
        public virtual string TypeName { get; set; }
    }
}
