using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Brivenex.QDF.IDAL;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// The members' expanded fields (custom fields of the module MODULE) for Settings/MemberExpand (SettingsController.CheckInConfig):
    /// list, save, delete and the field to edit, each answered as the site's JSON result with the caller's
    /// parse handlers. Not a controller of its own: the settings action creates it.
    /// </summary>
    public class MemberExpandConfigController
    {
        /// <summary>The module the members' fields are kept under (chosen here: no file names it).</summary>
        public const string MODULE = "Member";

        public delegate void ParsePropEventHandler(object sender, ParsePropEventArgs args);
        public delegate void ParseEntityEventHandler(object sender, ParseEntityEventArgs args);
        public event ParsePropEventHandler ParseProp;
        public event ParseEntityEventHandler ParseEntity;

        /// <summary>A posted field: the field as the default view posts it.</summary>
        public class PostModel
        {
            public ExpandoFields DefaultView { get; set; }
        }

        private readonly IRepository repository;

        public MemberExpandConfigController(IRepository repository)
        {
            this.repository = repository;
        }

        /// <summary>The module's fields outside the recycle bin, by tab and order.</summary>
        public JsonResult LoadExpandedFields()
        {
            return Answer(true, repository.Queryable<ExpandoFields>().Where(f => f.Module == MODULE && f.InRecycleBin == false)
                .OrderBy(f => f.Tab).ThenBy(f => f.Order).ToList());
        }

        /// <summary>Saves the posted field in the module (a new one under a name no other field holds).</summary>
        public JsonResult ExpandedFieldRemoteExecute(PostModel model)
        {
            var field = model == null ? null : model.DefaultView;
            if (field == null)
                return Answer(false, null);
            field.Module = MODULE;
            if (field.Id > 0)
                repository.Update(field);
            else
                field.Rename("Name", MELVABEXAppContext.GetQueryFactory());
            return Answer(true, new Dictionary<string, object> { { "DefaultView", field } });
        }

        /// <summary>Moves the fields of the posted id list (JSON) to the recycle bin.</summary>
        public JsonResult BatchDelete(string data)
        {
            var ids = JsonConvert.DeserializeObject<List<long>>(data ?? "[]") ?? new List<long>();
            foreach (var field in repository.Queryable<ExpandoFields>().Where(f => f.Module == MODULE).ToList().Where(f => ids.Contains(f.Id)))
            {
                field.InRecycleBin = true;
                repository.Update(field);
            }
            return Answer(true, ids);
        }

        /// <summary>The field to edit.</summary>
        public JsonResult EditRemoteExecute(ExpandoFields field)
        {
            return Answer(field != null, field);
        }

        private JsonResult Answer(bool result, object data)
        {
            var ret = new SysActionResult { Result = result, Data = data };
            if (ParseProp != null) ret.OnParseProp += (s, a) => ParseProp(s, a);
            if (ParseEntity != null) ret.OnParseEntity += (s, a) => ParseEntity(s, a);
            return new SysJsonResult { Ret = ret };
        }

        /// <summary>A JsonResult written by the site's JSON result.</summary>
        private class SysJsonResult : JsonResult
        {
            public SysActionResult Ret;

            public override void ExecuteResult(ControllerContext context)
            {
                Ret.ExecuteResult(context);
            }
        }
    }
}
