/*
 * Finds a height in the resume text and stores it in data.HightInt as a whole number. AnalyseTo
 * walks FullChars looking for three anchors: '高' following '身' with only space characters between,
 * "cm" in either letter case, or '米'. Each anchor passes a start index to GetHight. GetHight reads
 * the first run of digits and dots inside a ten-character window and converts it, or yields null
 * when the run has an unexpected shape.
 */
using MELVABEX.Utility.ResumeTextAnalyse.Design;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MELVABEX.Utility.ResumeTextAnalyse.AnalyseItem
{
    public class HightAnalyse : BaseAnalyseItem
    {
        public override void AnalyseTo(DataPersonResume data)
        {
            // Carries a '身' forward across space characters, so "身 高" still matches; any other
            // character reaches the reset below and clears it.
            bool afterBodyLetter = false;
            for (int i = 0; i < FullChars.Length; i++)
            {
                char c = FullChars[i];
                if (c == '身')
                {
                    afterBodyLetter = true;
                    continue;
                }
                if (c.IsSpaceChar()) { continue; }
                //身高
                if (c == '高' && afterBodyLetter)
                {
                    // A label match returns at once, so the first "身高" wins. Unit matches do not
                    // return, so each later unit reassigns HightInt, possibly to null.
                    data.HightInt = GetHight(i + 1);
                    return;
                }
                afterBodyLetter = false;
                //cm
                if ((c == 'C' || c == 'c') && i + 1 < FullChars.Length)
                {
                    char next = FullChars[i + 1];
                    if (next == 'M' || next == 'm')
                    {
                        // Starting four characters back puts the window just before a three-digit
                        // run such as "175cm".
                        data.HightInt = GetHight(i - 4);
                    }
                }
                //米
                if (c == '米')
                {
                    // Four characters back lands exactly on the first digit of "1.75米".
                    data.HightInt = GetHight(i - 4);
                }
            }
        }
        private int? GetHight(int findStartPosition)
        {
            List<char> list = new List<char>();
            bool findStart = false;
            // The window is findStartPosition up to findStartPosition+10, clipped to the text. A
            // negative start near the beginning only shortens it.
            for (int i = Math.Max(findStartPosition, 0); i < FullChars.Length && i < findStartPosition + 10; i++)
            {
                char c = FullChars[i];
                if (c.IsNumber() || c == '.')
                {
                    list.Add(c);
                    findStart = true;
                }
                else
                {
                    if (findStart)
                    {
                        break;
                    }
                }
            }
            // "1.75" drops its dot and becomes 175, and "175" passes the three-digit check as 175.
            // Any other run, such as "65" or "17.5", gives null.
            if (list.Count == 4 && list[1] == '.')
            {
                list.RemoveAt(1);
                string str = new string(list.ToArray());
                return int.Parse(str);
            }
            if (list.Count == 3 && list[0] != '.' && list[1] != '.' && list[2] != '.')
            {
                string str = new string(list.ToArray());
                return int.Parse(str);
            }
            return null;
        }
    }
}
