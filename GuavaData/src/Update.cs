using System;
using System.Collections.Generic;

namespace GuavaData
{
    /// <summary>
    /// Sets columns of a table to the values of its child, on the rows that meet every condition.
    /// CondColumns and Conditions are matched by index.
    /// </summary>
    public class Update : Operator
    {
        private string table;
        private List<string> columns;
        private List<string> condColumns;
        private List<Condition> conditions;
        private Operator child;

        public string Table
        {
            get { return table; }
            set { table = value; }
        }

        public List<string> Columns { get { return columns; } }
        public List<string> CondColumns { get { return condColumns; } }
        public List<Condition> Conditions { get { return conditions; } }
        public Operator Child { get { return child; } }

        public Update(string table, IEnumerable<string> columns, Operator child)
            : this(table, new List<string>(), new List<Condition>(), new List<string>(columns), child)
        {
        }

        public Update(string table, List<string> condColumns, List<Condition> conditions, List<string> columns, Operator child)
        {
            this.table = table;
            this.condColumns = new List<string>(condColumns);
            this.conditions = new List<Condition>(conditions);
            this.columns = new List<string>(columns);
            this.child = child;
            child.parent = this;
        }

        public void AddCondition(string column, Condition condition)
        {
            condColumns.Add(column);
            conditions.Add(condition);
        }

        public string ConditionString
        {
            get
            {
                List<string> conds = new List<string>();
                for (int i = 0; i < condColumns.Count; i++)
                    conds.Add(condColumns[i] + conditions[i].ToString());
                return String.Join(" AND ", conds.ToArray());
            }
        }

        /// <summary>
        /// Values that come from a query, not from a constant row, are joined to the table.
        /// </summary>
        public bool needJoin
        {
            get { return !(child is RowConstant); }
        }

        /// <summary>
        /// The query's row is joined to every row of the table; the conditions pick the rows.
        /// </summary>
        public string JoinString
        {
            get { return "1=1"; }
        }

        public override bool isQuery
        {
            get { return false; }
        }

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
            return new Update(table, condColumns, conditions, columns, child.Clone());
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
