/*
 * Holds one comparison argument for a Select condition and tests whether a value is strictly
 * greater than it. The constructor checks the argument count against NumArgs, and Validate picks a
 * typed comparison from the domain's name. Equals and GetHashCode depend only on the type and the
 * stored argument, so two instances with equal arguments compare equal and hash alike.
 */
using System;
using System.Collections.Generic;

namespace GuavaData
{
    /// <summary>
    /// A "a-thing-that-is-greater-than-a-specified-thing" (a->b) condition for use in a Select.
    /// </summary>
    class ARBCond : Condition
    {
        /// <summary>
        /// The single bound that values are compared against; it is kept as a plain object and cast
        /// to the domain's type only inside Validate.
        /// </summary>
        object arg1;
        /// <summary>
        /// Constructs an ARB condition with a specified argument.
        /// </summary>
        /// <param name="args">argument</param>
        public ARBCond(List<Object> args)
        {
            // Exactly one argument is accepted; an empty or longer list raises ConditionException
            // with the expected count of 1.
            if (args.Count != NumArgs)
                throw new ConditionException("You have specified the wrong number of conditions (" + args.Count + ") for a ARB predicate.", NumArgs);
            arg1 = args[0];
        }
        /// <summary>
        /// ToString method.
        /// </summary>
        /// <returns>arg1</returns>
        override public string ToString()
        {
            // The invariant culture keeps the text the same on every machine, so a decimal or date
            // argument does not pick up a local separator.
            return System.Convert.ToString(arg1, System.Globalization.CultureInfo.InvariantCulture);
        }
        override public int NumArgs
        {
            get { return 1; }
        }
        override public List<object> Args
        {
            get { return new List<object>(NumArgs) { arg1 }; }
        }
        override public ConditionType CondType
        {
            get { return ConditionType.ARB; }
        }
        /// <summary>
        /// compares objects
        /// </summary>
        /// <returns>bool</returns>
        override public bool Equals(Object obj)
        {
            return (obj is ARBCond) && (obj as ARBCond).arg1.Equals(arg1);
        }
        /// <summary>
        /// GetHashCode method
        /// </summary>
        /// <returns>hash code</returns>
        override public int GetHashCode()
        {
            return GetType().GetHashCode() + arg1.GetHashCode();
        }
        /// <summary>
        /// Validates an object.
        /// </summary>
        /// <param name="obj">any object</param>
        /// <param name="d">domain</param>
        /// <returns>bool</returns>
        override public bool Validate(Object obj, Domain.Domain d)
        {
            // The domain is chosen by its string name. Each case unboxes both values to the same
            // type, so a boxed value must be exactly that type or the cast throws. For example,
            // under "Integer", obj 7 and arg1 5 give 7 > 5, which is true.
            switch (d.ToString())
            {
                case "TinyInteger":
                    return ((byte)obj) > (byte)arg1;
                case "SmallInteger":
                    return ((short)(obj)) > (short)arg1;
                case "Integer":
                case "IntegerInterval":
                    return ((int)(obj)) > (int)arg1;
                case "BigInteger":
                    return ((long)(obj)) > (long)arg1;
                case "String":
                    // CompareTo returns a positive number only when obj sorts after arg1, so an
                    // equal string gives false.
                    return ((string)(obj)).CompareTo((string)arg1) > 0;
                case "Numeric":
                    return ((decimal)(obj)) > (decimal)arg1;
                case "DateTime":
                    return ((DateTime)(obj)).CompareTo((DateTime)arg1) > 0;
                default:
                    // Any other domain name makes the condition fail for every value.
                    return false;
            }
        }
        /// <summary>
        /// NeedsOrdered property
        /// </summary>
        override public bool NeedsOrdered
        {
            get
            {
                // Returning true marks this condition as one that needs a domain with an ordering.
                return true;
            }
        }
        /// <summary>
        /// NeedsContains property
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
