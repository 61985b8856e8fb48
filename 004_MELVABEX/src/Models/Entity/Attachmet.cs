using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>An uploaded file of the attachment centre (stored under /Uploads/).</summary>
    public class Attachmet : Basic<long>
    {
        public virtual string FileName { get; set; }
        /// <summary>Path under /Uploads/.</summary>
        public virtual string Path { get; set; }
        public virtual string FileType { get; set; }
        public virtual string MD5 { get; set; }
        public virtual string Ip { get; set; }
        public virtual long Size { get; set; }
        public virtual int? YearFlag { get; set; }
        public virtual bool? DelFlag { get; set; }
        public virtual string DataSource { get; set; }
        public virtual int? Type { get; set; }
        public virtual long? BlobId { get; set; }
        public virtual string Name { get; set; }

        /// <summary>Deletes the record.</summary>
        public virtual void Del()
        {
            Delete();
        }
    }
}
