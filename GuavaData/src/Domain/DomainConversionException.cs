/*
 * Defines an exception that only hands a message, and optionally an inner cause, to Exception.
 */
using System;

namespace GuavaData.Domain {
	public class DomainConversionException : Exception {
		public DomainConversionException(string s) : base(s) {
		}
		public DomainConversionException(string s, Exception ie) : base(s, ie) {
		}
	}
}
