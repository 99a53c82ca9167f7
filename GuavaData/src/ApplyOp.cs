/*
 * Wraps one child and exposes the child's columns without the inputs, followed by the outputs with
 * the function's output domains. The child links back through parent, so a replacement of it
 * arrives through NotifyChange.
 */
using System;
using System.Collections.Generic;

namespace GuavaData
{
    /// <summary>
    /// Replaces the input columns of its child by the outputs of a function applied to them.
    /// </summary>
    public class ApplyOp : Operator
    {
        private Operator child;
        private Function f;
        private List<string> input;
        private List<string> output;

        public Operator Child { get { return child; } }
        public Function F { get { return f; } }
        public IEnumerable<string> Input { get { return input; } }
        public List<string> Output { get { return output; } }

        public ApplyOp(Operator child, Function f, IEnumerable<string> input, IEnumerable<string> output)
        {
            this.child = child;
            child.parent = this;
            this.f = f;
            this.input = new List<string>(input);
            this.output = new List<string>(output);
            exposedColumns = new List<string>();
            exposedDomains = new List<Domain.Domain>();
            // Example: a child exposing [id, a, b], with input [a, b] and output [m], gives [id,
            // m]; names are matched exactly.
            for (int i = 0; i < child.exposedColumns.Count; i++)
            {
                if (this.input.Contains(child.exposedColumns[i])) continue;
                exposedColumns.Add(child.exposedColumns[i]);
                exposedDomains.Add(child.exposedDomains[i]);
            }
            exposedColumns.AddRange(this.output);
            exposedDomains.AddRange(f.outputs);
        }

        /// <summary>
        /// A call for any operator other than the current child is ignored.
        /// </summary>
        public override void NotifyChange(Operator old, Operator newOp)
        {
            if (child == old)
            {
                child = newOp;
                newOp.parent = this;
            }
        }

        public override Operator Clone()
        {
            // The child subtree is cloned, while the function object is shared.
            return new ApplyOp(child.Clone(), f, input, output);
        }

        public override SqlText Visit(Provider qv)
        {
            return qv.Transform(this);
        }

        public override void Visit(Transform t, Command c)
        {
            t.Expand(this, c);
        }

        public override void Visit(Channel c, string table)
        {
            c.MapAliases(this, table);
        }
    }
}
