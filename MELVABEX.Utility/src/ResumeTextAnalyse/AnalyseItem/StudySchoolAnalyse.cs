/*
 * Finds the highest-listed schooling keyword in a resume's text and fills the resume's degree
 * text, graduating school and graduation date. AnalyseTo first rebuilds _educationPositions by
 * scanning the inherited FullChars from left to right. It returns early when no keyword is found.
 * Otherwise it takes the degree from the earliest match and then runs two independent label
 * lookups on FullText. One finds the school, using the Chinese characters just before a label. The
 * other finds the date, which UtilChar.GetDateOnBack reads after the "毕业时间:" label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELVABEX.Utility.ResumeTextAnalyse.Design;
using MELVABEX.Utility.ResumeTextAnalyse.Data;
namespace MELVABEX.Utility.ResumeTextAnalyse.AnalyseItem
{
    /// <summary>
    /// 学校学历分析
    /// </summary>
    public class StudySchoolAnalyse : BaseAnalyseItem
    {
        /// <summary>
        /// Rebuilt on every IniEducationPositions call and kept in text order, so element 0 is
        /// always the keyword that appears first in the text.
        /// </summary>
        private List<DataStudySchool> _educationPositions;

        public override void AnalyseTo(DataPersonResume data)
        {
            // Must run before the Count check, since the list is replaced here and would otherwise
            // be null or hold a previous text's results.
            IniEducationPositions();
            if (_educationPositions.Count <= 0)
            {
                // With no keyword found, none of DegreeText, GraduateSchool or Graduate is
                // assigned, so they keep whatever values data already had.
                return;
            }
            // Only the earliest match counts. For text "本科 ... 硕士" the scan records 本科 first, so
            // DegreeText becomes the enum name "本科".
            data.DegreeText = _educationPositions[0].Education.ToString();
            // School and date are looked up on their own labels, not near the degree position, so
            // either can be null while DegreeText is set.
            data.GraduateSchool = GetSchool();
            data.Graduate = GetSchoolGraduateDate();
        }

        //得到毕业时间
        private DateTime? GetSchoolGraduateDate()
        {
            // Returns null when the label is absent. Otherwise it passes UtilChar.GetDateOnBack a
            // start two characters past the label's first character and a second argument of 20.
            int positionBy = FullText.IndexOf("毕业时间:");
            if (positionBy < 0)
            {
                return null;
            }
            return UtilChar.GetDateOnBack(this.FullChars, positionBy + 2, 20);
        }

        //得到学校
        private string GetSchool()
        {
            string school;
            // Labels are tried in a fixed order and the first non-null result wins. If all three
            // fail, the method returns null.
            school = GetFrontChinaWordByFindWord("毕业院校：");
            if (school != null)
            {
                return school;
            }
            school = GetFrontChinaWordByFindWord("就读院校：");
            if (school != null)
            {
                return school;
            }
            school = GetFrontChinaWordByFindWord("毕业学校：");
            return school;
        }

        /// <summary>
        /// 得到找到单词前的中文单词
        /// </summary>
        /// <param name="findWord"></param>
        /// <returns></returns>
        public string GetFrontChinaWordByFindWord(string findWord)
        {
            // Only the first occurrence of findWord is used.
            int findLocationIndex = FullText.IndexOf(findWord);
            if (findLocationIndex < 0)
            {
                return null;
            }
            // Walks backwards from the character just before the label.
            int c = findLocationIndex - 1;
            List<char> list = new List<char>();
            bool findChinar = false, start = false;
            // Characters that fail both UtilChar tests are skipped until the first one that
            // passes. After that, the first failing character ends the word. For "2010 清华大学毕业院校："
            // it collects 学, 大, 华, 清 and then stops at the space.
            while (c > 0)
            {
                char ch = FullChars[c];
                if (UtilChar.IsChineseChar(ch) || UtilChar.IsChinaWordsSeparate(ch))
                {
                    list.Add(ch);
                    findChinar = true;
                }
                else if (findChinar)
                {
                    start = true;
                }
                // start becomes true only after at least one character has been collected, so
                // leading non-Chinese gaps never end the scan early.
                if (start)
                {
                    break;
                }
                c--;
            }

            // Null is returned both when nothing passes the character tests and when the label
            // sits at the very start of the text.
            if (list.Count <= 0)
            {
                return null;
            }
            // The characters were gathered right-to-left, so the list is reversed to restore
            // reading order.
            list.Reverse();
            string result = new string(list.ToArray());
            // The label itself is appended, so the example above returns "清华大学毕业院校：", not just the
            // school name.
            return result + findWord;
        }

        /// <summary>
        /// 初始化学校学位位置
        /// </summary>
        private void IniEducationPositions()
        {
            // A fresh list per call keeps matches from earlier calls from piling up.
            _educationPositions = new List<DataStudySchool>();
            int findIndex = 0;
            int findEducationTemp;
            char ch;
            // Each index is tested against one lead character per keyword. The nine lead
            // characters are all different, so at most one entry is added per index.
            while (findIndex < FullChars.Length)
            {
                ch = FullChars[findIndex];
                if (ch == '中')
                {
                    // A match is taken as any return value greater than zero from
                    // UtilChar.IndexNextCharIgnoreSpaceChar. The returned index itself is not
                    // stored.
                    findEducationTemp = UtilChar.IndexNextCharIgnoreSpaceChar(this.FullChars, findIndex + 1, '专');
                    if (findEducationTemp > 0)
                    {
                        _educationPositions.Add(new DataStudySchool
                        {
                            Education = EducationType.中专,
                            Position = findIndex,
                            FullText = FullText,
                            FullChars = FullChars
                        });
                        // Advances by only one character after a match, so a keyword's second
                        // character is still tested as a lead. In "高中专", 高中 is recorded at 高 and
                        // 中专 at 中.
                        findIndex++;
                        continue;
                    }
                }

                if (ch == '技')
                {
                    findEducationTemp = UtilChar.IndexNextCharIgnoreSpaceChar(this.FullChars, findIndex + 1, '校');
                    if (findEducationTemp > 0)
                    {
                        _educationPositions.Add(new DataStudySchool
                        {
                            Education = EducationType.技校,
                            Position = findIndex,
                            FullText = FullText,
                            FullChars = FullChars
                        });
                        findIndex++;
                        continue;
                    }
                }

                if (ch == '高')
                {
                    findEducationTemp = UtilChar.IndexNextCharIgnoreSpaceChar(this.FullChars, findIndex + 1, '中');
                    if (findEducationTemp > 0)
                    {
                        _educationPositions.Add(new DataStudySchool
                        {
                            Education = EducationType.高中,
                            Position = findIndex,
                            FullText = FullText,
                            FullChars = FullChars
                        });
                        findIndex++;
                        continue;
                    }
                }

                if (ch == '小')
                {
                    findEducationTemp = UtilChar.IndexNextCharIgnoreSpaceChar(this.FullChars, findIndex + 1, '学');
                    if (findEducationTemp > 0)
                    {
                        _educationPositions.Add(new DataStudySchool
                        {
                            Education = EducationType.小学,
                            Position = findIndex,
                            FullText = FullText,
                            FullChars = FullChars
                        });
                        findIndex++;
                        continue;
                    }
                }

                if (ch == '硕')
                {
                    findEducationTemp = UtilChar.IndexNextCharIgnoreSpaceChar(this.FullChars, findIndex + 1, '士');
                    if (findEducationTemp > 0)
                    {
                        _educationPositions.Add(new DataStudySchool
                        {
                            Education = EducationType.硕士,
                            Position = findIndex,
                            FullText = FullText,
                            FullChars = FullChars
                        });
                        findIndex++;
                        continue;
                    }
                }

                // Keyed on 究 rather than 研, so for "研究生" the recorded Position is the index of 究,
                // one past the start of the word.
                if (ch == '究')
                {
                    findEducationTemp = UtilChar.IndexNextCharIgnoreSpaceChar(this.FullChars, findIndex + 1, '生');
                    if (findEducationTemp > 0)
                    {
                        _educationPositions.Add(new DataStudySchool
                        {
                            Education = EducationType.研究生,
                            Position = findIndex,
                            FullText = FullText,
                            FullChars = FullChars
                        });
                        findIndex++;
                        continue;
                    }
                }

                if (ch == '本')
                {
                    // Keyed on 本 followed by 科. A lone 本 with no 科 reported after it falls through
                    // to the remaining checks.
                    int findXuexiTemp = UtilChar.IndexNextCharIgnoreSpaceChar(this.FullChars, findIndex + 1, '科');
                    if (findXuexiTemp > 0)
                    {
                        _educationPositions.Add(new DataStudySchool
                        {
                            Education = EducationType.本科,
                            Position = findIndex,
                            FullText = FullText,
                            FullChars = FullChars
                        });
                        findIndex++;
                        continue;
                    }
                }

                if (ch == '大')
                {
                    findEducationTemp = UtilChar.IndexNextCharIgnoreSpaceChar(this.FullChars, findIndex + 1, '专');
                    if (findEducationTemp > 0)
                    {
                        _educationPositions.Add(new DataStudySchool
                        {
                            Education = EducationType.大专,
                            Position = findIndex,
                            FullText = FullText,
                            FullChars = FullChars
                        });
                        findIndex++;
                        continue;
                    }
                }

                // The last keyword checked. For "博士" at index 40, this adds an entry with
                // Education 博士 and Position 40.
                if (ch == '博')
                {
                    int findTemp = UtilChar.IndexNextCharIgnoreSpaceChar(this.FullChars, findIndex + 1, '士');
                    if (findTemp > 0)
                    {
                        _educationPositions.Add(new DataStudySchool
                        {
                            Education = EducationType.博士,
                            Position = findIndex,
                            FullText = FullText,
                            FullChars = FullChars
                        });
                        findIndex++;
                        continue;
                    }
                }


                // Reached only when no keyword matched at this index.
                findIndex++;
            }
        }

    }

    /// <summary>
    /// 学校学位键值对
    /// </summary>
    class DataStudySchool
    {
        /// <summary>
        /// 学历
        /// </summary>
        internal EducationType Education;
        /// <summary>
        /// 位置
        /// </summary>
        internal int Position;
        /// <summary>
        /// 全部文字
        /// </summary>
        internal object FullText;
        /// <summary>
        /// 文字数组
        /// </summary>
        internal object FullChars;

        private bool _isIni;
    }
}
