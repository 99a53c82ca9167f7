/*
 * Conditions are built through NewCondition, which picks a subclass by ConditionType. Each
 * subclass checks its argument count, renders SQL with Common.Wrap and tests a value in memory
 * through Validate, and CompareCond and BetweenCond share CompareCond.Compare for ordering. Equals
 * and GetHashCode work on type and arguments, so two conditions built alike are equal.
 * NeedsOrdered is true for the ordering tests and BETWEEN, and NeedsContain only for CONTAINS.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GuavaData
{
    /// <summary>
    /// A condition on a column, as a Filter, Update, Delete or ForeignKey holds it. ToString gives
    /// the SQL that follows the column name, such as " IS NULL" or " = 'a'".
    /// </summary>
    public abstract class Condition
    {
        /// <summary>
        /// The exact argument count the subclass's constructor demands.
        /// </summary>
        public abstract int NumArgs { get; }
        public abstract List<object> Args { get; }
        public abstract ConditionType CondType { get; }
        public abstract bool Validate(object obj, Domain.Domain d);
        public abstract bool NeedsOrdered { get; }
        public abstract bool NeedsContain { get; }

        /// <summary>
        /// Params form of the overload below; NewCondition(ConditionType.EQ, 5) gives a CompareCond
        /// on 5.
        /// </summary>
        public static Condition NewCondition(ConditionType type, params object[] args)
        {
            return NewCondition(type, new List<object>(args));
        }

        public static Condition NewCondition(ConditionType type, List<object> args)
        {
            // EQ, NEQ, GT, GE, LT, LE and any value not listed here fall to CompareCond.
            switch (type)
            {
                case ConditionType.ISNULL: return new NullCond(args);
                case ConditionType.ISNOTNULL: return new NotNullCond(args);
                case ConditionType.ARB: return new ARBCond(args);
                case ConditionType.BETWEEN: return new BetweenCond(args);
                case ConditionType.CONTAINS: return new ContainsCond(args);
                default: return new CompareCond(type, args);
            }
        }
    }

    /// <summary>
    /// A comparison of the column with one value: EQ, NEQ, GT, GE, LT or LE.
    /// </summary>
    class CompareCond : Condition
    {
        ConditionType type;
        object arg1;

        public CompareCond(ConditionType type, List<object> args)
        {
            this.type = type;
            // A wrong count throws before any argument is read; EQ with no arguments, for example,
            // fails with an expected count of 1.
            if (args.Count != NumArgs)
                throw new ConditionException("You have specified the wrong number of conditions (" + args.Count + ") for a " + type + " predicate.", NumArgs);
            arg1 = args[0];
        }

        override public string ToString()
        {
            string op;
            switch (type)
            {
                case ConditionType.EQ: op = " = "; break;
                case ConditionType.NEQ: op = " <> "; break;
                case ConditionType.GT: op = " > "; break;
                case ConditionType.GE: op = " >= "; break;
                case ConditionType.LT: op = " < "; break;
                // Reached by LE and by any type not named above.
                default: op = " <= "; break;
            }
            return op + Common.Wrap(arg1);
        }

        override public int NumArgs
        {
            get { return 1; }
        }

        override public List<object> Args
        {
            // A fresh list each time, so changing it leaves the condition as it was.
            get { return new List<object>(NumArgs) { arg1 }; }
        }

        override public ConditionType CondType
        {
            get { return type; }
        }

        override public bool Equals(object obj)
        {
            // The type counts, so EQ 5 and NEQ 5 differ; the static Equals handles a null argument
            // on either side.
            return (obj is CompareCond) && (obj as CompareCond).type == type && Equals((obj as CompareCond).arg1, arg1);
        }

        override public int GetHashCode()
        {
            // Equal conditions share type and argument, so they hash alike.
            return GetType().GetHashCode() + type.GetHashCode() + (arg1 == null ? 0 : arg1.GetHashCode());
        }

        /// <summary>
        /// Null holds no comparison; values of other types are compared as numbers where both read
        /// as one, else as their text.
        /// </summary>
        override public bool Validate(object obj, Domain.Domain d)
        {
            // Null or DBNull fails every comparison, even NEQ.
            if (obj == null || obj is DBNull) return false;
            int cmp = Compare(obj, arg1);
            switch (type)
            {
                case ConditionType.EQ: return cmp == 0;
                case ConditionType.NEQ: return cmp != 0;
                case ConditionType.GT: return cmp > 0;
                case ConditionType.GE: return cmp >= 0;
                case ConditionType.LT: return cmp < 0;
                default: return cmp <= 0;
            }
        }

        internal static int Compare(object a, object b)
        {
            // Same-type comparables use CompareTo, so the strings "3" and "10" compare as text and
            // "10" sorts first. The int 3 and the string "10" differ in type, both parse, and
            // compare as 3 < 10.
            if (a is IComparable && a.GetType() == b.GetType())
                return (a as IComparable).CompareTo(b);
            double x, y;
            // Invariant culture makes "1.5" parse the same under any machine locale.
            if (double.TryParse(Convert.ToString(a, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                && double.TryParse(Convert.ToString(b, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                return x.CompareTo(y);
            // Used when either value does not read as a number: "b" against 2 compares "b" with
            // "2" ordinally.
            return string.CompareOrdinal(a.ToString(), b.ToString());
        }

        override public bool NeedsOrdered
        {
            // Only equality and inequality need no ordering.
            get { return type != ConditionType.EQ && type != ConditionType.NEQ; }
        }

        override public bool NeedsContain
        {
            get { return false; }
        }
    }

    /// <summary>
    /// The column lies between two values, both included.
    /// </summary>
    class BetweenCond : Condition
    {
        object arg1, arg2;

        public BetweenCond(List<object> args)
        {
            if (args.Count != NumArgs)
                throw new ConditionException("You have specified the wrong number of conditions (" + args.Count + ") for a between predicate.", NumArgs);
            // Order matters: arg1 is the lower bound and arg2 the upper.
            arg1 = args[0];
            arg2 = args[1];
        }

        override public string ToString()
        {
            return " BETWEEN " + Common.Wrap(arg1) + " AND " + Common.Wrap(arg2);
        }

        override public int NumArgs
        {
            get { return 2; }
        }

        override public List<object> Args
        {
            get { return new List<object>(NumArgs) { arg1, arg2 }; }
        }

        override public ConditionType CondType
        {
            get { return ConditionType.BETWEEN; }
        }

        override public bool Equals(object obj)
        {
            // Bounds compare in order, so (1, 5) and (5, 1) are not equal.
            return (obj is BetweenCond) && Equals((obj as BetweenCond).arg1, arg1) && Equals((obj as BetweenCond).arg2, arg2);
        }

        override public int GetHashCode()
        {
            return GetType().GetHashCode() + (arg1 == null ? 0 : arg1.GetHashCode()) + (arg2 == null ? 0 : arg2.GetHashCode());
        }

        override public bool Validate(object obj, Domain.Domain d)
        {
            if (obj == null || obj is DBNull) return false;
            // Both bounds are included: with 1 and 5, the value 5 passes and 6 fails.
            return CompareCond.Compare(obj, arg1) >= 0 && CompareCond.Compare(obj, arg2) <= 0;
        }

        override public bool NeedsOrdered
        {
            get { return true; }
        }

        override public bool NeedsContain
        {
            get { return false; }
        }
    }

    /// <summary>
    /// The column's text contains the given text.
    /// </summary>
    class ContainsCond : Condition
    {
        object arg1;

        public ContainsCond(List<object> args)
        {
            if (args.Count != NumArgs)
                throw new ConditionException("You have specified the wrong number of conditions (" + args.Count + ") for a contains predicate.", NumArgs);
            arg1 = args[0];
        }

        override public string ToString()
        {
            // The argument gets % on both sides before Common.Wrap, so "ab" becomes the pattern
            // %ab%.
            return " LIKE " + Common.Wrap("%" + arg1 + "%");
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
            get { return ConditionType.CONTAINS; }
        }

        override public bool Equals(object obj)
        {
            return (obj is ContainsCond) && Equals((obj as ContainsCond).arg1, arg1);
        }

        override public int GetHashCode()
        {
            return GetType().GetHashCode() + (arg1 == null ? 0 : arg1.GetHashCode());
        }

        override public bool Validate(object obj, Domain.Domain d)
        {
            if (obj == null || obj is DBNull) return false;
            // The in-memory test is a case-sensitive ordinal substring match on the two values'
            // text.
            return obj.ToString().Contains(arg1.ToString());
        }

        override public bool NeedsOrdered
        {
            get { return false; }
        }

        override public bool NeedsContain
        {
            get { return true; }
        }
    }

    public class ConditionException : Exception
    {
        /// <summary>
        /// The message tells the argument count that was given; expectedArgCount is the one the
        /// condition needs.
        /// </summary>
        public ConditionException(string message, int expectedArgCount)
            : base(message)
        {
        }
    }
}
