/*
 * Holds two query trees as children, each linked back through parent so that a transform can swap
 * either one.
 */
using System;

namespace GuavaData
{
    /// <summary>
    /// Compares the results of two queries.
    /// </summary>
    public class Check : Operator
    {
        private Operator query1;
        private Operator query2;

        public Operator Query1 { get { return query1; } }
        public Operator Query2 { get { return query2; } }

        public Check(Operator query1, Operator query2)
        {
            this.query1 = query1;
            this.query2 = query2;
            query1.parent = this;
            query2.parent = this;
        }

        /// <summary>
        /// Each query is tested separately, so both change if both are old, and newOp gets this as
        /// its parent even when neither matched.
        /// </summary>
        public override void NotifyChange(Operator old, Operator newOp)
        {
            if (query1 == old) query1 = newOp;
            if (query2 == old) query2 = newOp;
            newOp.parent = this;
        }

        public override Operator Clone()
        {
            return new Check(query1.Clone(), query2.Clone());
        }

        public override SqlText Visit(Provider qv)
        {
            return qv.Transform(this);
        }

        public override void Visit(Transform t, Command c)
        {
            t.Expand(this, c);
        }
    }
}
