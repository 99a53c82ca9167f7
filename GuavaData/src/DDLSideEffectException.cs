/*
 * Exception thrown when a schema change collides with a column or table that a transform adds by
 * itself; it carries a message and an optional inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace GuavaData
{
    [Serializable]
    public class DDLSideEffectException : Exception
    {
        public DDLSideEffectException() { }
        public DDLSideEffectException(string message) : base(message) { }
        public DDLSideEffectException(string message, Exception inner) : base(message, inner) { }
        protected DDLSideEffectException(
          SerializationInfo info,
          StreamingContext context)
            : base(info, context) { }
    }
}
