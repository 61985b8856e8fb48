namespace MELVABEX.Utils
{
    /// <summary>
    /// The signed-in member's rights written into a reply beside its data, so the client can show or hide
    /// actions (ProductController.CategorySublist, GetSubIds).
    /// </summary>
    public static class SysActionResultAuth
    {
        /// <summary>Writes DataAuth: whether the member holds the module and the resource for the given data.</summary>
        public static void SetDataAuth(this SysActionResult ret, long moduleId, long resourceId, long data)
        {
            var member = MELVABEXSessionManager.Identity();
            ret.RegCustomAction("DataAuth", member != null && member.HasAuthorize(moduleId, 0, AuthCheckBehavior.Return) && member.HasAuthorize(resourceId, data, AuthCheckBehavior.Return));
        }

        /// <summary>Writes InfoAuth: whether the member holds the module and the resource.</summary>
        public static void SetInfoAuth(this SysActionResult ret, long moduleId, long resourceId)
        {
            var member = MELVABEXSessionManager.Identity();
            ret.RegCustomAction("InfoAuth", member != null && member.HasAuthorize(moduleId, 0, AuthCheckBehavior.Return) && member.HasAuthorize(resourceId, 0, AuthCheckBehavior.Return));
        }
    }
}
