// Stands in for Spring.NET's UncategorizedAdoException (Spring.Data): an ADO.NET failure carrying
// the provider's error code. Thrown here by LocalSessionFactoryObject.UpdateDatabaseSchema.
using System;

namespace Spring.Data
{
    public class UncategorizedAdoException : Exception
    {
        public UncategorizedAdoException(string task, string errorCode, Exception ex)
            : base(task + ": " + ex.Message, ex)
        {
            ErrorCode = errorCode;
        }

        public string ErrorCode { get; private set; }
    }
}
