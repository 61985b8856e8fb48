using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>An assessment effect (ToolsController.TemplateCategoryApi): the users it concerns, as semicolon-separated ids, and one user's id.</summary>
    public class AssEffect : Basic<long>
    {
        public virtual string uids { get; set; }
        public virtual string uid { get; set; }
    }
}
