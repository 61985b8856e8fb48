/*
 * Fills data.Salary with the raw salary text that follows "期望月薪". If that label yields nothing,
 * "希望月薪" is tried, and Salary stays null when neither label yields characters.
 */
using MELVABEX.Utility.ResumeTextAnalyse.Design;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MELVABEX.Utility.ResumeTextAnalyse.AnalyseItem
{
    public class HopeWorkSalaryAnalyse : BaseAnalyseItem
    {
        public override void AnalyseTo(DataPersonResume data)
        {
            data.Salary = GetSalay("期望月薪");
            if (data.Salary != null) { return; }
            data.Salary = GetSalay("希望月薪");
            if (data.Salary != null) { return; }
        }
        public string GetSalay(string findWord)
        {
            int index = FullText.IndexOf(findWord);
            if (index < 0) { return null; }
            int startIndex = index + findWord.Length;
            List<char> list = new List<char>();
            // Keeps digits and the listed symbols and characters, and skips anything else without
            // stopping. The scan stops at a newline or at any other Chinese character. The kept
            // characters are tested before the newline and IsChineseChar checks, so those checks
            // never drop them. For example, "期望月薪8000-10000元/月" followed by a newline gives
            // "8000-10000元/月".
            for (int i = startIndex; i < FullChars.Length; i++)
            {
                var cha = FullChars[i];
                if (cha.IsNumber()) { list.Add(cha); continue; }
                if (cha == '￥' || cha == '/') { list.Add(cha); continue; }
                if (cha == '年' || cha == '月') { list.Add(cha); continue; }
                if (cha == '-' || cha == '元' || cha == '面' || cha == '议') { list.Add(cha); continue; }
                if (cha.IsNewLineChar()) { break; }
                if (cha.IsChineseChar()) { break; }
            }
            if (list.Count == 0) { return null; }
            return new string(list.ToArray());
        }
    }
}
