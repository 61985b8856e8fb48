/*
 * Exception for a member access that cannot be translated; the message carries only the member's
 * name, inserted into fixed text.
 */
using System; 


namespace Brivenex.QDF.LinqToHqlProvider.Exceptions
{
    public class NotSupportPropertyException:Exception
    {
         private const string NOTSUPPORTPROPERTYEXCEPTIONFORMAT = "不支持：{0} 属性的调用"; 

         public NotSupportPropertyException(System.Reflection.MemberInfo memberInfo)
             : base(string.Format(NOTSUPPORTPROPERTYEXCEPTIONFORMAT, memberInfo.Name)) { } 
    }
}
