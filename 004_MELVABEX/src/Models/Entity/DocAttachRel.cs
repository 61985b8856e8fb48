using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>An attachment of a document of the library: the document and its uploaded file.</summary>
    public class DocAttachRel : Basic<long>
    {
        public virtual Documents Documents { get; set; }
        public virtual Upload Upload { get; set; }
    }
}
