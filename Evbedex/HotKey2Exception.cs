/*
 * Declares an exception type with no members of its own, passing each constructor through to
 * Exception.
 */
using System; 

namespace Evbedex 
{
    public class HotKey2Exception : Exception
    {
        public HotKey2Exception()
            : base() { }
        public HotKey2Exception(string message)
            : base(message) { }
        /// <summary>
        /// Keeps the causing exception as InnerException, so its details stay available.
        /// </summary>
        public HotKey2Exception(string message, Exception innerException)
            : base(message, innerException) { }
    }
}
