/*
 * Describes removing one element from a column of a table as a non-query operator, holding just
 * the three names. Providers, transforms and channels reach it through the Visit overloads. Each
 * overload passes the operator back to the matching handler, so the right handler is chosen by
 * this type.
 */
using System;

namespace GuavaData
{
    /// <summary>
    /// Represents an delete operation
    /// </summary>
    public class DropElement : Operator
    {
        private string table;
        /// <summary>
        /// Table specified in the operator
        /// </summary>
        public string Table
        {
            get { return table; }
            set { table = value; }
        }
        private string column;
        /// <summary>
        /// Column specified in the operator
        /// </summary>
        public string Column
        {
            get { return column; }
            set { column = value; }
        }
        private string element;
        /// <summary>
        /// Element specified in the operator
        /// </summary>
        public string Element
        {
            get { return element; }
            set { element = value; }
        }
        public DropElement(String table, string column, string element)
        {
            this.table = table;
            this.column = column;
            this.element = element;
        }

        public override void NotifyChange(Operator old, Operator newOp)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        public override bool isQuery
        {
            // As a non-query, this operator does not produce rows.
            get { return false; }
        }
        public override SqlText Visit(Provider qv)
        {
            return qv.Transform(this);
        }

        override public void Visit(Transform t, Command c)
        {
            t.Expand(this, c);
        }

        override public Operator Clone()
        {
            // The copy holds the same three names; strings are immutable, so sharing them is
            // enough.
            return new DropElement(table, column, element);
        }
        override public void Visit(Channel c, string table)
        {
            c.MapAliases(this, table);
        }
    }
}
