/*
 * Scans the text once, collecting runs of digits and classifying each run when a non-digit closes
 * it: 18 digits become the ID card number, 11 or 12 digits starting with '1' the mobile number,
 * and 5 to 11 digits the QQ number when two q/Q letters sit next to it, searched first before the
 * run and then after. A run that ends the text is never classified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELVABEX.Utility.ResumeTextAnalyse.Design;

namespace MELVABEX.Utility.ResumeTextAnalyse.AnalyseItem {
    public class AnyNumAnalyse : BaseAnalyseItem {
        public override void AnalyseTo(DataPersonResume data) {
            List<char> numChars = new List<char>();
            for (int i = 0; i < FullChars.Length; i++) {
                char item = FullChars[i];
                if (UtilChar.IsNumber(item)) {
                    numChars.Add(item);
                } else {
                    // Later 18-digit runs overwrite earlier ones, while mobile and QQ keep their
                    // first match through the null checks.
                    if (numChars.Count == 18) {
                        data.IDCardNumber = new string(numChars.ToArray());
                    } else if (data.Mobile == null && (numChars.Count == 11 || numChars.Count == 12)) {
                        if (numChars[0] == '1') {
                            data.Mobile = new string(numChars.ToArray());
                        }
                    } else if (data.QQ == null && 4 < numChars.Count && numChars.Count <= 11) {
                        bool isQQ = IsQQ(i, numChars);
                        if (isQQ) {
                            data.QQ = new string(numChars.ToArray());
                        }
                    }
                    numChars.Clear();
                }
            }
        }

        /// <summary>
        /// handlePosition is the closing character, so the character just before the run is at
        /// handlePosition - Count - 1; for "号QQ:12345。" the run closes at 9 and the front search
        /// starts at 3, the colon.
        /// </summary>
        private bool IsQQ(int handlePosition, List<char> numChars) {
            bool isqq = IsQQOnFront(handlePosition - numChars.Count - 1);
            if (isqq) {
                return true;
            }
            return IsQQOnBack(handlePosition);
        }

        private bool IsQQOnFront(int handlePosition) {
            int qqChecked = 0;
            // Spaces and punctuation are skipped. A digit or a Chinese character ends the search,
            // keeping the q/Q count seen so far; any other letter ends it with false. Exactly two
            // q/Q are needed, so "QQ:" passes and "qqq"
            // fails.
            for (int i = handlePosition; i > 0; i--) {
                var item = FullChars[i];
                if (UtilChar.IsChineseChar(item)) {
                    return qqChecked == 2;
                } else if (UtilChar.IsNumber(item)) {
                    return qqChecked == 2;
                } else if (item == 'q') {
                    qqChecked++;
                } else if (item == 'Q') {
                    qqChecked++;
                } else if (UtilChar.IsAbc(item)) {
                    return false;
                }
            }
            if (qqChecked == 2) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same rules as the front search, but walking forward from the closing character itself;
        /// for "12345(QQ)" the brackets are skipped and the end of text is reached with two Qs,
        /// giving true.
        /// </summary>
        private bool IsQQOnBack(int handlePosition) {
            int qqChecked = 0;
            for (int i = handlePosition; i < FullChars.Length; i++) {
                var item = FullChars[i];
                if (UtilChar.IsChineseChar(item)) {
                    return qqChecked == 2;
                } else if (UtilChar.IsNumber(item)) {
                    return qqChecked == 2;
                } else if (item == 'q') {
                    qqChecked++;
                } else if (item == 'Q') {
                    qqChecked++;
                } else if (UtilChar.IsAbc(item)) {
                    return false;
                }
            }
            if (qqChecked == 2) {
                return true;
            }
            return false;
        }
    }
}
