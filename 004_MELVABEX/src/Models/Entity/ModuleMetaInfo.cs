namespace MELVABEX.Models.Entity
{
    /// <summary>
    /// Metadata of a module, as the start's SQL names it (MELVABEXAppContext.UpdateData alters its
    /// ModuleCode column; sqlscript/module_metadata.sql fills it). Mapped so that the schema update
    /// creates the table before that SQL runs.
    /// </summary>
    public class ModuleMetaInfo
    {
        public virtual long Id { get; set; }
        public virtual string ModuleCode { get; set; }
    }
}
