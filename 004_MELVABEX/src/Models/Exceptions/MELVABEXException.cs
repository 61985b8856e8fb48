using System;

namespace MELVABEX.Models.Exceptions
{
    /// <summary>
    /// The application's error: a message for the user and a code for the client (ErrorCode, also
    /// read as Code).
    /// </summary>
    public class MELVABEXException : Exception
    {
        public string ErrorCode { get; private set; }

        public string Code { get { return ErrorCode; } }

        public MELVABEXException() { }

        public MELVABEXException(string message) : base(message) { }

        public MELVABEXException(string message, string code) : base(message)
        {
            ErrorCode = code;
        }

        public MELVABEXException(string message, string code, Exception inner) : base(message, inner)
        {
            ErrorCode = code;
        }
    }
}
