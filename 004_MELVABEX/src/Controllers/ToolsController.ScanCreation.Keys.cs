using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// The keys and the parse-event accessors OnSerializeProperty (ToolsController.ScanCreation.cs) uses: its
    /// args are a property-parse event (ParsePropEventArgs); a template's category is written under
    /// "cat" as {id, name}, as APIListMessageTmplCategory (ToolsController.TemplateCategoryApi.cs) writes it.
    /// </summary>
    public partial class ToolsController
    {
        private const string CategoryKey = "cat";
        private const string CategoryIdKey = "id";
        private const string CategoryNameKey = "name";
        private const string IgnoredKey = "raw";

        private static string GetPropertyName(object args)
        {
            return ((ParsePropEventArgs)args).PropName;
        }

        private static object GetPropertyValue(object args)
        {
            return ((ParsePropEventArgs)args).Val;
        }

        private static JObject GetJsonObject(object args)
        {
            return ((ParsePropEventArgs)args).JObject;
        }

        private static void SetHandled(object args, bool handled)
        {
            ((ParsePropEventArgs)args).Handled = handled;
        }

        private static string GetCategoryName(MessageTmplCategory category)
        {
            return category.Name;
        }
    }
}
