/*
 * Character-level helpers for scanning resume text: they classify single characters, strip spaces,
 * look past spaces for an expected character, take the run of Chinese characters after a keyword,
 * and find a date near a position. Date finding is a three-step chain. GetDateOnBack tries each
 * start position in a window. GetCharListForDate turns the text at that position into a list of
 * digits with '&' marking each date separator. GetDate splits that list at the '&' marks into
 * year, month and day and checks the values. GetBackChinaWordByFindWord searches FullText but
 * reads FullChars at the same index, so both must hold the same characters.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MELVABEX.Utility.ResumeTextAnalyse.Design
{
    /// <summary>
    /// 字符处理工具
    /// </summary>
    public static class UtilChar
    {
        /// <summary>
        /// Returns the first run of Chinese characters after the first occurrence of findWord.
        /// Non-Chinese characters before that run are skipped, and the first non-Chinese character
        /// after it ends the run. Example: for "姓名: 张三 男" and "姓名", the ':' and the space are
        /// skipped, 张三 is collected, and the next space stops the scan, giving "张三".
        /// </summary>
        public static string GetBackChinaWordByFindWord(string FullText, char[] FullChars, string findWord)
        {
            int findIndex = FullText.IndexOf(findWord);
            // If findWord is absent, IndexOf gives -1 and the method returns null.
            if (findIndex < 0)
            {
                return null;
            }
            int char1Index = findIndex + findWord.Length;
            bool nextIsChina = false;
            List<char> wordChars = new List<char>();
            for (int i = char1Index; i < FullChars.Length; i++)
            {
                char c = FullChars[i];

                if (IsChineseChar(c))
                {
                    wordChars.Add(c);
                    nextIsChina = true;
                }
                else
                {
                    // Only a non-Chinese character that follows collected characters ends the
                    // word; earlier ones, such as a colon after the keyword, are skipped.
                    if (nextIsChina)
                    {
                        break;
                    }
                }
            }
            // Null is returned when no Chinese character follows the keyword at all.
            if (wordChars.Count == 0)
            {
                return null;
            }
            return new string(wordChars.ToArray());
        }

        public static bool IsNumber(this char c)
        {
            if (('0' <= c) && (c <= '9'))
            {
                return true;
            }
            return false;
        }

        public static bool IsChineseChar(this char c)
        {
            // Only characters from U+4E00 to U+9FBB count as Chinese here, so Chinese punctuation
            // such as '，' returns false.
            if (('\u4e00' <= c) && (c <= '\u9fbb'))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Besides whitespace and line breaks, '|' also counts as a word separator here.
        /// </summary>
        public static bool IsWordSeparateChar(char c)
        {
            if (c == ' ')
            {
                return true;
            }
            if (c == '\t')
            {
                return true;
            }
            if (c == '\n')
            {
                return true;
            }
            if (c == '|')
            {
                return true;
            }
            if (c == '\r')
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only space and tab count, not '\r' or '\n', so callers that strip space characters keep
        /// line breaks.
        /// </summary>
        public static bool IsSpaceChar(this char c)
        {
            if (c == ' ')
            {
                return true;
            }
            if (c == '\t')
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only ASCII letters count; full-width and accented letters return false.
        /// </summary>
        public static bool IsAbc(char c)
        {
            if (!('a' <= c && c <= 'z'))
            {
                if (!('A' <= c && c <= 'Z'))
                {
                    return false;
                }
            }
            return true;
        }

        public static bool IsNewLineChar(this char c)
        {
            return c == '\r' || c == '\n';
        }

        /// <summary>
        /// 清除所有空格符，包括\t和空格
        /// </summary>
        /// <param name="chars"></param>
        /// <returns></returns>
        public static char[] ClearupSpaceChar(this char[] chars)
        {
            // A new array is built, so the input array is not changed.
            List<char> wordList = new List<char>();
            char[] wordSeperatorFilterChars = chars;

            for (int i = 0; i < wordSeperatorFilterChars.Length; i++)
            {
                char c = wordSeperatorFilterChars[i];
                if (!IsSpaceChar(c))
                {
                    wordList.Add(c);
                }
            }

            return wordList.ToArray();
        }

        /// <summary>
        /// 找到下一个非空格的，如果字符与findChar相同则返回index，否则返回-1
        /// </summary>
        /// <param name="chars"></param>
        /// <param name="findIndex"></param>
        /// <param name="findChar"></param>
        /// <returns></returns>
        public static int IndexNextCharIgnoreSpaceChar(char[] chars, int findIndex, char findChar)
        {
            // Only the first non-space character from findIndex is checked, and a different
            // character there gives -1 even if findChar comes later. Example: " :x" with findIndex
            // 0 and ':' gives 1. A findIndex at or past the end also gives -1.
            for (int i = findIndex; i < chars.Length; i++)
            {
                char nextC = chars[i];
                if (IsSpaceChar(nextC))
                {
                    continue;
                }
                if (nextC == findChar)
                {
                    return i;
                }
                return -1;
            }
            return -1;
        }

        /// <summary>
        /// 合并临近的日期字符，因为有的日期格式是2003年6月5日这种，所以需要合并
        /// 如果有返回则返回找到的第一个日期，否则返回null
        /// </summary>
        /// <param name="FullChars"></param>
        /// <param name="position"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static DateTime? GetDateOnBack(char[] FullChars, int position, int length)
        {
            // The window is [position, position + length), clipped to the array. The loop stops at
            // the first start that gives a candidate list and returns GetDate's result even when
            // that is null, so later starts are not tried.
            for (int startPosition = position; startPosition < FullChars.Length && startPosition < position + length; startPosition++)
            {
                List<char> returnList = GetCharListForDate(FullChars, startPosition);
                if (returnList != null)
                {
                    DateTime? date = GetDate(returnList);
                    return date;
                }
            }
            return null;
        }

        /// <summary>
        /// Spaces are skipped. The first other character must be a digit, or null is returned.
        /// Digits are copied, and each of 年, 月, 日, '-' and '/' becomes '&amp;'. The scan stops at
        /// the first other character once digits have been seen, at two separators in a row, or at
        /// the third separator.
        /// </summary>
        static List<char> GetCharListForDate(object FullChars, int i)
        {
            List<char> returnList = new List<char>();
            int deepCount = 0;
            int anyCount = 0;
            bool hasDigit = false;
            for (int i2 = i; i2 < ((char[])FullChars).Length; i2++)
            {
                char c = ((char[])FullChars)[i2];

                if (IsSpaceChar(c))
                {
                    continue;
                }

                bool isDateSeerateChar = (c == '年' || c == '月' || c == '日'
                    || c == '-' || c == '/');
                if (!isDateSeerateChar && !IsNumber(c))
                {
                    if (hasDigit)
                    {
                        break;
                    }
                    else
                    {
                        return null;
                    }
                }
                // This catches a separator seen before any digit, which the check above lets
                // through.
                if (!IsNumber(c) && !hasDigit)
                {
                    return null;
                }

                hasDigit = true;
                if (IsNumber(c))
                {
                    returnList.Add(c);
                    deepCount = 0;
                }
                else if (hasDigit)
                {
                    returnList.Add('&');
                    deepCount++;
                    anyCount++;
                }

                // Example: "2003年6月5日" gives 2,0,0,3,&,6,&,5,&, and the third '&' stops the scan
                // with nine entries.
                if (deepCount >= 2 || anyCount >= 3)
                {
                    break;
                }
            }
            // A candidate needs one to three separators, so a bare number such as "2003" is
            // rejected.
            if (anyCount < 1 || 3 < anyCount)
            {
                return null;
            }
            // At least six entries are needed: "2003-6" (2003&6) passes, but "6月5日" (6&5&) has
            // four and is rejected.
            if (returnList.Count <= 5)
            {
                return null;
            }
            return returnList;
        }

        /// <summary>
        /// 分析日期字符串
        /// 日期字符串可以是如下几种情况：
        /// 年00月00日
        /// 年00月
        /// 年
        /// 00月00日
        /// 00月
        /// 00日
        /// 00/00/00
        /// 00/00
        /// 00-00-00
        /// 00-00
        /// 如果返回空，则表示非法的日期格式
        /// </summary>
        /// <param name="charList"></param>
        /// <returns></returns>
        static DateTime? GetDate(List<char> charList)
        {
            // Digits before the first '&' form the year, those after it the month, and those after
            // the second the day. A third '&' moves the cursor past the day, so trailing
            // separators add nothing.
            System.Text.StringBuilder year = new System.Text.StringBuilder();
            System.Text.StringBuilder month = new System.Text.StringBuilder();
            System.Text.StringBuilder day = new System.Text.StringBuilder();

            int cursor = 0;
            foreach (char c in charList)
            {
                if (c == '&')
                {
                    cursor++;
                    continue;
                }
                if (cursor == 0)
                {
                    year.Append(c);
                }
                if (cursor == 1)
                {
                    month.Append(c);
                }
                if (cursor == 2)
                {
                    day.Append(c);
                }
            }
            string yearString = year.ToString();
            string monthString = month.ToString();
            int yearInt = 0;
            // Both year and month are required. The year is taken literally, so "03/06/05" becomes
            // 0003-06-05.
            if (!int.TryParse(yearString, out yearInt))
            {
                return null;
            }
            int monthInt;
            if (!int.TryParse(monthString, out monthInt))
            {
                return null;
            }
            // The ranges are checked first so that the DateTime constructor is never given values
            // that make it throw.
            if (yearInt < 1 || yearInt > 9999 || monthInt < 1 || monthInt > 12)
            {
                return null;
            }
            DateTime dt;
            // With no day part, the date falls on the first of the month.
            if (day.Length == 0)
            {
                dt = new DateTime(yearInt, monthInt, 1);
                return dt;
            }
            string dayString = day.ToString();
            int dayInt;
            if (!int.TryParse(dayString, out dayInt))
            {
                return null;
            }
            // DaysInMonth accounts for leap years, so 2003年2月29日 gives null while 2004年2月29日 is
            // kept.
            if (dayInt < 1 || dayInt > DateTime.DaysInMonth(yearInt, monthInt))
            {
                return null;
            }
            dt = new DateTime(yearInt, monthInt, dayInt);
            return dt;
        }

        /// <summary>
        /// 是否是中文名字的分隔符，是则返回true
        /// </summary>
        /// <param name="nextChar"></param>
        /// <returns></returns>
        internal static bool IsChinaWordsSeparate(this char nextChar)
        {
            // The ASCII comma, the full-width comma '，' and the enumeration comma '、' separate
            // names in a list.
            switch (nextChar)
            {
                case ',':
                    return true;
                case '，':
                    return true;
                case '、':
                    return true;
                default:
                    return false;
            }
        }
    }
}
