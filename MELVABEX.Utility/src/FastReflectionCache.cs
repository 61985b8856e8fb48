/*
 * Builds one accessor object per field and reuses it. Get looks the FieldInfo up in a concurrent
 * dictionary, and only on a miss does the subclass's Create run, which for fields hands off to
 * FastReflectionFactories.FieldAccessorFactory to construct a FieldAccessor.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace MELVABEX.Utility
{
  /// <summary>
  /// 反射对象缓存：每个键只创建一次
  /// </summary>
  public abstract class FastReflectionCache<TKey, TValue>
  {
    private readonly ConcurrentDictionary<TKey, TValue> cache = new ConcurrentDictionary<TKey, TValue>();

    public TValue Get(TKey key)
    {
      // GetOrAdd keeps the first value stored for each key, so under concurrent misses Create may
      // run more than once, but the extra results are discarded.
      return cache.GetOrAdd(key, Create);
    }

    protected abstract TValue Create(TKey key);
  }

  /// <summary>
  ///FieldAccessor 缓存
  /// </summary>
  public class FieldAccessorCache : FastReflectionCache<FieldInfo, IFieldAccessor>
  {
    /// <summary>
    /// 创建指定字段的字段访问器
    /// </summary>
    /// <param name="key">字段</param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override IFieldAccessor Create(FieldInfo key)
    {
      return FastReflectionFactories.FieldAccessorFactory.Create(key);
    }
  }

  /// <summary>
  ///FieldAccessor 工厂类
  /// </summary>
  public class FieldAccessorFactory : IFastReflectionFactory<FieldInfo, IFieldAccessor>
  {
    /// <summary>
    /// 创建FieldAccessor 对象
    /// </summary>
    /// <param name="key">字段</param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public IFieldAccessor Create(FieldInfo key)
    {
      return new FieldAccessor(key);
    }
  }
}
