/*
 * Keeps an XML log of schema changes under a "DDLs" root, where DDL entries are interleaved with
 * "version" markers, and writes it to a file when logging is on. init loads an existing log, or
 * seeds a new one from the starting schema's transaction followed by version marker 0. LogOperator
 * turns operators into entries, and TransactionFromXmlChanges turns entries back into a
 * Transaction. Calling RetriveDBSchema before CreateSchemaUpdateTransaction switches to a
 * database-backed path. On that path, the log's newest version is compared with the copy stored in
 * a DBVersion table, newer entries are appended to the copy, and the result is saved as a new row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace GuavaData
{
    /// <summary>
    /// The controller for logging schema changes.
    /// </summary>
    class SchemaController
    {
        // The filepath/name of the xml save file.
        private static string DEFAULT_DOC_NAME = "../../schema_log.xml";



        // XML document to store memento
        private XDocument xml;
        // Document name
        private string docName;

        /// <summary>
        /// A copy of the DDL log as stored in the DBVersion table, plus the version number of that
        /// stored row; only RetriveDBSchema fills these two fields.
        /// </summary>
        private XDocument dbSchema;
        private int dbVersion;
        /// <summary>
        /// The channel whose XML is saved with the first DBVersion row; it is null when the chosen
        /// constructor received none.
        /// </summary>
        private Channel channel;
        /// <summary>
        /// Set by RetriveDBSchema. It switches CreateSchemaUpdateTransaction from replaying the
        /// file log to reconciling the log with the database copy.
        /// </summary>
        private bool usingDBSchema = false;
        /// <summary>
        /// When false, init builds the log in memory only and TransactionToXml skips saving; only
        /// the five-argument constructor can set it to false.
        /// </summary>
        private bool logging = true;
        /// <summary>
        /// Constructor for choosing the document name.
        /// </summary>
        /// <param name="path">Path of the document.</param>
        /// <param name="docName">Document name.</param>
        /// <param name="sch">Starting schema</param>
        public SchemaController(string path, string docName, Schema sch, Channel c, bool logging)
        {
            // This must be stored before init runs, because init branches on it.
            this.logging = logging;
            init(path, docName, sch, c);
        }

        public SchemaController(string path, Schema sch)
        {
            // A null file name makes init use DEFAULT_DOC_NAME; no channel is kept.
            init(path, null, sch, null);
        }



        public SchemaController(string path, string docName, Schema sch, Channel c)
        {
            init(path, docName, sch, c);
        }

        public SchemaController(string path, string docName, Schema sch)
        {
            init(path, docName, sch, null);
        }

        private void init(string path, string file, Schema sch, Channel c)
        {
            if (logging)
            {
                // Path.Combine with an empty path keeps the relative name, so "" and the default
                // give "../../schema_log.xml", which is resolved against the working directory.
                if (file == null)
                    docName = System.IO.Path.Combine(path ?? "", DEFAULT_DOC_NAME);
                else
                    docName = System.IO.Path.Combine(path ?? "", file);
                channel = c;
                // Any load failure, such as a missing or malformed file, lands in the catch and
                // starts a fresh log. A readable file keeps its history, and sch is not logged
                // again.
                try
                {
                    xml = XDocument.Load(docName);
                }
                catch
                {
                    xml = new XDocument(new XElement("DDLs"));
                    // The starting schema's DDL goes in first, then version marker 0. The seed
                    // entries are therefore exactly the elements before the first marker, which
                    // RetriveDBSchema relies on.
                    TransactionToXml(sch.Transaction);
                    xml.Element("DDLs").Add(new XElement("version", "0"));
                    // TransactionToXml has already saved once; this second save writes the version
                    // marker to the file as well.
                    xml.Save(docName);
                }

            }
            else
            {
                // Same seed and marker as the catch branch, but kept in memory only, with docName
                // left null.
                xml = new XDocument(new XElement("DDLs"));
                TransactionToXml(sch.Transaction);
                xml.Element("DDLs").Add(new XElement("version", "0"));
            }
        }

        /// <summary>
        /// Loads the newest DBVersion row into dbSchema and dbVersion, creating the table and a
        /// version 0 row when none exist. Call it before CreateSchemaUpdateTransaction to use the
        /// database path.
        /// </summary>
        public void RetriveDBSchema(Schema sch)
        {
            usingDBSchema = true;

            try
            {
                // Creating the table is attempted on every call; any error, such as the table
                // already existing, is swallowed.
                DBConnection.ExecuteNonQuery(
                    "CREATE TABLE DBVersion (Version int NOT NULL, XMLSchema text NULL, XMLChannel text NULL, CONSTRAINT pk_DBVersion PRIMARY KEY CLUSTERED (Version))");
            }
            catch
            {
            }
            
            // Selects the row holding the highest version; with version as the primary key, this
            // is at most one row.
            var ds = DBConnection.ExecuteQuery("select * from DBVersion where version=(select max(version) from dbversion)");
            var xmlSchemaTable = ds.Tables[0];
            if (xmlSchemaTable.Rows.Count == 0)
            {
                // On first use, the database copy starts as only the seed entries that precede the
                // log's first version marker, and it is stored as version 0.
                XDocument emptyDoc = new XDocument(new XElement("DDLs"));
                emptyDoc.Element("DDLs").Add(xml.Element("DDLs").Element("version").ElementsBeforeSelf());
                var xmlChannel = "NULL";
                if (channel != null)
                    xmlChannel = channel.ToXDocument().ToString();

                // Single quotes are doubled so that the XML text fits inside SQL string literals.
                DBConnection.ExecuteQuery(
                    "insert into DBversion (version, xmlschema, xmlchannel) values (0, '" + emptyDoc.ToString().Replace("'", "''") + "', '" + xmlChannel.Replace("'", "''") + "')");
                dbVersion = 0;
                dbSchema = emptyDoc;
            }
            else
            {
                // The cast relies on the int column declared in the CREATE TABLE above.
                dbVersion = (int)xmlSchemaTable.Rows[0]["version"];
                dbSchema = XDocument.Parse((string)xmlSchemaTable.Rows[0]["xmlschema"]);
            }
        }

        /// <summary>
        /// Takes given transaction and creates xml.
        /// </summary>
        /// <param name="t">Transaction </param>
        public void TransactionToXml(Transaction t)
        {
            // A null Contents returns before saving, so the file is left as it was.
            if (t.Contents == null) return;
            foreach (Command op in t.Contents)
            {
                // Only the root operator of each command is logged.
                LogOperator(op.root);
            }
            if (logging)
                xml.Save(docName);
        }

        /// <summary>
        /// Turns operator from transaction to xml
        /// </summary>
        /// <param name="op">Operator being added to xml</param>
        public void LogOperator(Operator op)
        {
            // Each operator type maps to a table, column, element or fk entry with a type of add,
            // rename or delete; TransactionFromXmlChanges reads the same names and attributes
            // back. Operator types not listed here produce no entry.
            if (op is AddTable)
            {
                writeDDL(CreateAddTableLog((AddTable)op));
            }
            else if (op is AlterTableRename)
            {
                AlterTableRename atr = (AlterTableRename)op;
                writeDDL(new XElement("table", new XAttribute("type", "rename"), new XAttribute("old", atr.OldName), new XAttribute("new", atr.NewName)));
            
            }
            else if (op is DropTable)
            {
                DropTable dt = (DropTable)op;
                writeDDL(new XElement("table", new XAttribute("type", "delete"), new XAttribute("name", dt.Table)));
            }
            else if (op is AddColumn)
            {
                AddColumn ac = (AddColumn)op;
                writeDDL(new XElement("column", new XAttribute("type", "add"), new XAttribute("name", ac.Column), new XAttribute("table", ac.Table), ac.Domain.ToXElement()));
            }
            else if (op is AlterColumnRename)
            {
                AlterColumnRename acr = (AlterColumnRename)op;
                writeDDL(new XElement("column", new XAttribute("type", "rename"), new XAttribute("old", acr.OldName), new XAttribute("new", acr.NewName), new XAttribute("table", acr.Table)));
            }
            else if (op is DropColumn)
            {
                DropColumn dc = (DropColumn)op;
                writeDDL(new XElement("column", new XAttribute("type", "delete"), new XAttribute("name", dc.Column), new XAttribute("table", dc.Table)));
            }
            else if (op is AddElement)
            {
                AddElement ae = (AddElement)op;
                writeDDL(new XElement("element", new XAttribute("type", "add"), new XAttribute("column", ae.Column), new XAttribute("value", ae.ToString()), new XAttribute("table", ae.Table)));
            }
            else if (op is AlterElementRename)
            {
                AlterElementRename aer = (AlterElementRename)op;
                writeDDL(new XElement("element", new XAttribute("type", "rename"), new XAttribute("column", aer.Column), new XAttribute("old", aer.OldName), new XAttribute("new", aer.NewName), new XAttribute("table", aer.Table)));
            }
            else if (op is DropElement)
            {
                DropElement de = (DropElement)op;
                // The replay of an element delete reads the element from "value".
                writeDDL(new XElement("element", new XAttribute("type", "delete"), new XAttribute("column", de.Column), new XAttribute("value", de.Element), new XAttribute("table", de.Table)));
            }
            else if (op is ForeignKey)
            {
                ForeignKey fk = (ForeignKey)op;
                writeDDL(CreateForeignKeyLog(fk));
            }
        }

        /// <summary>
        /// Creates op for adding a table.
        /// </summary>
        /// <param name="at">AddTable operator</param>
        /// <returns>XML element.</returns>

        private XElement CreateAddTableLog(AddTable at)
        {
            XElement table = new XElement("table", new XAttribute("type", "add"), new XAttribute("name", at.Table));
            for (int i = 0; i < at.Columns.Count; i++)
            {
                // Columns[i] pairs with Domains[i]. The key flag is written with bool.ToString as
                // "True" or "False", which AddTableFromXElement compares against "True".
                XElement column = new XElement("column", new XAttribute("name", at.Columns[i]), new XAttribute("key", at.Keys.Contains(at.Columns[i]).ToString()));
                column.Add(at.Domains[i].ToXElement());
                table.Add(column);
            }

            return table;
        }

        /// <summary>
        /// Creates op for adding a foreign key
        /// </summary>
        /// <param name="fk">ForeignKey operator</param>
        /// <returns>XML element.</returns>
        private XElement CreateForeignKeyLog(ForeignKey fk)
        {
            // Each list becomes one comma-joined attribute: child columns a and b give "a,b", and
            // an empty list gives "". The condition-column lists are not written.
            XElement fkXE = new XElement("fk", new XAttribute("type", "add"));
            string childCCs = "";
            string childCs = "";
            string parentCCs = "";
            string parentCs = "";

            int i;
            for (i = 0; i < fk.ChildColumns.Count; i++)
            {
                childCCs += fk.ChildColumns[i];
                if (i < fk.ChildColumns.Count - 1)
                    childCCs += ",";
            }
            for (i = 0; i < fk.ChildConditions.Count; i++)
            {
                childCs += fk.ChildConditions[i].ToString();
                if (i < fk.ChildConditions.Count - 1)
                    childCs += ",";
            }
            for (i = 0; i < fk.ParentColumns.Count; i++)
            {
                parentCCs += fk.ParentColumns[i];
                if (i < fk.ParentColumns.Count - 1)
                    parentCCs += ",";
            }
            for (i = 0; i < fk.ParentConditions.Count; i++)
            {
                parentCs += fk.ParentConditions[i].ToString();
                if (i < fk.ParentConditions.Count - 1)
                    parentCs += ",";
            }

            // These attribute names must match the ones AddFKFromXElement and
            // TransactionFromXmlChanges read.
            fkXE.Add(new XAttribute("childTable", fk.ChildTable),
                   new XAttribute("childColumns", childCCs),
                   new XAttribute("childConditions", childCs),
                   new XAttribute("parentTable", fk.ParentTable),
                   new XAttribute("parentColumns", parentCCs),
                   new XAttribute("parentConditions", parentCs));

            return fkXE;
        }
        /// <summary>
        /// This method adds a given XML element onto the end of the xml file.
        /// </summary>
        /// <param name="xe">XML element to be added</param>
        private void writeDDL(XElement xe)
        {
            // Appends in memory only, after any existing version marker; the file changes only
            // when TransactionToXml saves.
            xml.Element("DDLs").Add(xe);
        }


        /// <summary>
        /// Creates a transaction that can be used to update the schema of the database from current version to the latest log.
        /// This method doesn't have a seeding function because it doesn't deal with a memento document_name file. That process
        /// is initiated when the Schema constructor is called.
        /// </summary>
        /// <returns>Transaction to update schema.</returns>
        public Transaction CreateSchemaUpdateTransaction()
        {
            if (usingDBSchema)
            {
                // The version markers in log order; the last one is the version the log currently
                // describes.
                var versions = xml.Element("DDLs").Elements("version").ToList();
                var dbVersionFile = Convert.ToInt32(versions.Last().Value);
                // The database is behind the log, so the entries recorded after the database's
                // version are copied into the stored copy and a new row is recorded.
                if (dbVersion < dbVersionFile)
                {
                    XDocument xDocument = new XDocument(new XElement("DDLs"));
                    // The first loop finds the marker whose value equals dbVersion and copies
                    // every sibling after it, later markers included; i ends as that marker's
                    // position in versions.
                    var current = xml.Element("DDLs").Element("version");
                    int i, j;
                    for (i = 0; i < versions.Count(); i++)
                    {
                        while (current.Name != "version")
                            current = current.NextNode as XElement;

                        if (current.Value.Equals(Convert.ToString(dbVersion)))
                        {
                            xDocument.Element("DDLs").Add(current.ElementsAfterSelf());
                            break;
                        }
                        current = current.NextNode as XElement;
                    }

                    // The second loop trims the copy so it ends before its last marker. Trace: log
                    // seed,v0,A,v1,B,v2 with dbVersion 0 gives i 0 and the copy A,v1,B,v2; j
                    // reaches 3-0-2 = 1 at v2, which keeps A,v1,B. Entries after the log's last
                    // marker are not carried over.
                    current = xDocument.Element("DDLs").Element("version");
                    for (j = 0; j < versions.Count() - i; j++)
                    {
                        while (current.Name != "version")
                            current = current.NextNode as XElement;

                        if (j == versions.Count() - i - 2)
                        {
                            xDocument = new XDocument(new XElement("DDLs", current.ElementsBeforeSelf()));
                            break;
                        }
                        current = current.NextNode as XElement;
                    }

                    // The stored copy grows by those entries, with the markers between them
                    // included; markers produce no command during replay.
                    dbSchema.Element("DDLs").Add(xDocument.Element("DDLs").Elements());

                    // The new row records the log's last version; the channel column is not set
                    // here.
                    DBConnection.ExecuteQuery("insert into dbversion (version,xmlschema) values ( " + dbVersionFile + ", '" + dbSchema.ToString().Replace("'", "''") + "')");

                    // The whole stored history is replayed, seed entries included, not only the
                    // entries just added.
                    return TransactionFromXmlChanges(dbSchema.Element("DDLs").Elements());

                }
                else
                    return TransactionFromXmlChanges(dbSchema.Element("DDLs").Elements());
            }
            // Without RetriveDBSchema, the full file log, seed entries and all, becomes the
            // transaction.
            return TransactionFromXmlChanges();
        }

        /// <summary>
        /// This method takes DDL log in xml and makes a transaction out of it.
        /// </summary>
        /// <returns>Transaction for schema update.</returns>
        private Transaction TransactionFromXmlChanges()
        {
            return TransactionFromXmlChanges(xml.Element("DDLs").Elements());
        }

        /// <summary>
        ///  This method takes DDL log in xml and makes a transaction out of it.
        /// </summary>
        /// <returns>Transaction for schema update.</returns>
            
        private Transaction TransactionFromXmlChanges(IEnumerable<XElement> elements)
        {
            // Entries are replayed in document order; version markers, unknown element names and
            // unknown type values add no command.
            Transaction transaction = new Transaction();
            foreach (XElement xe in elements)
            {
                switch (xe.Name.ToString())
                {
                    case "table":
                        switch (xe.Attribute("type").Value)
                        {
                            case "add":
                                transaction.Add(new Command(AddTableFromXElement(xe)));
                                break;
                            case "rename":
                                transaction.Add(new Command(new AlterTableRename(xe.Attribute("old").Value, xe.Attribute("new").Value)));
                                break;
                            case "delete":
                                transaction.Add(new Command(new DropTable(xe.Attribute("name").Value)));
                                break;
                        }
                        break;
                    case "column":
                        switch (xe.Attribute("type").Value)
                        {
                            case "add":
                                transaction.Add(new Command(new AddColumn(xe.Attribute("table").Value, xe.Attribute("name").Value, GuavaData.Domain.Domain.FromXElement(xe.Element("Domain")))));
                                break;
                            case "rename":
                                transaction.Add(new Command(new AlterColumnRename(xe.Attribute("table").Value, xe.Attribute("old").Value, xe.Attribute("new").Value)));
                                break;
                            case "delete":
                                transaction.Add(new Command(new DropColumn(xe.Attribute("table").Value, xe.Attribute("name").Value)));
                                break;
                        }
                        break;
                    case "element":
                        switch (xe.Attribute("type").Value)
                        {
                            case "add":
                                transaction.Add(new Command(new AddElement(xe.Attribute("table").Value, xe.Attribute("column").Value, xe.Attribute("value").Value)));
                                break;
                            case "rename":
                                transaction.Add(new Command(new AlterElementRename(xe.Attribute("table").Value, xe.Attribute("column").Value, xe.Attribute("old").Value, xe.Attribute("new").Value)));
                                break;
                            case "delete":
                                transaction.Add(new Command(new DropElement(xe.Attribute("table").Value, xe.Attribute("column").Value, xe.Attribute("value").Value)));
                                break;
                        }
                        break;
                    case "fk":
                        switch (xe.Attribute("type").Value)
                        {
                            case "add":
                                transaction.Add(new Command(AddFKFromXElement(xe)));
                                break;
                        }
                        break;
                }
            }
            return transaction;
        }

        /// <summary>
        /// Creates a new AddTable operator based on what's listed in the document.
        /// </summary>
        /// <param name="e">XML element for add table.</param>
        /// <returns>AddTable operator.</returns>
        private AddTable AddTableFromXElement(XElement e)
        {
            // Every child element is read as a column with name and key attributes and a Domain
            // child; a key of exactly "True" marks the column as part of the key.
            AddTable newAT = new AddTable(e.Attribute("name").Value);
            if (e.HasElements)
            {
                IEnumerable<XElement> cols = e.Elements();
                foreach (XElement xe in cols)
                {
                    if(xe.Attribute("key").Value == "True")
                        newAT.AddColumn(xe.Attribute("name").Value, GuavaData.Domain.Domain.FromXElement(xe.Element("Domain")), true);
                    else
                        newAT.AddColumn(xe.Attribute("name").Value, GuavaData.Domain.Domain.FromXElement(xe.Element("Domain")), false);
                }
            }
            return newAT;
        }

        /// <summary>
        /// Creates a new ForeignKey operator based on what's listed in the document.
        /// </summary>
        /// <param name="e">XML element for add foreign key.</param>
        /// <returns>ForeignKey operator</returns>
        private ForeignKey AddFKFromXElement(XElement e)
        {
            // Uses the short constructor, so the conditions and condition columns come back empty.
            ForeignKey newFK = new ForeignKey(e.Attribute("childTable").Value, e.Attribute("parentTable").Value);
            List<String> childColumns = new List<String>();
            string csc = e.Attribute("childColumns").Value;
            List<String> parentColumns = new List<String>();
            string psc = e.Attribute("parentColumns").Value;

            // Splits on commas: "a,b" gives a and b, "a,,b" keeps an empty middle name, "a," gives
            // only a, and "" gives no columns.
            while (csc.Contains(','))
            {
                childColumns.Add(csc.Substring(0, csc.IndexOf(',')));
                csc = csc.Substring(csc.IndexOf(',') + 1);
            }
            if (csc != "")
                childColumns.Add(csc);
            while (psc.Contains(','))
            {
                parentColumns.Add(psc.Substring(0, psc.IndexOf(',')));
                psc = psc.Substring(psc.IndexOf(',') + 1);
            }
            if (psc != "")
                parentColumns.Add(psc);

            // Assigned through the setters, which do not compare the two lengths.
            newFK.ChildColumns = childColumns;
            newFK.ParentColumns = parentColumns;
            return newFK;
        }
    }
}
