// Stands in for Spring.NET's TransactionAttribute (Spring.Data, Spring.Transaction.Interceptor):
// marks a method or class as transactional; only ReadOnly is set by the MELVABEX code. Nothing
// reads it unless objects are built through a transaction proxy.
using System;

namespace Spring.Transaction.Interceptor
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class | AttributeTargets.Interface, Inherited = true)]
    public class TransactionAttribute : Attribute
    {
        public bool ReadOnly { get; set; }
    }
}
