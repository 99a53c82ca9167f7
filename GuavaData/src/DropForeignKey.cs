/*
 * Schema command with no state of its own; each Visit passes it to the provider's or transform's
 * overload for DropForeignKey, which decides what it does.
 */
using System;

namespace GuavaData
{
    /// <summary>
    /// Schema command that asks for the foreign keys to be processed again.
    /// </summary>
    public class DropForeignKey : Operator
    {
        public override bool isQuery
        {
            get { return false; }
        }

        public override void NotifyChange(Operator old, Operator newOp)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override Operator Clone()
        {
            // With no fields to copy, a new instance is a full copy.
            return new DropForeignKey();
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
