/*
 * Validates phone numbers with two regexes compiled once in the static constructor. Both extension
 * methods return false for null or empty input and otherwise run the matching Regex.
 */
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace MELVABEX.Utility
{
  public static class RegexHelper
  {
    /// <summary>
    /// 验证电话号码
    /// </summary>
    public const string TelPhone = @"^(?:(?:\d{3,4}-?)?)\d{6,8}$";

    /// <summary>
    /// 验证手机号码
    /// </summary>
    public const string Mobile = @"^(?:00|86|\+86|\+\d+)?\s*(?:11|12|13|14|15|16|17|18|19)\d{9}$";

    public static Regex TelPhoneReg;
    public static Regex MobileReg;

    /// <summary>
    /// 验证电话号码
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool MatchTelPhone(this string input)
    {
      if (string.IsNullOrEmpty(input))
      {
        return false;
      }

      // Accepts an optional 3–4 digit area code with an optional hyphen, then 6–8 digits, so
      // "010-12345678" passes and "12345" fails.
      return TelPhoneReg.IsMatch(input);
    }



    /// <summary>
    /// 验证手机号码
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool MatchMobile(this string input)
    {
      if (string.IsNullOrEmpty(input))
      {
        return false;
      }

      // Requires eleven digits, the first being 1 and the second 1–9, optionally after 00, 86, or
      // a plus with digits, and any whitespace.
      return MobileReg.IsMatch(input);
    }

    /// <summary>
    /// 构造函数，预生成正则表达式编译为IL
    /// </summary>
    static RegexHelper()
    {
      TelPhoneReg = new Regex(TelPhone, RegexOptions.Compiled);
      MobileReg = new Regex(Mobile, RegexOptions.Compiled);
    }
  }
}
