using System;
using Brivenex.QDF.IDAL;

namespace MELVABEX.Models.Entity
{
    /// <summary>Log of the last database backup of a user (ActionBy 0: the automatic backup).</summary>
    public class DatabaseBackup : Basic<long>
    {
        public virtual long ActionBy { get; set; }
        public virtual DateTime? LastTime { get; set; }
        public virtual string BackupPath { get; set; }
        public virtual bool IsDefaultPath { get; set; }
        public virtual string FileName { get; set; }
        /// <summary>The automatic backup's settings and when they were saved; the next backup and the record list as shown (not stored).</summary>
        public virtual bool IsAuto { get; set; }
        public virtual bool IsStart { get; set; }
        public virtual DateTime? createTime { get; set; }
        public string successful;
        public System.Data.DataTable Record;

    }
}
