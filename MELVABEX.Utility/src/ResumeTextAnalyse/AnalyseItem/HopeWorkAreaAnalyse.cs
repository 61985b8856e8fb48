/*
 * Fills data.JobAddr from the text after the first label that GetBackChinaWordByFindWord can find,
 * trying the labels in a fixed priority order. The first non-null result ends the search. If no
 * label matches, the final "城市" attempt leaves JobAddr null.
 */
using MELVABEX.Utility.ResumeTextAnalyse.Design;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MELVABEX.Utility.ResumeTextAnalyse.AnalyseItem
{
    public class HopeWorkAreaAnalyse:BaseAnalyseItem
    {
        public override void AnalyseTo(DataPersonResume data)
        {
            data.JobAddr = GetBackChinaWordByFindWord("工作地点");
            if (data.JobAddr != null)
            {
                // Cuts the value at "无", so "上海无" becomes "上海". A "无" at position 0 is kept,
                // because the test is index > 0.
                int index = data.JobAddr.IndexOf("无");
                if (index > 0)
                {
                    data.JobAddr = data.JobAddr.Remove(index);
                }
                return;
            }
            data.JobAddr = GetBackChinaWordByFindWord("工作地区");
            if (data.JobAddr != null)
            {
                return;
            }
            data.JobAddr = GetBackChinaWordByFindWord("期望工作地区");
            if (data.JobAddr != null)
            {
                return;
            }
            data.JobAddr = GetBackChinaWordByFindWord("求职城市");
            if (data.JobAddr != null)
            {
                return;
            }
            data.JobAddr = GetBackChinaWordByFindWord("期望城市");
            if (data.JobAddr != null)
            {
                return;
            }
            data.JobAddr = GetBackChinaWordByFindWord("城市");
        }

        public string GetBackChinaWordByFindWord(string findWord)
        {
            // Only the first occurrence of findWord in FullText is used.
            int index = FullText.IndexOf(findWord);
            if (index<0) { return null; }
            int startIndex = index + findWord.Length;
            List<char> list = new List<char>();
            bool gotChinaBIng=false;
            // Characters before the first Chinese or separator character are skipped. After that,
            // the run of such characters is collected, and the first other character ends it.
            // Returns null when either the label or the run is missing.
            for (int i = startIndex; i < FullChars.Length; i++)
            {
                char c = FullChars[i];
                if (c.IsChineseChar())
                {
                    list.Add(c);
                    gotChinaBIng = true;
                    continue;
                }
                if(c.IsChinaWordsSeparate()==true) { list.Add(c); gotChinaBIng = true; continue; }
                if (gotChinaBIng) {break; } 
            }
            if(list.Count==0) { return null; }
            return new string(list.ToArray());
        }
    }
}
