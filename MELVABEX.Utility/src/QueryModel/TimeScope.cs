/*
 * Holds a time range with a type label. Parse is the entry point: it returns null for a missing
 * scope string and otherwise passes all three values to the constructor, while read-only
 * properties expose the stored fields.
 */
using System;
using System.Runtime.CompilerServices;

namespace MELVABEX.Utility.QueryModel
{
  /// <summary>
  /// 时间范围
  /// </summary>
  public partial class TimeScope
  {
    /// <summary>
    /// These are reachable from outside only through the getter-only properties below, so callers
    /// cannot change them after construction.
    /// </summary>
    private DateTime? startTime;
    private DateTime? endTime;
    private string type;

    /// <summary>
    /// 解析
    /// </summary>
    /// <param name="scopeStr"></param>
    /// <param name="startTime"></param>
    /// <param name="endTime"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static TimeScope Parse(string scopeStr, DateTime? startTime, DateTime? endTime)
    {
      if (string.IsNullOrEmpty(scopeStr))
      {
        // Callers must null-check the result.
        return null;
      }

      var scope = new TimeScope(scopeStr, startTime, endTime);
      return scope;
    }

    /// <summary>
    /// 获取类型
    /// </summary>
    public string Type
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return this.type; }
    }

    /// <summary>
    /// 获取开始时间
    /// </summary>
    public DateTime? StartTime
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return this.startTime; }
    }

    /// <summary>
    /// 获取结束时间
    /// </summary>
    public DateTime? EndTime
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return this.endTime; }
    }
  }
}
