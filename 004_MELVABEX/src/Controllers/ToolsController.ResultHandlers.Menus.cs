namespace MELVABEX.Controllers
{
    using MELVABEX.Models.Entity;
    using MELVABEX.Utils;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// The property handler `PrepareMenus` attaches (ToolsController.ResultHandlers), which no piece held: as its
    /// backup `BackUpPrepareMenus` (OnParseUser("Password")) and the sibling handlers do, a user
    /// under "Password" is written as its Id and Name and nothing more.
    /// </summary>
    public partial class ToolsController
    {
        private static void OnParseMenuProp(object sender, ParsePropEventArgs args)
        {
            var user = args.Val as User;
            if (args.Handled || user == null || args.PropName != "Password")
                return;
            args.Handled = true;
            args.JObject[args.PropName] = new JObject(new JProperty("Id", user.Id), new JProperty("Name", user.FullName));
        }
    }
}
