/*
 * Splits raw resume text into an array of its non-blank lines, leaving the kept lines untrimmed.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MELVABEX.Utility.ResumeTextAnalyse.Design
{
    public class LineResolve
    {
        private string _originalResumeText;
        private List<string> _lines;

        public  string OriginalResumeText
        {
            get
            {
                return _originalResumeText;
            }

            set
            {
                // Null is stored as an empty string, so calling Resolve afterwards returns an
                // empty array.
                if (value != null)
                {
                    _originalResumeText = value;
                }
                else
                {
                    _originalResumeText = "";
                }
                Check();
            }

        }

        public LineResolve()
        {
            _lines = new List<string>(500);

            _originalResumeText = "";
        }

        public string[] Resolve()
        {
            Check();

            _lines.Clear();
            // ReadLine splits on \r\n, \n or \r, so "Name\r\n   \r\nAge" yields ["Name","Age"].
            // Whitespace-only lines are dropped, while " Age " keeps its spaces.
            StringReader sr = new StringReader(_originalResumeText);
            string line = sr.ReadLine();

            while (line != null)
            {
                if (!string.IsNullOrWhiteSpace(line))
                {
                    _lines.Add(line);
                }

                line = sr.ReadLine();
            }

            // The list is cleared and reused on every call; ToArray hands the caller an array that
            // later calls do not change.
            return _lines.ToArray();
        }

        private void Check()
        {
            if (_originalResumeText == null)
            {
                throw new NullReferenceException("OriginalResumeText");
            }

        }
    }
}
