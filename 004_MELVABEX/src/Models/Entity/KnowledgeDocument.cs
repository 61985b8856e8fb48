using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A document of the knowledge base, filed under a knowledge category, with its review state (KnowledgeController.FormJson).</summary>
    public class KnowledgeDocument : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual KnowledgeCategory Parent { get; set; }
        /// <summary>Accepted into the knowledge base.</summary>
        public virtual bool? IsAccept { get; set; }
        public virtual bool? ToBeAudit { get; set; }
        public virtual bool? IsRepealed { get; set; }
        public virtual DateTime? UseTime { get; set; }
        public virtual User Creator { get; set; }
        public virtual User Reviewer { get; set; }
        public virtual User Acceptor { get; set; }
    }
}
