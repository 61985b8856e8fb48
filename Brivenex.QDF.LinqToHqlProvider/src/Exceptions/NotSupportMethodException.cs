/*
 * Exception for an expression call that no method visitor can translate; its message carries only
 * the method's name.
 */
using System; 


namespace Brivenex.QDF.LinqToHqlProvider.Exceptions
{
    public class NotSupportMethodException: Exception
    {
         private const string NOTSUPPORTMETHODEXCEPTIONFORMAT = "不支持：{0} 方法的调用"; 

         public NotSupportMethodException(System.Reflection.MethodInfo methodInfo)
             : base(string.Format(NOTSUPPORTMETHODEXCEPTIONFORMAT, methodInfo.Name)) { }


    }
}
