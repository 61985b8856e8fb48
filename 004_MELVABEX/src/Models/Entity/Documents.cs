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
        /// <summary>The category of the document library the document is filed under.</summary>
        public virtual DocCategory Category { get; set; }
        /// <summary>1 while the document is in the recycle bin, else 0.</summary>
        public virtual int? Isdelete { get; set; }
        /// <summary>When the document last changed state (moved to the recycle bin or restored).</summary>
        public virtual DateTime? Uptime { get; set; }

        /// <summary>
        /// Moves the document of this id to the recycle bin, within the running operation
        /// (DataOperation.Execute), which first hands it to its OnOperation handlers.
        /// </summary>
        public static void DelAll(long id)
        {
            var repository = MELVABEX.Utils.MELVABEXAppContext.GetQueryFactory().NRepository;
            var document = System.Linq.Queryable.FirstOrDefault(System.Linq.Queryable.Where(repository.Queryable<Documents>(), d => d.Id == id));
            if (document == null) return;
            MELVABEX.Utils.DataOperation.Assemble(document);
            document.Isdelete = 1;
            document.Uptime = DateTime.Now;
            repository.Update(document);
        }

        /// <summary>Saves the document; an updater given without an id is none.</summary>
        public virtual void SetAssociationsDefaultValueToSave()
        {
            if (LastUpDateBy != null && LastUpDateBy.Id == 0) LastUpDateBy = null;
            SaveOrUpdate();
        }
    }
}
