// A product application of a company (ToolsController.CorrespondenceImport's RESERVED).
namespace MELVABEX.Models.Entity
{
    public class Applyproduct : Basic<long>
    {
        public virtual int Type { get; set; }
        public virtual string Remark { get; set; }
        public virtual SubjectCompany Client { get; set; }
    }
}
