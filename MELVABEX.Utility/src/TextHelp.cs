/*
 * Static text utilities: random integers drawn from one shared Random seeded from the current
 * time, uppercase GUID strings, truncation with a suffix, HTML tag stripping with entity decoding,
 * and MD5 hex digests. The methods do not depend on each other. Only the three Random overloads
 * share state, the static rnd field, so every call to any of them advances the same sequence.
 */
using System;
using System.Text.RegularExpressions;

namespace MELVABEX.Utility
{
    /// <summary>
    /// 字符串帮助类
    /// </summary>
    public class TextHelp
    {
        /// <summary>
        /// 随机数
        /// </summary>
        private static Random rnd = new Random(DateTime.Now.Hour * DateTime.Now.Minute + DateTime.Now.Second * DateTime.Now.Millisecond);

        #region 产生随机数

        /// <summary>
        /// 产生一个随机数
        /// </summary>
        /// <returns></returns>
        public static int Random()
        {
            // Returns a non-negative integer below int.MaxValue.
            return rnd.Next();
        }

        /// <summary>
        /// 产生一个小于指定最大值得整数
        /// </summary>
        /// <param name="maxValue"></param>
        /// <returns></returns>
        public static int Random(int maxValue)
        {
            // The upper bound is exclusive, so Random(10) yields 0 through 9. A negative maxValue
            // throws ArgumentOutOfRangeException.
            return rnd.Next(maxValue);
        }

        /// <summary>
        /// 产生一个范围得数
        /// </summary>
        /// <param name="minValue"></param>
        /// <param name="maxValue"></param>
        /// <returns></returns>
        public static int Random(int minValue, int maxValue)
        {
            // minValue is inclusive and maxValue exclusive. Equal bounds return minValue, and
            // minValue greater than maxValue throws.
            return rnd.Next(minValue, maxValue);
        }

        #endregion

        #region 生成GUID

        /// <summary>
        /// 生成GUID字符串
        /// </summary>
        /// <returns></returns>
        public static string GetGuidStr()
        {
            // The default GUID format is 36 characters, 32 hex digits plus four hyphens, here
            // uppercased.
            return Guid.NewGuid().ToString().ToUpper();
        }

        #endregion

        #region 获取一段字符得部分字符串

        /// <summary>
        /// 获取一段字符得部分字符串
        /// 返回值由2部分组成:字符串加结束后缀
        /// <param name="s">字符串</param>
        /// <param name="length">字符串的长度</param>
        /// <param name="endWith">结束后缀</param>
        /// <returns></returns>
        public static string GetSubStr(string s, int length, string endWith = "...")
        {
            // Both null and empty input come back as "", never null.
            if (String.IsNullOrEmpty(s))
                return "";
            // For example, "abcdef" with length 3 gives "abc...". When the length equals or
            // exceeds s.Length, s is returned unchanged with no suffix.
            if (s.Length > length)
                s = s.Substring(0, length) + endWith;
            return s;
        }

        #endregion 

        #region 清除HTML标记

        /// <summary>  
        /// 清除HTML标记  
        /// </summary>  
        /// <param name="HTML">HTML文本</param>  
        /// <returns>已去掉标记的文本</returns>  
        public static string ClearHTMLTags(string HTML)
        {
            // Unlike GetSubStr, null is returned as null here.
            if (String.IsNullOrEmpty(HTML))
                return HTML;

            // Order matters. Script blocks go first, contents included, because the generic tag
            // pattern would strip only the tags and leave the script body as text. Singleline lets
            // the script pattern span line breaks.
            Regex[] myRegexArr = new Regex[] { 
                new Regex(@"<script[^>]*?>.*?</script>",RegexOptions.IgnoreCase   |   RegexOptions.Singleline), 
                new Regex(@"<(.[^>]*)>",RegexOptions.IgnoreCase   |   RegexOptions.Multiline), 
                new Regex("([\r][\n])+",RegexOptions.IgnoreCase   |   RegexOptions.Multiline), 
                new Regex(@"&(quot|#34);",RegexOptions.IgnoreCase   |   RegexOptions.Multiline), 
                new Regex(@"&(amp|#38);",RegexOptions.IgnoreCase   |   RegexOptions.Multiline), 
                new Regex(@"&(lt|#60);",RegexOptions.IgnoreCase   |   RegexOptions.Multiline), 
                new Regex(@"&(gt|#62);",RegexOptions.IgnoreCase   |   RegexOptions.Multiline), 
                new Regex(@"&(nbsp|#160);",RegexOptions.IgnoreCase   |   RegexOptions.Multiline), 
                new Regex(@"&(iexcl|#161);",RegexOptions.IgnoreCase   |   RegexOptions.Multiline), 
                new Regex(@"&(cent|#162);",RegexOptions.IgnoreCase   |   RegexOptions.Multiline), 
                new Regex(@"&(pound|#163);",RegexOptions.IgnoreCase   |   RegexOptions.Multiline), 
                new Regex(@"&(copy|#169);",RegexOptions.IgnoreCase   |   RegexOptions.Multiline), 
                new Regex(@"&#(\d+);",RegexOptions.IgnoreCase   |   RegexOptions.Multiline) };

            // Replacements pair with the patterns by index. Named and numeric entities map to the
            // character with that code, e.g. &#169; becomes \xa9. The final empty string removes
            // any numeric entity not matched earlier.
            string[] myStrArr = new string[] { "", "", "", "\"", "&", "<", ">", " ", "\xa1", "\xa2", "\xa3", "\xa9", "" };
            for (int i = 0; i < myRegexArr.Length; i++)
            {
                // Each pattern runs on the output of the previous one.
                HTML = myRegexArr[i].Replace(HTML, myStrArr[i]);
            }

            return HTML;
        }

        #endregion

        #region 数据加密

        /// <summary>
        /// MD5加密方法
        /// </summary>
        /// <param name="str">加密字符串</param>
        /// <returns>md5数据加密后的字符串</returns>
        public static string Md5(string str)
        {
            System.Security.Cryptography.HashAlgorithm md5 = System.Security.Cryptography.HashAlgorithm.Create("MD5");
            // A null str throws in GetBytes.
            byte[] _str = System.Text.Encoding.UTF8.GetBytes(str);
            byte[] _str1 = md5.ComputeHash(_str);
            // BitConverter gives uppercase hex pairs joined by hyphens. Removing the hyphens
            // leaves 32 hex characters for the 16-byte digest.
            return System.BitConverter.ToString(_str1).Replace("-", "");
        }
        #endregion
    }
}
