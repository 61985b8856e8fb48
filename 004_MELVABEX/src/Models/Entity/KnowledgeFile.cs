namespace MELVABEX.Models.Entity
{
    /// <summary>A stored file record that KnowledgeController.HomeAndNodes's category delete removes with the category's files (its File).</summary>
    public class KnowledgeFile : Basic<long>
    {
        public virtual string Name { get; set; }
    }
}
