using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>A warehouse: number, name, people in charge and its spaces.</summary>
    public class Storage : Basic<long>
    {
        public virtual string No { get; set; }
        public virtual string Name { get; set; }
        public virtual string FzrName { get; set; }
        public virtual string LxrName { get; set; }
        public virtual string Size { get; set; }
        public virtual int SpaceCount { get; set; }
        public virtual string Remark { get; set; }
        public virtual int IsOpen { get; set; }
        public virtual long? TypeId { get; set; }

        /// <summary>Spaces submitted with the warehouse (not stored; the spaces are rows of StorageSpace); a property, so that the binder fills it.</summary>
        public virtual List<StorageSpace> Spaces { get { return submitted; } }
        private List<StorageSpace> submitted = new List<StorageSpace>();
        public virtual bool MultipleSpace { get; set; }
    }
}
