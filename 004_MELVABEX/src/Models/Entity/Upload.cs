using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>An uploaded file that a document's attachment (DocAttachRel) names; the code reads no member of its own.</summary>
    public class Upload : Basic<long>
    {
    }
}
