/*
 * Exception subclass whose constructors pass a message, and optionally an inner cause, to
 * Exception.
 */
using System;

namespace GuavaData
{
   public class FunctionException : Exception
   {
      public FunctionException(string s) : base(s) { }
      public FunctionException(string s, Exception e) : base(s, e) { }
   }
}
