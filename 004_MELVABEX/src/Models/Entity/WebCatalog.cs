namespace MELVABEX.Models.Entity
{
    public class WebCatalog : Basic<long>
    {
        public virtual User CreateUser { get; set; }
        public virtual User UpdateUser { get; set; }
        public virtual int? DownloadCount { get; set; }
        public virtual string Age { get; set; }
        public virtual string Size { get; set; }
    }
}
