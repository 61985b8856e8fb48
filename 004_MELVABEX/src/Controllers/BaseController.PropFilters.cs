/*
 * Builds callbacks that shape how SysActionResult parses properties, plus a bulk update routine.
 * OnParseApplyDict adds a text entry for each listed id property, while the effective-prop filters
 * set Handled on every property outside a whitelist; the Action variants attach such a handler to
 * OnParseProp. setArea fills spelling letters for areas and reassigns dictionary entries, saving
 * each changed item through the repository.
 */
using System;
using System.Web.Mvc;
using System.Collections.Generic;
using System.Linq;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.IDAL;
using MELVABEX.Utility;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers {
    public partial class BaseController : Controller {
        protected EventHandler<ParsePropEventArgs> OnParseApplyDict(List<DictionaryData> dicts, List<string> PropNames) {
            return (sender, args) => {
                // Only properties named in PropNames get an extra entry; all others pass through
                // untouched.
                if (PropNames.IndexOf(args.PropName) == -1)
                    return;
                string txt = "";
                string name = args.PropName;
                if (name.EndsWith(","))
                    name = name.Substring(0, name.Length - 2);
                // The added key carries a trailing comma, so a property "TypeId" gains a sibling
                // key "TypeId," holding its text.
                name += ",";
                if (args.Val != null) {
                    string val = args.Val.ToString();
                    long id;
                    // Empty, non-numeric or unmatched values leave txt empty, so the key is still
                    // added with "".
                    if (val != "" && long.TryParse(val, out id)) {
                        DictionaryData dict = dicts.Find(m => m.Id == id);
                        if (dict != null)
                            txt = dict.Data;
                    }
                }
                args.JObject.Add(name, (JToken)txt);
            };
        }
        protected Action<SysActionResult> ParseIgnoreProps(string propsStr, string otherPropsStr) {
            return ret => {
                ret.OnParseProp += OnParseIgnoreProp(propsStr, otherPropsStr);
            };
        }
        protected EventHandler<ParsePropEventArgs> OnParseEffectiveProp(string propsStr, string otherPropsStr) {
            // Split happens once when the handler is built; names must match exactly, since "a, b"
            // yields " b".
            List<string> props = propsStr.Split(',').ToList();
            return (sender, args) => {
                if (!props.Contains(args.PropName)) {
                    args.Handled = true;
                }
            };
        }
        protected Action<SysActionResult> ParseEffectiveProps(string[] props) {
            return ret => {
                ret.OnParseProp += (sender, args) => {
                    if (!props.Contains(args.PropName)) {
                        args.Handled = true;
                    }
                };
            };
        }
        protected void setArea(ITranRepository repository, List<Area> areas, List<DictionaryData> dicts) {
            areas.ForEach(m => {
                if (!string.IsNullOrEmpty(m.Data)) {
                    m.Letter = GetFirstChineseSpell.GetAll(m.Data);
                    m.FirstLetter = m.Letter.Substring(0, 1);
                    repository.Save(m, null, "");
                }
            });
            dicts.ForEach(m => {
                if (!string.IsNullOrEmpty(m.Data)) {
                    // Every dictionary item with data is assigned the same DictionaryId before
                    // saving; items without data are skipped.
                    m.DictionaryId = 100120L;
                    repository.Save(m, null, "");
                }
            });
        }
    }
}
