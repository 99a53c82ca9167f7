/*
 * Exception carrying a message, optionally wrapping the inner exception that caused it.
 */
using System;
namespace GuavaData
{
	public class TransformException : Exception
	{
		public TransformException(string s) : base(s)
		{

		}
		public TransformException(string s, Exception e) : base(s, e)
		{

		}
	}

}
