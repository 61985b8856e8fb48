using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class ExpandoFields : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual string Type { get; set; }
        public virtual string Html { get; set; }
        public virtual string DefaultVal { get; set; }
        public virtual bool IsInner { get; set; }
        public virtual bool IsRequire { get; set; }
        public virtual bool IsSignalLine { get; set; }
        /// <summary>Choices of a select, radio or check field: value to text.</summary>
        public virtual IDictionary<string, string> Options { get; set; }
    }
}
