using System;
using MELVABEX.Models.Entity;

namespace MELVABEX.Utils
{
    /// <summary>The short key of a record for links: the 22-character URL-safe text of a Guid made from its id.</summary>
    public static class EntityShortGuid
    {
        public static string ShortGuid(this Basic<long> entity)
        {
            var bytes = new byte[16];
            BitConverter.GetBytes(entity.Id).CopyTo(bytes, 0);
            return Convert.ToBase64String(new Guid(bytes).ToByteArray()).Substring(0, 22).Replace('/', '_').Replace('+', '-');
        }
    }
}
