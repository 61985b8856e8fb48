// A user linked to a company (ToolsController.CorrespondenceImport's RESERVEDDep).
namespace MELVABEX.Models.Entity
{
    public class SUserCompanyItem : Basic<long>
    {
        public virtual Company Company { get; set; }
        public virtual User SUser { get; set; }
    }
}
