using System.Text;

namespace MELVABEX.Utility
{
    public static partial class GetFirstChineseSpell
    {
        // GB2312 codes where each initial's run of first-level characters starts, A to Z; no
        // syllable starts with I, U or V, so those repeat the next start and never match.
        private static readonly int[] areaCodes = { 45217, 45253, 45761, 46318, 46826, 47010, 47297, 47614, 48119, 48119, 49062, 49324, 49896, 50371, 50614, 50622, 50906, 51387, 51446, 52218, 52698, 52698, 52698, 52980, 53689, 54481 };
        private const int areaEnd = 55290;

        /// <summary>
        /// 获取汉字的拼音首字母（按第一个字的GB2312编码）；非一级汉字原样返回
        /// </summary>
        public static string getSpell2(string cnChar)
        {
            if (string.IsNullOrEmpty(cnChar))
            {
                return cnChar;
            }
            byte[] bytes = Encoding.GetEncoding("gb2312").GetBytes(cnChar.Substring(0, 1));
            if (bytes.Length == 2)
            {
                int code = (bytes[0] << 8) + bytes[1];
                for (int i = 0; i < areaCodes.Length; i++)
                {
                    int max = i + 1 < areaCodes.Length ? areaCodes[i + 1] : areaEnd;
                    if (areaCodes[i] <= code && code < max)
                    {
                        return ((char)('A' + i)).ToString();
                    }
                }
            }
            return cnChar;
        }
    }
}
