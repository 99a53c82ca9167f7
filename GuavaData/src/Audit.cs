/*
 * Adds change tracking to chosen tables by rewriting commands as they pass through this transform.
 * A tracked table is created with two extra date-time columns. An insert fills the add column with
 * the transaction's time. A delete becomes an update that stamps the delete column, so rows are
 * never removed. Process records that time once before the base transform visits the commands, so
 * every expansion in one transaction uses the same value. Renames of tracked tables or of the
 * audit columns are followed in the stored state, names that would clash with the audit columns
 * are refused, and ToXElement and FromXElement carry the settings to and from XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data;

using System.Xml.Linq;
using GuavaData.Domain;

/// <summary>
/// The Audit class performs a version of SQL Server's change tracking, which was discontinued in non-Enterprise versions.
/// The Audit object is constructed with a list of tables to be tracked by Guava.
/// 
/// Update: added a deleted column to be added by Guava as well
/// 
/// </summary>

namespace GuavaData
{
    /// <summary>
    /// Transform that can also report the semantic units it adds to a table; the default adds
    /// nothing to the list, so only transforms that change a table's shape need to override
    /// BuildUnits.
    /// </summary>
    public abstract class SemanticTransform : Transform
    {
        public virtual void BuildUnits(string table, List<SemanticUnit> ls)
        { }
    }

    public class Audit : SemanticTransform
    {
        #region Properties
        /// <summary>
        /// The setter keeps the given list by reference, so the table rename expansion later edits
        /// that same list in place.
        /// </summary>
        public List<string> Tables
        {
            get
            {
                return tables;
            }
            set
            {
                tables = value;
            }
        }
        #endregion
        #region Members
        private List<string> tables;
        /// <summary>
        /// Columns of each tracked table as given at creation, before the audit columns are
        /// appended; kept current when columns or tables are renamed.
        /// </summary>
        private Dictionary<string, List<string>> tableColumns;

        /// <summary>
        /// One name pair serves every tracked table, so renaming the add or delete column in any
        /// tracked table changes it for all of them.
        /// </summary>
        private string addColumn;
        private string deleteColumn;

        /// <summary>
        /// Extra columns per table that are appended after the audit columns; this class only reads
        /// these entries and moves them on renames.
        /// </summary>
        private Dictionary<string, List<Guava>> deprecatedColumns;

        /// <summary>
        /// Set by Process before any expansion runs; Expand(Delete) and Expand(Insert) read it.
        /// </summary>
        private System.DateTime now;
        #endregion

        #region Constructor
        /// <summary>
        /// Defaults give the column names added and deleted and an empty table list.
        /// </summary>
        public Audit()
        {
            tables = new List<string>();
            tableColumns = new Dictionary<string, List<string>>();
            addColumn = "added";
            deleteColumn = "deleted";

            deprecatedColumns = new Dictionary<string, List<Guava>>();
        }
        /// <summary>
        /// The default constructor runs first and these assignments replace its values. The name
        /// check comes after the assignments, so passing the same name for both columns throws.
        /// </summary>
        public Audit(List<string> tablesToAudit, string addColumn, string deleteColumn) : this()
        {
            tables = tablesToAudit;
            this.addColumn = addColumn;
            this.deleteColumn = deleteColumn;
            if (addColumn == deleteColumn) throw new Exception("Audit: cannot name the add and delete columns to the same name.");
        }
        #endregion

        #region Transform Methods
        /// <summary>
        /// A tracked table reports the add and delete columns as new date-time units, then one unit
        /// per deprecated column; an untracked table adds nothing to the list.
        /// </summary>
        public override void BuildUnits(string table, List<SemanticUnit> ls)
        {
            if(tables.Contains(table))
            {
                ls.Add(new AddColumnUnit(addColumn, new Domain.DateTime()));
                ls.Add(new AddColumnUnit(deleteColumn, new Domain.DateTime()));
                if (deprecatedColumns.ContainsKey(table))
                    foreach (Guava g in deprecatedColumns[table])
                        ls.Add(new DeprecatedColumnUnit(g));
            }
        }

        public override DataSet Process(Transaction o)
        {
            // A single timestamp per transaction gives every row touched by it the same added or
            // deleted time.
            now = System.DateTime.Now;
            return base.Process(o);
        }

        internal override void Expand(AddColumn ac, Command c)
        {
            if (!tables.Contains(ac.Table)) return;
            // A user column with an audit column's name would collide with the column added at
            // table creation.
            if (ac.Column == addColumn || ac.Column == deleteColumn) throw new DDLSideEffectException("Audit operator already tries to add a column named " + ac.Column + ".");
        }

        internal override void Expand(AddTable at, Command c)
        {
            if (!tables.Contains(at.Table)) return;
            //Save the table's columns
            tableColumns[at.Table] = new List<string>(at.Columns);

            // The column list was copied before this point, so the saved list excludes the audit
            // columns appended here.
            at.AddColumn(addColumn, new Domain.DateTime(), true);
            at.AddColumn(deleteColumn, new Domain.DateTime(), true);
            if (deprecatedColumns.ContainsKey(at.Table))
            {
                foreach (Guava g in deprecatedColumns[at.Table])
                    at.AddColumn(g.GName, g.GDomain, false);
            }
            // Deleted rows stay in the table because Expand(Delete) turns them into updates. A key
            // reinserted after a delete would then appear twice, so primary key enforcement is
            // switched off for tracked tables.
            at.EnforcePrimaryKey = false;
        }
        internal override void Expand(AlterColumnRename acr, Command c)
        {
            if (!tables.Contains(acr.Table)) return;
            // Renaming a user column to an audit column's name would leave two columns with that
            // name.
            if (acr.NewName == addColumn || acr.NewName == deleteColumn) throw new DDLSideEffectException("Audit operator already tries to add a column named " + acr.NewName + ".");
            //Column column name can change if addColumn or deleteColumn is changed.
            if (acr.OldName == addColumn) addColumn = acr.NewName;
            else if (acr.OldName == deleteColumn) deleteColumn = acr.NewName;
            else if (tableColumns.ContainsKey(acr.Table))
            {
                // Remove then Add moves the renamed column to the end of the saved list.
                tableColumns[acr.Table].Remove(acr.OldName);
                tableColumns[acr.Table].Add(acr.NewName);
            }
            if (deprecatedColumns.ContainsKey(acr.OldName))
            {
                deprecatedColumns[acr.NewName] = deprecatedColumns[acr.OldName];
                deprecatedColumns.Remove(acr.OldName);
            }
        }
        /// <summary>
        /// Element renames, drops, table references and updates pass through to the base transform
        /// without any audit handling.
        /// </summary>
        internal override void Expand(AlterElementRename aer, Command c)
        {
            base.Expand(aer, c);
        }
        // audited tables need to be updated if the table is renamed
        internal override void Expand(AlterTableRename atr, Command c)
        {
            if (!tables.Contains(atr.OldName))
            {
                // An untracked table may not take the name of a tracked one.
                if (tables.Contains(atr.NewName)) throw new DDLSideEffectException("Audit operator already tries to add a column named " + atr.NewName + ".");
                return;
            }
            tables.Remove(atr.OldName);
            // The contains check keeps the new name from being listed twice.
            if (!tables.Contains(atr.NewName)) tables.Add(atr.NewName);
            if (tableColumns.ContainsKey(atr.OldName))
            {
                tableColumns[atr.NewName] = tableColumns[atr.OldName];
                tableColumns.Remove(atr.OldName);
            }
            if (deprecatedColumns.ContainsKey(atr.OldName))
            {
                deprecatedColumns[atr.NewName] = deprecatedColumns[atr.OldName];
                deprecatedColumns.Remove(atr.OldName);
            }
        }
        internal override void Expand(DropColumn dc, Command c)
        {
            base.Expand(dc, c);
        }
        internal override void Expand(DropElement de, Command c)
        {
            base.Expand(de, c);
        }
        internal override void Expand(DropTable dt, Command c)
        {
            base.Expand(dt, c);
        }
        /**
          * Description: Deleting a row triggers an update on the time of deletion."delete where A = '2'" ->  update ? set deleteTime = date where A = '2'"
          */
        internal override void Expand(Delete d, Command c)
        {
            // Deletes on untracked tables are left as real deletes.
            if (!tables.Contains(d.Table)) return;
            // The row is kept, and its delete column is set to the transaction time.
            RowConstant ra = new RowConstant(new string[] { deleteColumn }, new Domain.Domain[] { new Domain.DateTime() }, new object[] { now });
            Update u = new Update(d.Table, new string[] { deleteColumn }, ra);
            // Each column/condition pair of the delete is copied to the update by index, so the
            // update matches the same rows.
            for (int i = 0; i < d.Columns.Count; i++) u.AddCondition(d.Columns[i], d.Conditions[i]);
            // Replacing the command's root means the delete itself is never passed on.
            c.root = u;
        }

        internal override void Expand(Insert i, Command c)
        {
            if (!tables.Contains(i.Table)) return;
            // Expand on the subcommand first, so DDLescape takes effect on the insert.
            i.Child.Visit(this, c);
            // A one-row constant joined to every child row adds the time as the last value. For
            // example, rows (1,'x') and (2,'y') into columns A,B become (1,'x',now) and
            // (2,'y',now) into A,B,added.
            RowConstant ra = new RowConstant(new string[] { addColumn }, new Domain.Domain[] { new Domain.DateTime() }, new object[] { now });
            CrossJoin cj = new CrossJoin(i.Child, ra);
            i.NotifyChange(i.Child, cj);
            // The name is appended last to match the constant's place at the end of each joined
            // row.
            i.Columns.Add(addColumn);
        }
        internal override void Expand(TableRef tr, Command c)
        {
            base.Expand(tr, c);
        }
        internal override void Expand(Update u, Command c)
        {
            base.Expand(u, c);
        }
        public override List<XElement> ToXElement()
        {
            // Each tracked table is written as an empty child element named after the table, so
            // table names must be valid XML names.
            XElement transformData = new XElement("Transform", new XAttribute("type", "Audit"), new XAttribute("addColumn", addColumn), new XAttribute("deleteColumn", deleteColumn));
            for (int i = 0; i < tables.Count; i++)
                transformData.Add(new XElement(tables[i]));
            List<XElement> rv = new List<XElement>();
            // A lower transform's elements come first, so this transform's element is the last in
            // the returned list.
            if(!(Child is SqlProvider))
                rv = (Child as Transform).ToXElement();
            rv.Add(transformData);
            return rv;
        }
        /// <summary>
        /// Reads back what ToXElement writes: the two column-name attributes and one child element
        /// per table, in order.
        /// </summary>
        public static Audit FromXElement(XElement x)
        {
            List<string> t = new List<string>();
            string add = x.Attribute("addColumn").Value;
            string delete = x.Attribute("deleteColumn").Value;
            foreach(XElement xe in x.Elements())
            {
                t.Add(xe.Name.LocalName);
            }
            // At least one table is required to rebuild the transform.
            if (add != null && delete != null && t.Count > 0)
                return new Audit(t, add, delete);
            else throw new Exception("Error while loading Audit from XML");
        }
        #endregion
    }
}
