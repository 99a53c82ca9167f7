/*
 * An operator that describes a foreign key from columns of a child table to columns of a parent
 * table, optionally narrowed by equality conditions on each side. Each side keeps index-aligned
 * lists: condition columns with their conditions, and child columns with parent columns. The full
 * constructor copies its inputs and rejects uneven pairs. Clone rebuilds the key through that
 * constructor. The Visit overloads hand the operator to a Provider, Transform or Channel, each of
 * which picks its ForeignKey-specific overload.
 */
using GuavaData.Domain;
using System;
using String = System.String;
using Boolean = System.Boolean;
using System.Collections.Generic;
using System.Linq;

namespace GuavaData
{
    public class ForeignKey : Operator
    {
        /// <summary>
        /// Child side: the referencing table, the columns its conditions test, the conditions
        /// themselves (paired by index with those columns), and the referencing columns, which pair
        /// by index with parentColumns.
        /// </summary>
        private string childTable;
        private List<String> childConditionColumns;
        private List<Condition> childConditions;
        private List<String> childColumns;

        /// <summary>
        /// Parent side mirrors the child side: the referenced table, its condition columns and
        /// conditions, and the referenced columns matched to childColumns by position.
        /// </summary>
        private string parentTable;
        private List<String> parentConditionColumns;
        private List<Condition> parentConditions;
        private List<String> parentColumns;

        public string ChildTable
        {
            get
            {
                return childTable;
            }
            set
            {
                childTable = value;
            }
        }

        /// <summary>
        /// The getter hands out the stored list itself, so a caller that adds to it changes this
        /// key directly; the setter replaces the list without comparing its length to the other
        /// lists.
        /// </summary>
        public List<String> ChildConditionColumns
        {
            get
            {
                return childConditionColumns;
            }
            set
            {
                childConditionColumns = value;
            }
        }

        public List<Condition> ChildConditions
        {
            get
            {
                return childConditions;
            }
            set
            {
                // Every entry must be an equality condition. One non-EQ entry rejects the whole
                // list and leaves the field with its old value. A null list throws in the foreach
                // before anything is stored.
                foreach (Condition c in value)
                    if (c.CondType != ConditionType.EQ)
                        throw new Exception("Foreign key conditions do not support conditions that are not equality conditions.");
                childConditions = value;
            }
        }

        public List<String> ChildColumns
        {
            get
            {
                return childColumns;
            }
            set
            {
                childColumns = value;
            }
        }


        public string ParentTable
        {
            get
            {
                return parentTable;
            }
            set
            {
                parentTable = value;
            }
        }

        public List<String> ParentConditionColumns
        {
            get
            {
                return parentConditionColumns;
            }
            set
            {
                parentConditionColumns = value;
            }
        }

        public List<Condition> ParentConditions
        {
            get
            {
                return parentConditions;
            }
            set
            {
                // Same EQ-only rule as ChildConditions, applied to the parent side.
                foreach (Condition c in value)
                    if (c.CondType != ConditionType.EQ)
                        throw new Exception("Foreign key conditions do not support conditions that are not equality conditions.");
                parentConditions = value;
            }
        }

        public List<String> ParentColumns
        {
            get
            {
                return parentColumns;
            }
            set
            {
                parentColumns = value;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="childTable">Table that has foreign key.</param>
        /// <param name="parentTable">Table that key is from.</param>
        public ForeignKey(string childTable, string parentTable)
        {
            // Starts with empty lists so that columns can be added later with AddColumn or the
            // setters; no count check runs in this constructor.
            parent = null;
            this.childTable = childTable;
            childConditionColumns = new List<String>();
            childConditions = new List<Condition>();
            childColumns = new List<String>();

            this.parentTable = parentTable;
            parentConditionColumns = new List<String>();
            parentConditions = new List<Condition>();
            parentColumns = new List<String>();
        }

        /// <summary>
        /// Full constructor.
        /// </summary>
        /// <param name="childTable">Table that has foreign key.</param>
        /// <param name="childColumns">Keys in table getting key from.</param>
        /// <param name="parentTable">Table that key is from.</param>
        /// <param name="parentColumns">Keys in table that key is from.</param>
        public ForeignKey(string childTable, IEnumerable<String> childConditionColumns, IEnumerable<Condition> childConditions, IEnumerable<String> childColumns, string parentTable, IEnumerable<String> parentConditionColumns, IEnumerable<Condition> parentConditions, IEnumerable<String> parentColumns)
        {
            // Clears the inherited parent link. Each list below is a fresh copy of its argument,
            // so later changes to the caller's collections do not reach this key.
            parent = null;
            this.childTable = childTable;
            this.childConditionColumns = new List<String>(childConditionColumns);
            this.childConditions = new List<Condition>(childConditions);
            this.childColumns = new List<String>(childColumns);

            this.parentTable = parentTable;
            this.parentConditionColumns = new List<String>(parentConditionColumns);
            this.parentConditions = new List<Condition>(parentConditions);
            this.parentColumns = new List<String>(parentColumns);
            
            // Condition columns pair with conditions by index, and child columns pair with parent
            // columns by index; any mismatch fails construction. For example, two child columns
            // with one parent column fail the third check.
            if (this.childConditionColumns.Count != this.childConditions.Count)
                throw new Exception("Child condition column count does not match number of child conditions.");
            if (this.parentConditionColumns.Count != this.parentConditions.Count)
                throw new Exception("Parent condition column count does not match number of parent conditions.");
            if (this.childColumns.Count != this.parentColumns.Count)
                throw new Exception("Number of child columns does not match number of parent columns.");
        }

        public override void NotifyChange(Operator old, Operator newOp)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Reports false because this operator is a schema definition, not a query.
        /// </summary>
        public override bool isQuery
        {
            get { return false; }
        }

        /// <summary>
        /// Double dispatch: the provider's ForeignKey overload of Transform produces the SQL text
        /// for this key.
        /// </summary>
        public override SqlText Visit(Provider qv)
        {
            return qv.Transform(this);
        }

        /// <summary>
        /// Hands itself, together with the command it belongs to, to the transform's ForeignKey
        /// overload of Expand.
        /// </summary>
        public override void Visit(Transform t, Command c)
        {
            t.Expand(this, c);
        }

        public override Operator Clone()
        {
            // Goes through the full constructor, so the copy gets its own lists but shares the
            // Condition objects and strings. The count checks also run again, so lists made uneven
            // through the setters make Clone throw.
            return new ForeignKey(childTable, childConditionColumns, childConditions, childColumns, parentTable, parentConditionColumns, parentConditions, parentColumns);
        }

        /// <summary>
        /// This method adds a single key to the foreign key list.
        /// </summary>
        /// <param name="childColumn">Column in child table.</param>
        /// <param name="parentColumn">Column in parent table.</param>
        public void AddColumn(string childColumn, string parentColumn)
        {
            // Adds to both sides together so each child column keeps the same index as its parent
            // column. For example, after AddColumn("a","x") and AddColumn("b","y"), index 1 pairs
            // b with y.
            childColumns.Add(childColumn);
            parentColumns.Add(parentColumn);
        }

        /// <summary>
        /// Calls the Channel's MapAliases method.
        /// </summary>
        /// <param name="c">Channel to pass to.</param>
        /// <param name="table">Name to pass.</param>
        public override void Visit(Channel c, string table)
        {
            // Double dispatch into the channel's ForeignKey overload of MapAliases; the table name
            // is passed through unchanged.
            c.MapAliases(this, table);
        }

        /// <summary>
        /// A toString that states action and children tables.
        /// </summary>
        /// <returns>String representation of the sql query.</returns>
        public override string ToString()
        {
            // For child Orders and parent Customers this yields "Add Foreign Key: Orders ->
            // Customers"; columns and conditions are left out.
            return "Add Foreign Key: " + childTable + " -> " + parentTable;
        }

    }
}
