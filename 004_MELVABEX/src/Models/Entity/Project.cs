namespace MELVABEX.Models.Entity
{
    /// <summary>Income or expense project (收支项目); Type 0 expense, 1 income; Parents lists the ids from the root.</summary>
    public class Project : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual int? Type { get; set; }
        public virtual long? Parent { get; set; }
        public virtual string Parents { get; set; }
        public virtual bool? Hide { get; set; }
        public virtual Project ParentProject { get; set; }
    }
}
