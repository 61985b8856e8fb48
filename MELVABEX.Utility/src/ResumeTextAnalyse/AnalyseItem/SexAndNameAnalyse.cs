/*
 * Reads the candidate's name and sex in one pass over the characters. A 姓…名 label makes the name
 * be read forward from just after the label. The last 男 or 女 seen sets the sex. If no labelled
 * name was found, the name is read backward from the character before that last sex marker, line
 * by line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELVABEX.Utility.ResumeTextAnalyse.Design;

namespace MELVABEX.Utility.ResumeTextAnalyse.AnalyseItem
{
    /// <summary>
    /// "男""女" 姓名判断
    /// </summary>
    public class SexAndNameAnalyse:BaseAnalyseItem
    {
        public int _matchingDegree = 0;
        /// <summary>
        /// 先按"姓名"标签判断姓名，同时判断性别
        /// </summary>
        /// <param name="data"></param>
        public override void AnalyseTo(DataPersonResume data)
        {
            // Zero doubles as not found, so a sex marker at the very first character never starts
            // the backward name search.
            int indexSex = 0;
            char itemChar;
            for (int i = 0; i < this.FullChars.Length; i++)
            {
                itemChar= this.FullChars[i];

                if (itemChar == '姓')
                {
                    int indexName = UtilChar.IndexNextCharIgnoreSpaceChar(this.FullChars, i + 1, '名');

                    if (indexName >= 0)
                    {
                        // This runs for every label match, so a later label overwrites an earlier
                        // name, and a null result clears it.
                        data.Name = this.GetNameToBack(this.FullChars, indexName + 1);
                    }
                }

                // Every occurrence overwrites both values, so the last 男 or 女 anywhere in the text
                // wins.
                if (itemChar == '男')
                {
                    indexSex = i;
                    data.SexText = '男';
                }
                else if (itemChar == '女')
                {
                    indexSex = i;
                    data.SexText = '女';
                }


            }

            //顺便判断下性别姓名

            if (indexSex > 0)
            {
                if (data.Name == null)
                {
                    data.Name = this.GetNameToFront(indexSex - 1);
                }
            }
        }

        /// <summary>
        /// 从指定位置向后分析出 姓名
        /// </summary>
        /// <param name="FullChars"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public string GetNameToBack(char[] FullChars, int index)
        {
            // Skips non-Chinese characters until the first Chinese one, then takes up to three
            // consecutive Chinese characters. For example, " 李四\n" skips the space, collects 李 and
            // 四, and stops at the newline, giving 李四. The result is null if no Chinese character
            // follows.
            List<char> nameCharList = new List<char>(4);

            for (int i = index; i < FullChars.Length; i++)
            {
                char itemChar = FullChars[i];

                if (UtilChar.IsChineseChar(itemChar))
                {
                    nameCharList.Add(itemChar);
                    if (nameCharList.Count == 3) break;
                    continue;
                }
                else
                {
                    //已找到姓名就结束
                    if (nameCharList.Count > 0) break;

                    continue;
                }
            }

            if (nameCharList.Count == 0)
            {
                return null;
            }

            return new string(nameCharList.ToArray()); ;
        }

        /// <summary>
        /// 通过推导方法分析姓名
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private string GetNameToFront(int index)
        {
            // Characters are collected walking backward, so the list stays reversed until it is
            // returned.
            List<char> nameCharList = new List<char>(4);

            for (int i = index; i >= 0; i--)
            {
                char itemChar = FullChars[i];

                //遇到换行
                if (UtilChar.IsNewLineChar(itemChar))
                {
                    //姓名已经完成
                    if (nameCharList.Count >= 2 && nameCharList.Count <= 3)
                    {
                        nameCharList.Reverse();//必须逆置
                        return new string(nameCharList.ToArray());
                    }

                    // A line holding fewer than two or more than three Chinese characters is
                    // dropped, and the walk continues on the line above. In "abc\n张三 男", walking
                    // back from the space before 男 collects 三 and 张; the newline then returns 张三.
                    nameCharList.Clear();//都不要了
                    continue;
                }
                else if (UtilChar.IsChineseChar(itemChar))
                {
                    nameCharList.Add(itemChar);
                    continue;
                }
                else
                {
                    continue;
                }

            }

            //最终判断
            if (nameCharList.Count >= 2 && nameCharList.Count <= 3)
            {
                // Reaching the start of the text counts as a line break, so the top line is judged
                // by the same two-to-three rule.
                nameCharList.Reverse();//必须逆置
                return new string(nameCharList.ToArray());
            }

            return null;
        }
    }
 

}
