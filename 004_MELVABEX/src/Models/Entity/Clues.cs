using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A sales clue: its source (a marketing campaign is RelationSource 2) and the source record, its progress, customer and channel.</summary>
    public class Clues : Basic<long>
    {
        public virtual int RelationSource { get; set; }
        public virtual long RelationSourceObject { get; set; }
        public virtual int Progress { get; set; }
        public virtual long CustomerId { get; set; }
        public virtual long Channel { get; set; }

        /// <summary>True for a stored clue (one that was found).</summary>
        public virtual bool HasData { get { return Id > 0; } }
    }
}
