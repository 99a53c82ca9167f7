/*
 * Represents a rename of an element under a table and column as an operator that is never a query;
 * providers, transforms and channels each handle it through a visit method that passes the
 * instance back to them.
 */
using System;

namespace GuavaData
{
    public class AlterElementRename : Operator
    {
        private string table;
        private string column;
        private string oldName;
        private string newName;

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

        public string OldName
        {
            get { return oldName; }
            set { oldName = value; }
        }

        public string NewName
        {
            get { return newName; }
            set { newName = value; }
        }

        public AlterElementRename(string table, string column, string oldname, string newname)
        {
            this.table = table;
            this.column = column;
            this.oldName = oldname;
            this.newName = newname;
            // A new instance starts with no parent operator.
            this.parent = null;
        }

        public override void NotifyChange(Operator old, Operator newOp)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override bool isQuery
        {
            get { return false; }
        }

        public override SqlText Visit(Provider qv)
        {
            // Double dispatch: the provider's Transform overload for this type builds the SQL
            // text.
            return qv.Transform(this);
        }

        public override void Visit(Transform t, Command c)
        {
            t.Expand(this, c);
        }

        public override Operator Clone()
        {
            // Only the four name fields are copied, so the copy has a null parent.
            return new AlterElementRename(table, column, oldName, newName);
        }

        public override void Visit(Channel c, string table)
        {
            // Here table is the parameter, not the field of the same name.
            c.MapAliases(this, table);
        }
    }
}
