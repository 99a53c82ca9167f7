/*
 * Scheme describes one table: its name, its columns, its primary and foreign key column lists, its
 * parent schemes, the names of its child tables and its containing Schema. It builds a WinForms
 * tree summary and a CREATE TABLE statement. It also appends AddTable and ForeignKey commands to a
 * Transaction, skipping any already there. Column equality covers both name and domain, so every
 * Contains test on these lists compares both.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GuavaData.Domain;

namespace GuavaData {
    public class Scheme {
        public string tableName = "";
        /// <summary>
        /// ToString reads container.tables to find the parent table, so this must be set before
        /// ToString is called.
        /// </summary>
        public Schema container = null;
        public List<Column> columns = null;
        public List<Scheme> parents = null;
        public List<Column> pkColumns = null;
        public List<Column> fkColumns = null;
        /// <summary>
        /// Children are kept by table name, while parents are kept as Scheme objects.
        /// </summary>
        public List<string> children = null;
        public Scheme(string name, Scheme parent)
        {
            tableName = name;
            parents = new List<Scheme>();
            // The list was just created, so Contains cannot match here, and a null parent leaves
            // the list empty.
            if (parent != null && !parents.Contains(parent)) {
                parents.Add(parent);
            }
            columns = new List<Column>();
            pkColumns = new List<Column>();
            fkColumns = new List<Column>();
            children = new List<string>();
        }
        /// <summary>
        /// A method for printing a summary of a table.  Used in Peek and Data View.
        /// </summary>
        /// <returns></returns>
        public TreeNode getDetailsTreeNode()
        {
            // The tree has five branches under the table name: primary key, foreign keys, columns,
            // parent tables and child tables.
            TreeNode t = new TreeNode(TableName);

            TreeNode p = new TreeNode("Primary Key");
            string pk = "";
            foreach (Column c in pkColumns)
            {
                pk += c.Name + ",";
            }
            // This trims the trailing comma, so key columns id and rev give "id,rev,", which
            // becomes "id,rev".
            if (pk.Length > 0)
                pk = pk.Substring(0, pk.Length - 1);
            else
                pk = "No Primary Key Specified";
            p.Nodes.Add(pk);
            p.ForeColor = System.Drawing.Color.Green;
            t.Nodes.Add(p);

            TreeNode f = new TreeNode("Foreign Keys");
            f.ForeColor = System.Drawing.Color.Green;
            foreach (Column c in fkColumns)
            {
                f.Nodes.Add(c.Name);
            }
            f.Collapse();
            t.Nodes.Add(f);

            TreeNode c1 = new TreeNode("Columns");
            foreach (Column c in columns)
            {
                TreeNode col = new TreeNode(c.Name);
                col.ForeColor = System.Drawing.Color.Blue;
                c1.Nodes.Add(col);
                // A column with a null domain is shown with no domain node under it.
                if (c.dom != null)
                {
                    TreeNode node = new TreeNode(c.dom.ToString());
                    node.ForeColor = System.Drawing.Color.Purple;
                    // Enum items are listed only when the domain's text is exactly "Enumerated",
                    // and only then is the domain cast to Enumerated.
                    if (c.dom.ToString() == "Enumerated")
                    {
                        foreach (string i in ((Enumerated)c.dom).Items)
                        {
                            node.Nodes.Add(new TreeNode(i));
                        }
                    }
                    col.Nodes.Add(node);
                }
            }
            t.Nodes.Add(c1);
            
            TreeNode p1 = new TreeNode("Parent Table");
            if (parents.Count > 0) {
                foreach (Scheme par in parents)
                    p1.Nodes.Add(new TreeNode(par.TableName));
            }
            t.Nodes.Add(p1);

            TreeNode c2 = new TreeNode("Child Tables");
            foreach (string ch in children)
                c2.Nodes.Add(new TreeNode(ch));
            t.Nodes.Add(c2);
            return t;
        }
        /// <summary>
        /// Create a new column given a name and a reference to a domain.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public Column newColumn(string name, Domain.Domain type, bool pk, bool fk)
        {
            // A second call with the same name and domain adds nothing, but the same name with
            // another domain adds a second column. The new instance is returned even when an equal
            // column was already stored.
            Column c = new Column(name, type);
            if (!columns.Contains(c))
                columns.Add(c);
            if (pk)
                if (!pkColumns.Contains(c))
                    pkColumns.Add(c);
            if (fk)
                if (!fkColumns.Contains(c))
                    fkColumns.Add(c);
            return c;
        }
        /// <summary>
        /// If we have the name of a column that we want to look up, Scheme.getColumn() will either return the Column with that name, or throw a nasty exception if no such column exists.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Column getColumn(string name)
        {
            // This returns the first match by name alone and throws when nothing matches, unlike
            // the indexer below, which returns null.
            foreach (Column c in columns)
                if (c.Name == name)
                    return c;
            throw new Exception("Column " + name + " not found.");
        }
        /// <summary>
        /// Get or set a table name.
        /// </summary>
        public string TableName
        {
            get {
                return tableName;
            } set {
                tableName = value;
            }
        }
        /// <summary>
        /// The primary key columns listed in a comma-separated string.
        /// </summary>
        public string pkString
        {
            get {
                string columnList = "";
                // Names are joined with ", ", so id and rev give "id, rev"; the result is empty
                // when there are no key columns.
                if(pkColumns.Count>0) {
                    bool isF = true;
                    foreach(Column c in pkColumns) {
                        if(isF) columnList += c.Name;
                        else columnList += ", " + c.Name;
                        isF = false;
                    }
                }
                return columnList;
            }
        }
        public string fkString
        {
            get
            {
                string columnList = "";
                // The names come in fkColumns order, and ToString pairs them by position with the
                // parent's pkString in the REFERENCES clause.
                if (fkColumns.Count > 0)
                {
                    bool isF = true;
                    foreach (Column c in fkColumns)
                    {
                        if (isF) columnList += c.Name;
                        else columnList += ", " + c.Name;
                        isF = false;
                    }
                }
                return columnList;
            }
        }
        /// <summary>
        /// For the build scheme command - create the schema in a database.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            if (columns.Count <= 0)
                throw new Exception("Cannot create table " + tableName + " with no columns.");
            if (pkColumns.Count <= 0)
                throw new Exception("Cannot create table " + tableName + " with no primary key.");
            // With two columns and key id this gives "CREATE TABLE t (c1, c2, CONSTRAINT pk_t
            // PRIMARY KEY CLUSTERED (id))", where c1 and c2 are each column's name and DBType.
            string createStatement = "CREATE TABLE " + tableName + " (";
            foreach (Column c in columns)
                createStatement += c.ToString() + ", ";
            if (pkString != "")
                createStatement += "CONSTRAINT pk_" + tableName + " PRIMARY KEY CLUSTERED (" + pkString + ")";
            // Handle foreign keys.
            Scheme parent = null;
            // The parent is found by scanning the container for a table that lists this name as a
            // child, not from the parents list. If two tables list it, the statement is closed
            // early with no foreign key clause.
            foreach (Scheme parts in container.tables)
            {
                if (parts.children.Contains(tableName))
                {
                    if(parent == null)
                        parent = parts;
                    else
                        return createStatement + ")";
                }
            }
            if (parent != null)
            {
                createStatement += ", CONSTRAINT fk_" + tableName + " FOREIGN KEY (" + fkString + ") REFERENCES ";
                createStatement += parent.tableName + " (" + parent.pkString + ") ON DELETE CASCADE ON UPDATE CASCADE";
            }
            createStatement += ")";
            return createStatement;
        }

        /// <summary>
        /// Returns a column with a given name, or null if that column does not exist.  Can use in commands:
        /// table.col
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public Column this[string s]
        {
            get {
                // This looks up a column by name only and returns null when there is none, so a
                // caller can test for absence without catching an exception.
                foreach(Column c in columns)
                    if (c.Name == s)
                        return c;
                return null;
            }
        }

        /// <summary>
        /// Append this scheme to the scheme update.
        /// </summary>
        /// <param name="t"></param>
        internal void AppendTransaction(Transaction t)
        {
            GuavaData.AddTable d = new AddTable(tableName);
            foreach (Column c in columns)
            {
                // Each column is flagged as a key when pkColumns holds an equal column, meaning
                // one with the same name and domain.
                d.AddColumn(c.Name, c.dom, pkColumns.Contains(c));
            }

            bool found = false;
            // The AddTable built above is added only if the transaction has no AddTable for this
            // table name yet; otherwise it is discarded.
            foreach (Command c in t.Contents)
            {
                if (c.root is AddTable)
                {
                    if ((c.root as AddTable).Table == tableName)
                        found = true;
                }
            }
            if(!found)
                t.Add(new Command(d));

            // Should we generate a foreign key command?  The requirements:
            // 1. We have some foreign keys ...
            // 2. ... and it has at least one parent ...
            // 3. ... and no such command is in the transaction yet.
            if (fkColumns.Count > 0 && parents.Count > 0)
            {
                // One ForeignKey command is made for each parent, and each gets its own duplicate
                // check below.
                foreach (Scheme p in parents)
                {
                    GuavaData.ForeignKey h = new ForeignKey(tableName, p.TableName);
                    // Foreign key columns pair by position with the parent's key columns, up to
                    // the shorter list. Three foreign key columns against two parent key columns
                    // give two pairs, and one against two gives one pair.
                    if (p.pkColumns.Count < fkColumns.Count)
                    {
                        for (int i = 0; i < p.pkColumns.Count; i++)
                            h.AddColumn(fkColumns[i].Name, p.pkColumns[i].Name);
                    }
                    else
                    {
                        for (int i = 0; i < fkColumns.Count; i++)
                            h.AddColumn(fkColumns[i].Name, p.pkColumns[i].Name);
                    }
                    // found is reset so that each parent's duplicate check starts fresh. A match
                    // requires both the child and parent table names to be equal.
                    found = false;
                    foreach (Command c in t.Contents)
                    {
                        if (c.root is ForeignKey)
                        {
                            ForeignKey a = c.root as ForeignKey;
                            if (a.ChildTable.Equals(tableName) && a.ParentTable.Equals(p.tableName))
                                found = true;
                        }
                    }
                    if(!found)
                        t.Add(new Command(h));
                }
            }
        }
    }
}
