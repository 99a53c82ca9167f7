/*
 * Represents a schema command that adds one column with a given domain to a named table. Through
 * its three Visit overrides it hands itself to a Provider to become SQL text, to a Transform to be
 * rewritten, and to a Channel to map aliases. isQuery returns false, so it counts as an update
 * rather than a query.
 */
using System;

namespace GuavaData
{
    public class AddColumn : Operator
    {
        private string table;
        private string column;
        private Domain.Domain domain;

        public string Table
        {
            get { return table; }
            set { table = value; }
        }

        public string Column
        {
            get { return column; }
            set { column = value; }
        }

        public Domain.Domain Domain
        {
            get { return domain; }
            set { domain = value; }
        }

        public AddColumn(string table, string column, Domain.Domain domain)
        {
            this.table = table;
            this.column = column;
            this.domain = domain;
            // A new command has no enclosing operator; parent stays null until a tree that holds
            // it sets it.
            this.parent = null;
        }

        public override void NotifyChange(Operator old, Operator newOp)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public override bool isQuery { get { return false; } }

        /// <summary>
        /// Because `this` is statically AddColumn here, the compiler picks the AddColumn overload
        /// of Provider.Transform rather than the general Operator one used by the base Visit.
        /// </summary>
        public override SqlText Visit(Provider qv)
        {
            return qv.Transform(this);
        }

        /// <summary>
        /// Selects the Expand(AddColumn, Command) overload, so a transform such as HSplit can
        /// rewrite the command.
        /// </summary>
        public override void Visit(Transform t, Command c)
        {
            t.Expand(this, c);
        }

        public override Operator Clone()
        {
            // The clone gets the same Domain object, not a copy of it.
            return new AddColumn(table, column, domain);
        }

        public override void Visit(Channel c, string table)
        {
            c.MapAliases(this, table);
        }
    }
}
