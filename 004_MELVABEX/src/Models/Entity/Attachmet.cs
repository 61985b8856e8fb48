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

        // Not stored: the file's path, type, readable size and content code (its MD5) under the names the account book reads.
        public virtual string FilePath { get { return Path; } }
        public virtual string Extension { get { return FileType; } }
        public virtual string HumanSize { get { return Size < 1024 ? Size + " B" : Size < 1048576 ? (Size / 1024m).ToString("0.##") + " KB" : (Size / 1048576m).ToString("0.##") + " MB"; } }
        public virtual string Code { get { return MD5; } }

        /// <summary>Deletes the record.</summary>
        public virtual void Del()
        {
            Delete();
        }
    }
}
