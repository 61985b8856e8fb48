using System;
using System.ComponentModel;

namespace MELVABEX.Utils
{
    /// <summary>
    /// 枚举值的说明（DescriptionAttribute），没有说明时为枚举名
    /// </summary>
    public static class EnumHelper
    {
        public static string GetDescription(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attr = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attr == null ? value.ToString() : attr.Description;
        }
    }
}
