// A received mail file and the archive code it is filed under (MailReceiptFileHelper.Items).
namespace MELVABEX.Models.Entity
{
    public class MailReceiptFile : Basic<long>
    {
        public virtual string FileName { get; set; }
        public virtual string ManCode { get; set; }
    }
}
