/*
 * Tests that a value is present for a Select condition and takes no arguments. Validate ignores
 * the domain and rejects only null and DBNull. Any two instances are equal and hash the same,
 * because they hold no state.
 */
using System;
using System.Collections.Generic;

namespace GuavaData
{
    /// <summary>
    ///  Represents an "is not null" condition for use in a Select operator.  If
    /// the condition contains any arguments in the ctor, an exception will be thrown.
    /// </summary>
    class NotNullCond : Condition
    {
        public NotNullCond(List<object> args)
        {
            if (args.Count != NumArgs)
                throw new ConditionException("You have specified the wrong number of conditions (" + args.Count + ") for an equality predicate.", NumArgs);
        }

        override public string ToString()
        {
            // The leading space lets the text follow a column name directly.
            return " IS NOT NULL";
        }

        override public int NumArgs
        {
            get { return 0; }
        }

        override public List<object> Args
        {
            get { return new List<Object>(); }
        }

        override public ConditionType CondType
        {
            get { return ConditionType.ISNOTNULL; }
        }

        override public bool Equals(Object obj)
        {
            return obj is NotNullCond;
        }

        override public int GetHashCode()
        {
            return GetType().GetHashCode();
        }

        override public bool Validate(Object obj, Domain.Domain d)
        {
            // Both a CLR null and DBNull, which data rows use for missing values, count as absent.
            return !(obj == null || obj is DBNull);
        }
        override public bool NeedsOrdered
        {
            get
            {
                return false;
            }
        }
        override public bool NeedsContain
        {
            get
            {
                return false;
            }
        }
    }
}
