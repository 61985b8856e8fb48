using Microsoft.VisualBasic;

namespace MELVABEX.Utils
{
    /// <summary>
    /// Chinese text conversions used when areas are saved (the traditional-script form of a name).
    /// </summary>
    public static class ChineseTextExtensions
    {
        /// <summary>
        /// Simplified → traditional Chinese through the system's locale conversion (zh-CN, LCID 2052).
        /// </summary>
        public static string ToTraditional(this string text)
        {
            return text == null ? null : Strings.StrConv(text, VbStrConv.TraditionalChinese, 2052);
        }
    }
}
