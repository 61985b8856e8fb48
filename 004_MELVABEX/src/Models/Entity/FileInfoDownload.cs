namespace MELVABEX.Models.Entity
{
    /// <summary>How often a knowledge-base file was downloaded.</summary>
    public class FileInfoDownload : Basic<long>
    {
        public virtual long FileInfoId { get; set; }
        public virtual KnowledgeFileInfo FileInfo { get; set; }
        public virtual int Count { get; set; }
    }
}
