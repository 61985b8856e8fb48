/*
 * Turns Chinese text into uppercase initials by passing one-character substrings to getSpell2. Get
 * converts only the first character, and GetAll converts every character in order.
 */
using System;
using System.Runtime.CompilerServices;

namespace MELVABEX.Utility
{
  public static partial class GetFirstChineseSpell
  {
    /// <summary>
    /// 获取单个字符的首字母
    /// </summary>
    /// <param name="strText">汉字</param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string Get(string strText)
    {
      // Null or empty input returns an empty string without calling getSpell2.
      if (string.IsNullOrEmpty(strText))
      {
        return "";
      }
      var strPY = getSpell2(strText.Substring(0, 1));
      return strPY.ToUpper();
    }

    /// <summary>
    /// 获取整个名字的首字母   （"张千"=ZQ）
    /// </summary>
    /// <param name="strText">汉字</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetAll(string strText)
    {
      var strResultPY = "";
      // There is no null check here, so null input throws at Length.
      var length = strText.Length;
      for (var i = 0; i < length; i++)
      {
        strResultPY += getSpell2(strText.Substring(i, 1));
      }
      return strResultPY.ToUpper();
    }
  }
}
