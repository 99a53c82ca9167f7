/*
 * Base for two-child operators: it links both children back to itself and builds the exposed
 * column and domain lists once, at construction.
 */
using System;
using System.Collections.Generic;

namespace GuavaData
{
    /// <summary>
    /// An operator over two children: it exposes the first child's columns, then those of the
    /// second that the first lacks.
    /// </summary>
    public abstract class BinaryOperator : Operator
    {
        protected Operator child1;
        protected Operator child2;

        public Operator Child1 { get { return child1; } }
        public Operator Child2 { get { return child2; } }

        protected BinaryOperator(Operator child1, Operator child2)
        {
            this.child1 = child1;
            this.child2 = child2;
            child1.parent = this;
            child2.parent = this;
            exposedColumns = new List<string>(child1.exposedColumns);
            exposedDomains = new List<Domain.Domain>(child1.exposedDomains);
            // Names are matched exactly and the first child's domain wins: [a, b] and [b, c]
            // expose [a, b, c].
            for (int i = 0; i < child2.exposedColumns.Count; i++)
            {
                if (exposedColumns.Contains(child2.exposedColumns[i])) continue;
                exposedColumns.Add(child2.exposedColumns[i]);
                exposedDomains.Add(child2.exposedDomains[i]);
            }
        }

        /// <summary>
        /// Only the first match is replaced, and an unknown old operator leaves both the children
        /// and newOp untouched.
        /// </summary>
        public override void NotifyChange(Operator old, Operator newOp)
        {
            if (child1 == old) child1 = newOp;
            else if (child2 == old) child2 = newOp;
            else return;
            newOp.parent = this;
        }
    }
}
