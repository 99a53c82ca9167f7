/*
 * Carries the table, column and new element of one enumerated-domain addition as a non-query
 * operator. Visit hands it to a Provider for SQL or to a Transform for rewriting, and each call
 * resolves to the overload that takes an AddElement.
 */
using System;

namespace GuavaData
{
    /// <summary>
    /// Schema command that adds an element to the enumerated domain of a column.
    /// </summary>
    public class AddElement : Operator
    {
        private string table;
        private string column;
        private string element;

        /// <summary>
        /// Only Table has a setter, so the target table can change after construction while Column
        /// and Element stay as built.
        /// </summary>
        public string Table
        {
            get { return table; }
            set { table = value; }
        }

        public string Column { get { return column; } }
        public string Element { get { return element; } }

        public AddElement(string table, string column, string element)
        {
            this.table = table;
            this.column = column;
            this.element = element;
        }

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
            return new AddElement(table, column, element);
        }

        public override SqlText Visit(Provider qv)
        {
            return qv.Transform(this);
        }

        public override void Visit(Transform t, Command c)
        {
            t.Expand(this, c);
        }

        /// <summary>
        /// Gives the element alone, without its table or column.
        /// </summary>
        public override string ToString()
        {
            return element;
        }
    }
}
