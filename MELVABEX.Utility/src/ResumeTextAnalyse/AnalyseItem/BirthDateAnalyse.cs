/*
 * Sets Birthday from a date searched for near the first birth marker: just after "出生", around a
 * lone '生', or, when the text has no '生' at all, after the first '男' or '女' sex marker.
 */
using MELVABEX.Utility.ResumeTextAnalyse.Design;

namespace MELVABEX.Utility.ResumeTextAnalyse.AnalyseItem {
    public class BirthDateAnalyse : BaseAnalyseItem {
        public override void AnalyseTo(DataPersonResume data) {
            int sexHandle = -1;
            for (int i = 0; i < FullChars.Length; i++) {
                var c = FullChars[i];
                if (c == '出') {
                    var bIndex = UtilChar.IndexNextCharIgnoreSpaceChar(FullChars, i + 1, '生');
                    // Returns even when no date follows, so no later marker is tried.
                    if (bIndex >= 0) {
                        data.Birthday = UtilChar.GetDateOnBack(FullChars, i + 2, 20);
                        return;
                    }
                } else if (c == '生') {
                    // Tries from 10 characters before '生', then from 20 before; either way the
                    // loop ends here, which is why the sex fallback runs only when no '生' occurs.
                    data.Birthday = UtilChar.GetDateOnBack(FullChars, i - 10, 20);
                    if (data.Birthday.HasValue) {
                        return;
                    }
                    data.Birthday = UtilChar.GetDateOnBack(FullChars, i - 20, 20);
                    return;
                } else if (c == '男' || c == '女') {
                    if (sexHandle == -1) {
                        sexHandle = i;
                    }
                }
            }
            // The test is greater than zero, so a sex marker at index 0 is ignored.
            if (sexHandle > 0) {
                var birth = UtilChar.GetDateOnBack(FullChars, sexHandle, 40);
                if (!birth.HasValue) {
                    birth = UtilChar.GetDateOnBack(FullChars, sexHandle, 40);
                }
                data.Birthday = birth;
            }
        }
    }
}
