namespace MELVABEX.Models.Entity
{
    /// <summary>The sync-version log the knowledge categories' SQL reads (table CBCRMSYNCVERSION): each change of a record
    /// (TABLENAME, its id as ONDATA) is logged under the next VERSION; a client posting an older version is refused.</summary>
    public class CBCRMSYNCVERSION : Basic<long>
    {
        public virtual long VERSION { get; set; }
        public virtual string TABLENAME { get; set; }
        public virtual string ONDATA { get; set; }
    }
}
