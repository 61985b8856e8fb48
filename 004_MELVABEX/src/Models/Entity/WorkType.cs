namespace MELVABEX.Models.Entity
{
    /// <summary>A work type, listed by ToolsController.BulkImports's WorkType_list (no file names a field).</summary>
    public class WorkType : Basic<long>
    {
    }
}
