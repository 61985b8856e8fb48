using System.Text.RegularExpressions;

namespace MELVABEX.Utils
{
    /// <summary>Text helpers the news push (OfficeController.ArticlesAdd) calls on an article's summary.</summary>
    public static class StringHelper
    {
        /// <summary>True for null or empty text.</summary>
        public static bool IsNull(this string text)
        {
            return string.IsNullOrEmpty(text);
        }

        /// <summary>The text without its HTML tags and with entities such as &amp;nbsp; decoded.</summary>
        public static string RemoveHtml(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return "";
            }
            return System.Web.HttpUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", "")).Trim();
        }

        /// <summary>The first length characters of text followed by tail when text is longer, else text itself.</summary>
        public static string CutString(string text, int length, string tail)
        {
            if (text == null || text.Length <= length)
            {
                return text;
            }
            return text.Substring(0, length) + tail;
        }

        /// <summary>A department id's form in a department path (ProductController.ProductMaintenance): no file gives it, so it answers the program's error.</summary>
        public static string QZ(string id)
        {
            throw new System.NotSupportedException();
        }
    }
}
