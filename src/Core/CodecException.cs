using System;

namespace Core
{
    /// <summary>
    /// A document (string table, GUI layout...) could not be decoded.
    /// </summary>
    public class CodecException : Exception
    {
        /// <summary>
        /// Carries only a message, with no inner exception.
        /// </summary>
        public CodecException(string message) : base(message)
        {
        }
    }
}
