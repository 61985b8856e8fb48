/*
 * Takes the first run of digits, letters, '@' and '.' that is at least seven characters long and
 * holds both '@' and '.' as the email, then stops; any other character ends a run.
 */
using MELVABEX.Utility.ResumeTextAnalyse.Design;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MELVABEX.Utility.ResumeTextAnalyse.AnalyseItem {
    public class EmailAnalyse : BaseAnalyseItem {
        public override void AnalyseTo(DataPersonResume data) {
            List<char> emailChars = new List<char>();
            for (int i = 0; i < FullChars.Length; i++) {
                var item = FullChars[i];
                if (UtilChar.IsNumber(item) || UtilChar.IsAbc(item) || item == '@' || item == '.') {
                    emailChars.Add(item);
                } else {
                    // A run still open at the end of the text is never checked.
                    if (7 <= emailChars.Count && emailChars.Contains('@') && emailChars.Contains('.')) {
                        data.Email = new string(emailChars.ToArray());
                        return;
                    }
                    emailChars.Clear();
                }
            }
        }
    }
}
