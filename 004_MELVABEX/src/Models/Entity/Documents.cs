using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>A document of the document library; Path is its file under the web root.</summary>
    public class Documents : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual string Path { get; set; }
        public virtual DateTime? LastUpDate { get; set; }
        public virtual User LastUpDateBy { get; set; }

        /// <summary>Saves the document; an updater given without an id is none.</summary>
        public virtual void SetAssociationsDefaultValueToSave()
        {
            if (LastUpDateBy != null && LastUpDateBy.Id == 0) LastUpDateBy = null;
            SaveOrUpdate();
        }
    }
}
