using System;
using System.Collections.Generic;

namespace GuavaData
{
    /// <summary>
    /// The logical tables of an application, and the transaction that creates them.
    /// </summary>
    public class Schema
    {
        public List<Scheme> tables;

        public Schema(IEnumerable<Scheme> tables)
        {
            this.tables = new List<Scheme>(tables);
            foreach (Scheme s in this.tables)
                s.container = this;
        }

        /// <summary>
        /// AddTable for every table, then the foreign keys to its parents.
        /// </summary>
        public Transaction Transaction
        {
            get
            {
                Transaction t = new Transaction();
                foreach (Scheme s in tables)
                    s.AppendTransaction(t);
                return t;
            }
        }

        /// <summary>
        /// One table per entity and container of the GTree file, with its attributes as columns.
        /// Every table has the key id; a child table refers to its parent's id through fk, or,
        /// where it is launched Single, shares its parent's id as key and foreign key.
        /// </summary>
        public static Schema SchemaFromGTree(string path)
        {
            List<Scheme> schemes = new List<Scheme>();
            AddTables(GTree.FromFile(path), null, schemes);
            return new Schema(schemes);
        }

        private static void AddTables(Guava g, Scheme parent, List<Scheme> schemes)
        {
            Scheme s = new Scheme(g.GName, parent);
            bool shared = parent != null && g.LType == LaunchType.Single;
            s.newColumn("id", new Domain.UniqueIdentifier(), true, shared);
            if (parent != null)
            {
                parent.children.Add(s.TableName);
                if (!shared) s.newColumn("fk", new Domain.UniqueIdentifier(), false, true);
            }
            schemes.Add(s);
            foreach (Guava c in g.GComponents)
            {
                if (c.CType == ControlType.Attribute)
                    s.newColumn(c.GName, c.GDomain, false, false);
            }
            foreach (Guava c in g.GComponents)
            {
                if (c.CType != ControlType.Attribute)
                    AddTables(c, s, schemes);
            }
        }
    }
}
