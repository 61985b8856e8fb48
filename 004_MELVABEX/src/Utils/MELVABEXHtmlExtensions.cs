/*
 * Turns one ExpandoFields description into an HTML fragment for a form field. Inner fields
 * contribute their stored Html. Otherwise the Type string picks an index from a lookup table, and
 * a switch writes the matching markup. Every generated control calls UpdateValue(this) on the
 * script object named by objRoot, so the page must define that object.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Collections.Generic;
using MELVABEX.Models.Entity;
using Brivenex.QDF.LinqToHqlProvider;
using System.Text;
namespace MELVABEX.Utils
{
    /// <summary>
    /// MELVABEX.UtilS
    /// </summary>
    public static class MELVABEXHtmlExtensions
    {
        /// <param name="htmlHelper"></param>
        /// <param name="model"></param>
        /// <param name="objRoot"></param>
        public static MvcHtmlString BuildControl(this HtmlHelper htmlHelper, ExpandoFields model, string objRoot = "expando")
        {
            StringBuilder sbInfo = new StringBuilder(30);
            if (model.IsInner)
            {
                // Inner fields are appended as stored, with no encoding and no type lookup.
                sbInfo.Append(model.Html);
            }
            else
            {
                // The as-cast leaves type null when Type is not a string, and then only the
                // required marker can be produced.
                string type = model.Type as string;
                // Name and root are attribute-encoded once here and reused in every id, name and
                // handler below.
                string name = HttpUtility.HtmlAttributeEncode(model.Name);
                string root = HttpUtility.HtmlAttributeEncode(objRoot);
                if (type != null)
                {
                    // The table is rebuilt on each call and matches Type case-sensitively. Both
                    // "select" and "attachment" map to 9, so both render the select list.
                    Dictionary<string, int> controlDic = new Dictionary<string, int>(10)
                    {
                        {"readonly",0},
                        {"text",1},
                        {"checkbox",2},
                        {"datetime",3},
                        {"select",9},
                        {"textarea",5},
                        {"richtext",6},
                        {"image",7},
                        {"number",8},
                        {"attachment",9}
                    };

                    int controlIndex;
                    if (controlDic.TryGetValue(type, out controlIndex) == false)
                    {
                        // Unknown type strings get -1 and fall to the default branch, which
                        // renders no control. For example, "Text" finds no key, so the output is
                        // at most the asterisk.
                        controlIndex = -1;
                    }

                    switch (controlIndex)
                    {
                        case 0:
                            sbInfo.AppendFormat("<textarea  id=\"txt_{0}\" name=\"{0}\" onchange=\"{1}.UpdateValue(this);\"></textarea>", name, root);
                            break;
                        case 1:
                            // Example: Type "text" maps to 1, so a field named age renders an
                            // easyui textbox with id txt_age and name age.
                            sbInfo.AppendFormat("<input class=\"easyui-textbox\" name=\"{0}\" id=\"txt_{0}\" onchange=\"{1}.UpdateValue(this);\">", name, root);
                            break;
                        case 2:
                            // The tabindex depends only on IsSignalLine.
                            int tabIndex = model.IsSignalLine ? 763 : 380;
                            sbInfo.AppendFormat("<input name=\"{0}\" id=\"chx_{0}\" type=\"checkbox\" tabindex=\"{2}\" onclick=\"{1}.UpdateValue(this);\"/>", name, root, tabIndex);
                            break;
                        case 3:
                            sbInfo.AppendFormat("<input class=\"Wdate\"   id=\"txt_{0}\" name=\"{0}\" type=\"text\" onchange=\"{1}.UpdateValue(this);\" />", name, root);
                            break;
                        case 4:
                            sbInfo.AppendFormat("<input class=\"easyui-combobox\" id=\"sel_{0}\" name=\"{0}\" editable=\"false\" panelHeight=\"auto\" onchange=\"{1}.UpdateValue(this);\">", name, root);
                            break;
                        case 5:
                            sbInfo.AppendFormat("<textarea  id=\"txt_{0}\" name=\"{0}\" onchange=\"{1}.UpdateValue(this);\"></textarea>", name, root);
                            break;
                        case 6:
                            // DefaultVal becomes the script element's body, which is why root
                            // moves to the third format argument here.
                            sbInfo.AppendFormat("<script id=\"editor_{0}\" type=\"text/plain\" name=\"{0}\" onchange=\"{2}.UpdateValue(this)\"  style=\"width:600px;height:100px;\">{1}</script>", name, model.DefaultVal, root);
                            break;
                        case 7:
                            if (model.Options != null)
                            {
                                // i counts only the options actually rendered, so ids stay
                                // consecutive (rdo_name_1, rdo_name_2, ...) even when entries with
                                // empty keys are skipped.
                                int i = 0;
                                foreach (KeyValuePair<string, string> kv in model.Options)
                                {
                                    if (string.IsNullOrEmpty(kv.Key))
                                    {
                                        continue;
                                    }
                                    i++;
                                    // The key becomes the input value. The label shows the
                                    // option's text, or the key when that text is empty.
                                    sbInfo.AppendFormat("<input name=\"{0}\" id=\"rdo_{0}_{1}\" type=\"radio\" value=\"{2}\" onclick=\"{4}.UpdateValue(this);\"/><label for=\"rdo_{0}_{1}\">{3}</label>", name, i, HttpUtility.HtmlAttributeEncode(kv.Key), HttpUtility.HtmlEncode(!string.IsNullOrEmpty(kv.Value) ? kv.Value : kv.Key), root);
                                }
                            }
                            break;
                        case 8:
                            if (model.Options != null)
                            {
                                int i = 0;
                                foreach (KeyValuePair<string, string> kv in model.Options)
                                {
                                    if (string.IsNullOrEmpty(kv.Key))
                                    {
                                        continue;
                                    }
                                    i++;
                                    // Same as the radio branch, but with checkbox inputs and chx_
                                    // ids, so several options can be checked at once.
                                    sbInfo.AppendFormat("<input name=\"{0}\" id=\"chx_{0}_{1}\" type=\"checkbox\" value=\"{2}\" onclick=\"{4}.UpdateValue(this);\"/><label for=\"chx_{0}_{1}\">{3}</label>", name, i, HttpUtility.HtmlAttributeEncode(kv.Key), HttpUtility.HtmlEncode(!string.IsNullOrEmpty(kv.Value) ? kv.Value : kv.Key), root);
                                }
                            }
                            break;
                        case 9:
                            // Options go between the opening and closing tags. Unlike the radio
                            // and checkbox branches, entries with empty keys are kept, and a null
                            // Options list still yields an empty select.
                            sbInfo.AppendFormat("<select id=\"sel_{0}\" class=\"easyui-combobox\" name=\"{0}\"  editable=\"false\" panelHeight=\"auto\" onchange=\"{1}.UpdateValue(this);\">", name, root);
                            if (model.Options != null)
                            {
                                foreach (KeyValuePair<string, string> kv in model.Options)
                                {
                                    sbInfo.AppendFormat("<option value=\"{0}\" >{1}</option>", HttpUtility.HtmlAttributeEncode(kv.Key), HttpUtility.HtmlEncode(kv.Value));
                                }
                            }
                            sbInfo.Append("</select>");
                            break;
                        default:
                            break;
                    }
                }
            }

            // The marker follows whatever was written, including inner fields and unknown types.
            if (model.IsRequire)
            {
                sbInfo.Append("<span style='color:Red;'>*</span>");
            }
            return new MvcHtmlString(sbInfo.ToString());
        }
    }
}
