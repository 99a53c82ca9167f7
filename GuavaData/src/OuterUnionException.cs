/*
 * Exception type that forwards to three System.Exception constructors and adds no state of its
 * own.
 */
using System;

namespace GuavaData
{
    public class OuterUnionException : Exception
    {
        public OuterUnionException()
        {
        }
        public OuterUnionException(String s):base(s)
        {
        }
        /// <summary>
        /// Keeps the wrapped cause reachable through InnerException.
        /// </summary>
        public OuterUnionException(String s, Exception innerException)
            : base(s, innerException)
        {
        }
    }
}
