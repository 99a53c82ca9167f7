/*
 * Operator describing the removal of one named column from one named table. isQuery is false,
 * marking it as a schema change. It hands itself to a Provider, Transform or Channel so that each
 * visitor picks its DropColumn overload.
 */
using System;

namespace GuavaData {
    public class DropColumn : Operator {
        private string table;
        private string column;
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
        public DropColumn(string table, string column) {
            this.table = table;
            this.column = column;
        }

        public override void NotifyChange(Operator old, Operator newOp) {
            throw new Exception("The method or operation is not implemented.");
        }

        public override bool isQuery {
            get {
                return false;
            }
        }

        public override SqlText Visit(Provider qv) {
            // Passing this as its concrete type makes overload resolution on the visitor choose
            // the DropColumn-specific method.
            return qv.Transform(this);
        }

        public override void Visit(Transform t, Command c) {
            t.Expand(this, c);
        }

        public override Operator Clone() {
            // The copy gets the same table and column strings, and no child operators need
            // cloning.
            return new DropColumn(table, column);
        }
        public override void Visit(Channel c, string table) {
            c.MapAliases(this, table);
        }
    }
}
