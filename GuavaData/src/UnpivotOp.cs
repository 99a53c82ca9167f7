/*
 * Turns a child operator's columns into attribute/value rows and exposes three columns: the first
 * fold column, the attribute column and the value column. The constructor links the child back to
 * this node through its parent field, and NotifyChange moves that link when a transform swaps the
 * child out. A Provider, a Transform and a Channel each reach the node through a Visit overload
 * that hands it to their own typed method.
 */
using System;
using System.Collections.Generic;

namespace GuavaData
{
    /// <summary>
    /// Turns columns into attribute/value rows. The first fold column is the row key; the other
    /// columns of the child are folded into the attribute column AttCol and the value column
    /// ValCol.
    /// </summary>
    public class UnpivotOp : Operator
    {
        private Operator child;
        private List<string> foldColumns;
        private string attCol, valCol, newAlias;

        public Operator Child { get { return child; } }
        public List<string> FoldColumns { get { return foldColumns; } }
        public string AttCol { get { return attCol; } }
        public string ValCol { get { return valCol; } }
        public string NewAlias { get { return newAlias; } }

        public UnpivotOp(Operator child, IEnumerable<string> foldColumns, string attCol, string valCol, Domain.Domain attDomain, Domain.Domain valDomain, string newAlias)
        {
            this.child = child;
            child.parent = this;
            // The fold columns are copied, so later changes to the caller's collection leave this
            // node unchanged.
            this.foldColumns = new List<string>(foldColumns);
            this.attCol = attCol;
            this.valCol = valCol;
            this.newAlias = newAlias;
            exposedColumns = new List<string> { this.foldColumns[0], attCol, valCol };
            // The first fold column keeps the child's domain for it; it must be among the child's
            // exposed columns, and the fold list must be non-empty, or the list indexer throws.
            exposedDomains = new List<Domain.Domain> { child.exposedDomains[child.exposedColumns.IndexOf(this.foldColumns[0])], attDomain, valDomain };
        }

        public override void NotifyChange(Operator old, Operator newOp)
        {
            // Only the current child is replaced; a call naming any other operator does nothing.
            if (child == old)
            {
                child = newOp;
                newOp.parent = this;
            }
        }

        public override Operator Clone()
        {
            // Slots 1 and 2 hold the attribute and value domains given at construction; the key
            // domain is looked up again from the cloned child.
            return new UnpivotOp(child.Clone(), foldColumns, attCol, valCol, exposedDomains[1], exposedDomains[2], newAlias);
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
