/*
 * Describes renaming one column of a table as an operator node that carries the table name and the
 * column's old and new names. It is never a query. Each visitor it accepts calls back into its own
 * handler for this type: Provider.Transform builds SQL text, Transform.Expand works with a
 * Command, and Channel.MapAliases takes a table name.
 */
namespace GuavaData
{
    using System;

    public class AlterColumnRename : Operator
    {
        private string table;
        private string oldName;
        private string newName;

        public string Table
        {
            get { return this.table; }
            set { this.table = value; }
        }

        public string OldName
        {
            get { return this.oldName; }
            set { this.oldName = value; }
        }

        public string NewName
        {
            get { return this.newName; }
            set { this.newName = value; }
        }

        public AlterColumnRename(string table, string oldname, string newname)
        {
            this.table = table;
            this.oldName = oldname;
            this.newName = newname;
            // The node starts with no parent, and Clone builds its copy through this constructor,
            // so a copy never has one either.
            this.parent = null;
        }

        public override void NotifyChange(Operator old, Operator newOp)
        {
            // Every call throws.
            throw new Exception("The method or operation is not implemented.");
        }

        public override bool isQuery
        {
            get { return false; }
        }

        /// <summary>
        /// Visit for SQL generation
        /// </summary>
        public override SqlText Visit(Provider qv)
        {
            // This overload picks the Provider handler written for this type and returns its SQL
            // text unchanged.
            return (qv.Transform(this));
        }

        /// <summary>
        /// Visit for index adjustment
        /// </summary>
        public override void Visit(Transform t, Command c)
        {
            t.Expand(this, c);
        }

        public override Operator Clone()
        {
            return (new AlterColumnRename(this.table, this.oldName, this.newName));
        }

        public override void Visit(Channel c, string table)
        {
            // The given table name goes straight to the Channel with this node.
            c.MapAliases(this, table);
        }
    }
}
