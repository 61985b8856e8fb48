// A file put on record (ToolsController.CorrespondenceImport's RESERVED): its archive code, company and download.
namespace MELVABEX.Models.Entity
{
    public class Mail : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual SubjectCompany Client { get; set; }
        public virtual string Code { get; set; }
        public virtual int Binder { get; set; }
        public virtual bool State { get; set; }
        public virtual bool FlagFinish { get; set; }
        public virtual string EnterpriseCode { get; set; }
        public virtual string FilePageNum { get; set; }
        public virtual string DownloadUrl { get; set; }
        public virtual string DocumentNumber { get; set; }
        public virtual string PhotoNumber { get; set; }
        public virtual string Remark { get; set; }
    }
}
