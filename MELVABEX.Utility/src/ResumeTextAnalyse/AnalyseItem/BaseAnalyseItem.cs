/*
 * Base for resume-analysis items: callers fill the text properties, and subclasses write their
 * findings into DataPersonResume through AnalyseTo.
 */
using System;
using System.Runtime.CompilerServices;

namespace MELVABEX.Utility.ResumeTextAnalyse.AnalyseItem
{
  public abstract class BaseAnalyseItem : IItemAnalyse
  {
    public abstract void AnalyseTo(DataPersonResume data);

    public string FullText { get; set; }

    public string[] FullLines { get; set; }

    public char[] FullChars { get; set; }

    public char[] PartCharsClearupSpaceChar { get; set; }

    public string PartTextClearupSpaceChar { get; set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool FastFind(string findText)
    {
      // This is a culture-sensitive substring test, and it throws if PartTextClearupSpaceChar is
      // still null.
      return this.PartTextClearupSpaceChar.IndexOf(findText) >= 0;
    }
  }
}
