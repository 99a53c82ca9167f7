using System;
using System.Collections.Generic;

namespace GuavaData
{
    /// <summary>
    /// Represents an "is null" condition for use in a Select operator.  If
    /// the condition contains any arguments in the ctor, an exception will be thrown.
    /// </summary>
    class NullCond : Condition
    {
        public NullCond(List<object> args)
        {
            // NumArgs is 0, so passing any argument throws; a null list fails on Count before this
            // check.
            if (args.Count != NumArgs)
                throw new ConditionException("You have specified the wrong number of conditions (" + args.Count + ") for a null predicate.", NumArgs);
        }
        /// <summary>
        /// ToString Method.
        /// </summary>
        /// <returns> " IS NULL"</returns>
        override public string ToString()
        {
            return " IS NULL";
        }
        override public int NumArgs
        {
            get { return 0; }
        }
        override public List<object> Args
        {
            // A new empty list each call; changes made by a caller do not affect this condition.
            get { return new List<Object>(); }
        }
        override public ConditionType CondType
        {
            get { return ConditionType.ISNULL;}
        }
        /// <summary>
        /// compares objects
        /// </summary>
        /// <returns>bool</returns>
        override public bool Equals(Object obj)
        {
            // The condition has no arguments, so any two instances are equal.
            return obj is NullCond;
        }
        /// <summary>
        /// GetHashCode method.
        /// </summary>
        /// <returns>hash code</returns>
        override public int GetHashCode()
        {
            // Hashes the type so that equal instances always share a hash code, consistent with
            // Equals.
            return GetType().GetHashCode();
        }
        /// <summary>
        /// Validates an object.
        /// </summary>
        /// <param name="obj">any object</param>
        /// <param name="d">domain</param>
        /// <returns>bool</returns>
        override public bool Validate(object obj, Domain.Domain d)
        {
            // Accepts both a CLR null and DBNull, so values from a data reader and from code
            // behave alike; d is ignored.
            return obj == null || obj is DBNull;
        }
        /// <summary>
        /// NeedsOrdered property.
        /// </summary>
        override public bool NeedsOrdered
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// NeedsContains property.
        /// </summary>
        override public bool NeedsContain
        {
            get
            {
                return false;
            }
        }
    }
}
