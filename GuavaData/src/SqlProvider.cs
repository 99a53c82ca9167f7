/*
 * Translates a tree of schema and data operations into SQL text, runs it through DBConnection, and
 * turns foreign-key declarations into either declared constraints or INSERT triggers. Process is
 * the entry point: on first use it loads table, constraint and trigger names from the database,
 * then visits each operation, and each operation calls back into the matching Transform overload
 * to get an SqlText. Schema statements update the cached column and key lists as they are
 * produced, so later Transform calls see earlier changes within the same instance. Foreign keys
 * are only collected during the visit and are handled after the whole transaction. The static
 * Provider value, shared by all instances, picks the SQL dialect for pivot and unpivot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GuavaData
{
    /// <summary>
    /// Acts as the visitor target for every operator type handled below, and as a leaf Cell with no
    /// child.
    /// </summary>
    public class SqlProvider : Provider, Cell
    {
        /// <summary>
        /// Dialect names compared against Provider with string equality; PivotOp and UnpivotOp
        /// branch on them, and a value matching none leaves PivotOp with an empty result and
        /// UnpivotOp with null.
        /// </summary>
        public static string MSSQL_PROVIDER = "MSSQL";
        public static string MYSQL_PROVIDER = "MySQL";
        public static string ACCESS_PROVIDER = "Access";

        public static string ORACLE_PROVIDER = "Oracle";
        public static string POSTGRES_PROVIDER = "Postgres";

        /// <summary>
        /// Static, so setting Provider changes the dialect for every SqlProvider instance at once.
        /// </summary>
        private static string provider = MYSQL_PROVIDER;

        public static string Provider
        {
            get { return provider; }
            set { provider = value; }
        }

        /// <summary>
        /// Suffix for generated derived-table aliases temp_0, temp_1, and so on; it only grows, so
        /// unnamed set operations built by one instance never share an alias.
        /// </summary>
        protected int iCount = 0;
        /// <summary>
        /// Serialized child-table keys whose foreign keys still need a constraint or trigger; as a
        /// set it holds each key once however many ForeignKey operations name it.
        /// </summary>
        protected HashSet<string> fkWorkList;

        /// <summary>
        /// Null until GetCurrentSchema runs, and Process uses that null to decide whether the
        /// schema must be loaded.
        /// </summary>
        protected Dictionary<string, List<string>> columnsPerTable;
        /// <summary>
        /// Filled only by Transform(AddTable), so DropElement and the tier-1 check need the table
        /// to have been added through this instance first.
        /// </summary>
        protected Dictionary<string, List<string>> keyColumnsPerTable;
        /// <summary>
        /// Names of existing foreign-key constraints and triggers, compared against serialized keys
        /// to decide what to drop or skip.
        /// </summary>
        protected List<string> foreignKeys, triggers;

        /// <summary>
        /// Builds the key that identifies a child side, e.g. table Orders with columns [CustId,
        /// Region] gives "Orders@CustId$Region"; column order matters, so [Region, CustId] yields a
        /// different key.
        /// </summary>
        protected string SerializeTableAndColumns(string tablename, List<string> columns)
        {
            return tablename + "@" + String.Join("$", columns.ToArray());
        }

        /// <summary>
        /// Pairs column i with condition i, so eqcondition must be at least as long as column; with
        /// no columns the join of an empty list yields an empty key.
        /// </summary>
        protected string SerializeConditions(List<string> column, List<Condition> eqcondition)
        {
            List<string> output = new List<string>();
            for (int i = 0; i < column.Count; i++)
            {
                output.Add(column[i] + eqcondition[i].ToString());
            }
            // Sorting makes the key independent of the order the conditions were given in: columns
            // [b, a] with conditions rendering "=1" and "=2" give "a=2|b=1" either way.
            output.Sort();
            return String.Join("|", output.ToArray());
        }

        /// <summary>
        /// Indexed first by the child table-and-columns key, then by the serialized child
        /// conditions, each holding the foreign keys declared for that pair.
        /// </summary>
        protected Dictionary<string, Dictionary<string, List<ForeignKey>>> ForeignKeyTable;

        /// <summary>
        /// Convenience overload that serializes the child side before the lookup.
        /// </summary>
        protected ForeignKey IsTier1FKSource(string tablename, List<string> columns)
        {
            return IsTier1FKSource(SerializeTableAndColumns(tablename, columns));
        }

        /// <summary>
        /// Returns a foreign key only when a plain declared constraint can express it; any other
        /// case returns null and ProcessForeignKeys falls back to a trigger.
        /// </summary>
        protected ForeignKey IsTier1FKSource(string key)
        {
            if (!ForeignKeyTable.ContainsKey(key))
                return null;

            var possibleFKs = ForeignKeyTable[key];
            // More than one condition group means the child rows are split by conditions, which a
            // declared constraint cannot express.
            if (possibleFKs.Count != 1)
                return null;

            var parentTableNames = possibleFKs.Select(o => o.Key).ToArray();
            // The single group must have an empty condition key, which SerializeConditions
            // produces only when the foreign key has no child conditions.
            if (parentTableNames[0].Length != 0)
                return null;

            var fks = possibleFKs[parentTableNames[0]];
            // Several foreign keys with the same child side and conditions point at different
            // parents, so they also need the trigger form.
            if (fks.Count > 1)
                return null;

            var fk = fks[0];
            if (fk.ParentConditionColumns.Count != 0)
                return null;

            // The parent columns must cover as many columns as the parent's key list, so the
            // reference targets the whole key; the parent table must already be in
            // keyColumnsPerTable or this lookup throws.
            if (fk.ParentColumns.Count != keyColumnsPerTable[fk.ParentTable].Count)
                return null;

            return fk;
        }

        /// <summary>
        /// Flattens every condition group for the key into one list; the key must be present in
        /// ForeignKeyTable.
        /// </summary>
        protected List<ForeignKey> AggragateForeignKeys(string key)
        {
            List<ForeignKey> outputFKs = new List<ForeignKey>();
            var possibleFKs = ForeignKeyTable[key];
            foreach (string pkSources in possibleFKs.Keys)
            {
                foreach (ForeignKey fk in possibleFKs[pkSources])
                    outputFKs.Add(fk);
            }
            return outputFKs;
        }

        /// <summary>
        /// Builds an INSTEAD OF INSERT trigger that accepts the inserted rows only when each one
        /// has a match in the union of all parents named for this child key. Every foreign key in
        /// the list shares the same child columns, so fks[0] supplies the child table and column
        /// names.
        /// </summary>
        protected SqlText CreateTier2ForeignKey(string key)
        {
            SqlText st = new SqlText();
            var fks = AggragateForeignKeys(key);
            string trigger_table = fks[0].ChildTable;
            // A declared constraint with this name is dropped at once, before the trigger text is
            // returned, so the trigger replaces it.
            if (foreignKeys.Contains(key))
            {
                DBConnection.ExecuteNonQuery("ALTER TABLE " + trigger_table + " DROP CONSTRAINT " + key);
                foreignKeys.Remove(key);
            }

            // An existing trigger of the same name is dropped so the CREATE below can succeed;
            // otherwise the name is recorded as present.
            if (triggers.Contains(key))
                DBConnection.ExecuteNonQuery("DROP TRIGGER " + key);
            else
                triggers.Add(key);

            //GET SELECT statements
            st.Command.Append("CREATE Trigger ");
            st.Command.Append(key);
            st.Command.Append(" ON ");

            ForeignKey fk = fks[0];
            List<string> from1 = new List<string>();
            // The outer NOT EXISTS selects the child column names from the union, which works
            // because each parent's columns are aliased to those names below.
            for (int i = 0; i < fk.ChildColumns.Count; i++)
                from1.Add("UNIONED@SELECTS." + fk.ChildColumns[i]);

            HashSet<string> parentTables = new HashSet<string>();

            for (int i = 0; i < fks.Count; i++)
                parentTables.Add(fks[i].ParentTable);

            st.Command.Append(trigger_table);
            // @count holds the number of inserted rows lacking a matching parent row; the whole
            // batch is inserted only when it is zero.
            st.Command.Append(" INSTEAD OF INSERT AS DECLARE @count int SELECT @count=count(*) FROM INSERTED I");
            st.Command.Append("@ WHERE NOT EXISTS (SELECT ");
            st.Command.Append(String.Join(", ", from1.ToArray()));
            st.Command.Append(" FROM ");

            List<string> selects = new List<string>();
            List<string> conditions = new List<string>();
            for (int i = 0; i < fks.Count; i++)
            {
                List<string> selects2 = new List<string>();

                // Parent column j is renamed to child column j, so every SELECT in the union has
                // the same column names and the UNION lines up.
                for (int j = 0; j < fks[i].ParentColumns.Count; j++)
                    selects2.Add(fks[i].ParentColumns[j] + " as " + fks[i].ChildColumns[j]);

                List<string> whereStatement = new List<string>();
                // Parent conditions restrict which parent rows count as matches for this foreign
                // key.
                for (int j = 0; j < fks[i].ParentConditionColumns.Count; j++)
                    whereStatement.Add(fks[i].ParentConditionColumns[j] + fks[i].ParentConditions[j].ToString());
                //create project statement
                selects.Add("SELECT " + String.Join(", ", selects2.ToArray()) + " FROM " + fks[i].ParentTable + (whereStatement.Count > 0 ? " WHERE " + String.Join(" AND ", whereStatement.ToArray()) : ""));

                // Child conditions are collected per foreign key and ORed later, so an inserted
                // row passes if it matches any parent whose child condition it meets.
                string conditionString = ChildConditionsFromFK(fks[i]);
                if (!conditionString.Equals(""))
                    conditions.Add(conditionString);
            }

            List<string> fromTemplate = new List<string>();

            st.Command.Append("(");
            st.Command.Append(String.Join(" UNION ", selects.ToArray()));
            st.Command.Append(") AS UNIONED@SELECTS");
            for (int i = 0; i < fks[0].ChildColumns.Count; i++)
            {
                fromTemplate.Add(
                    "I@." + fks[0].ChildColumns[i] + "=UNIONED@SELECTS." + fks[0].ChildColumns[i]);
            }
            st.Command.Append(" WHERE ");
            st.Command.Append(String.Join(" AND ", fromTemplate.ToArray()));

            // Without child conditions the match on the key columns alone decides.
            if (conditions.Count > 0)
            {
                st.Command.Append(" AND (");
                st.Command.Append(String.Join(" OR ", conditions.ToArray()));
                st.Command.Append(")");
            }
            st.Command.Append(")\n");
            st.Command.Append(" IF(@count=0)\n insert into ");
            st.Command.Append(trigger_table);
            // Severity 18 in raiserror makes the insert fail with an error rather than just
            // printing a message.
            st.Command.Append(" select * from INSERTED\n ELSE raiserror('Foreign key violation',18,1)");
            return st;
        }

        /// <summary>
        /// Renders a foreign key's child conditions against the inserted row, e.g. columns [Kind]
        /// with a condition rendering "='A'" give "(I@.Kind='A')"; with no conditions it returns an
        /// empty string, which the caller skips.
        /// </summary>
        protected string ChildConditionsFromFK(ForeignKey fk)
        {
            List<string> columns = new List<string>();

            for (int i = 0; i < fk.ChildConditionColumns.Count; i++)
                columns.Add("I@." + fk.ChildConditionColumns[i] + fk.ChildConditions[i].ToString());

            if (columns.Count > 0)
                return "(" + String.Join(" AND ", columns.ToArray()) + ")";
            else
                return "";
        }

        /// <summary>
        /// Emits an ALTER TABLE that declares the foreign key with cascading delete and update; the
        /// constraint is named by the serialized child key so later runs can find it in
        /// foreignKeys.
        /// </summary>
        protected SqlText CreateTier1ForeignKey(ForeignKey fk)
        {
            SqlText st = new SqlText();
            string name = SerializeTableAndColumns(fk.ChildTable, fk.ChildColumns);
            // A constraint already recorded under this name yields null, and nothing is emitted
            // for it.
            if (foreignKeys.Contains(name))
                return null;

            st.Command.Append("ALTER TABLE ");
            st.Command.Append(fk.ChildTable);
            st.Command.Append(" ADD CONSTRAINT ");
            st.Command.Append(name);
            st.Command.Append(" FOREIGN KEY (");
            st.Command.Append(String.Join(", ", fk.ChildColumns.ToArray()));
            st.Command.Append(") REFERENCES ");
            st.Command.Append(fk.ParentTable);
            st.Command.Append(" (");
            st.Command.Append(String.Join(", ", fk.ParentColumns.ToArray()));
            st.Command.Append(")");
            st.Command.Append(" ON DELETE CASCADE ON UPDATE CASCADE");
            // Recording the name here stops a second call in the same run from creating a
            // duplicate.
            foreignKeys.Add(name);
            return st;
        }

        /// <summary>
        /// A provider is a leaf: it has no child cell to delegate to.
        /// </summary>
        public bool hasChild()
        {
            return false;
        }

        public Cell getChild()
        {
            return null;
        }

        #region For Performance Stats

        /// <summary>
        /// sw times database calls and console output, prov times SQL generation; both only Start
        /// and Stop, so they accumulate across calls until reset elsewhere.
        /// </summary>
        public System.Diagnostics.Stopwatch sw;
        public System.Diagnostics.Stopwatch prov;

        #endregion For Performance Stats

        /// <summary>
        /// columnsPerTable, foreignKeys and triggers are left null here and filled by
        /// GetCurrentSchema on the first Process call.
        /// </summary>
        public SqlProvider()
        {
            keyColumnsPerTable = new Dictionary<string, List<string>>();
            ForeignKeyTable = new Dictionary<string, Dictionary<string, List<ForeignKey>>>();
            fkWorkList = new HashSet<string>();
            sw = new System.Diagnostics.Stopwatch();
            prov = new System.Diagnostics.Stopwatch();
        }

        protected void GetCurrentSchema()
        {
            // Table names compare as the database compares them, without regard to case.
            columnsPerTable = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            // Each call replaces all three caches, so anything recorded since the last load is
            // discarded.
            foreignKeys = new List<string>();
            triggers = new List<string>();
            var allColumns = DBConnection.getColumns();
            var fkColumns = DBConnection.getForeignKeys();
            var triggerData = DBConnection.getTriggers();

            // Groups column names by table from the TABLE_NAME and COLUMN_NAME fields of each row.
            foreach (System.Data.DataRow row in allColumns.Rows)
            {
                string tablename = (string)row["TABLE_NAME"];
                if (!columnsPerTable.ContainsKey(tablename))
                {
                    columnsPerTable[tablename] = new List<string>();
                }
                columnsPerTable[tablename].Add((string)row["COLUMN_NAME"]);
            }

            foreach (System.Data.DataRow row in fkColumns.Rows)
            {
                // Only constraint names are kept; they are later compared against serialized child
                // keys.
                foreignKeys.Add((string)row["CONSTRAINT_NAME"]);
            }

            foreach (System.Data.DataRow row in triggerData.Rows)
            {
                // Trigger names come from a "name" field, matched later against serialized keys in
                // CreateTier2ForeignKey.
                triggers.Add((string)row["name"]);
            }
        }

        /// <summary>
        /// Runs each operation of the transaction in order and returns the first query's result, or
        /// null when there is none.
        /// </summary>
        public virtual System.Data.DataSet Process(Transaction t)
        {
            // When the first operation is a Filter whose condition text contains the literal
            // '-__-', nothing is run and null is returned before the schema is even loaded.
            if (t.Contents.Count > 0)
            {
                if (t.Contents[0].root is GuavaData.Filter)
                {
                    Filter f = (Filter)t.Contents[0].root;
                    if (f.ConditionString.Contains("'-__-'"))
                    {
                        return null;
                    }
                }
            }
            // Loads the schema only once per instance, since columnsPerTable stays non-null
            // afterwards.
            if (columnsPerTable == null)
                GetCurrentSchema();

            foreach (var c in t.Contents)
            {
                prov.Start();
                // Visiting dispatches back into one of the Transform overloads below, so SQL
                // generation and its cache updates happen here.
                SqlText st = c.root.Visit(this);
                prov.Stop();
                // Statements are executed as soon as they are produced, so a later operation sees
                // the effect of an earlier one in the database; a null result means the operation
                // needs no SQL now.
                if (st != null && !c.root.isQuery)
                {
                    sw.Start();
                    DBConnection.ExecuteNonQuery(st.ToString());
                    sw.Stop();
                }
                else if (st != null)
                {
                    sw.Start();
                    var table = DBConnection.ExecuteQuery(st.ToString());
                    sw.Stop();
                    // Returning here skips any operations after the first query and also skips
                    // foreign-key processing for this call.
                    return table;
                }
            }

            // Foreign keys are handled only after every operation has run, so triggers and
            // constraints refer to tables that already exist.
            if (foundFK)
            {
                ProcessForeignKeys();
                foundFK = false;
            }

            return null;
        }

        /// <summary>
        /// Set by ForeignKey and DropForeignKey and cleared by Process once the work list has been
        /// processed.
        /// </summary>
        protected bool foundFK = false;

        /// <summary>
        /// Each queued key becomes either a declared constraint or a trigger. The generated text is
        /// written to the console, not run here. CreateTier2ForeignKey, however, does run its DROP
        /// statements directly. The work list is then cleared, so each key is handled once.
        /// </summary>
        protected void ProcessForeignKeys()
        {
            // Reused for each key and reset at the end of every pass, so a null from one key
            // cannot carry a previous key's text into the output.
            SqlText st = null;
            foreach (string key in fkWorkList)
            {
                // A key that a plain constraint can express gets one; every other key becomes a
                // trigger.
                ForeignKey singleTable = IsTier1FKSource(key);

                if (singleTable != null)
                    st = CreateTier1ForeignKey(singleTable);
                else
                {
                    st = CreateTier2ForeignKey(key);
                }

                if (st != null)
                {
                    sw.Start();
                    Console.WriteLine(st.ToString());
                    sw.Stop();
                }
                st = null;
            }
            fkWorkList.Clear();
        }

        /// <summary>
        /// Adds a nullable column, or returns null when the cache already lists it; the table must
        /// already be in columnsPerTable or the lookup throws.
        /// </summary>
        public SqlText Transform(AddColumn ac)
        {
            if (columnsPerTable[ac.Table].Contains(ac.Column))
            {
                return null;
            }

            SqlText result = new SqlText();
            result.Command.Append("ALTER TABLE ");
            result.Command.Append(ac.Table);
            result.Command.Append(" ADD ");
            result.Command.Append(ac.Column);
            result.Command.Append(" ");
            result.Command.Append(ac.Domain.DBType);
            result.Command.Append(" NULL");
            // Records the column so a repeated AddColumn for it in the same run produces nothing.
            columnsPerTable[ac.Table].Add(ac.Column);
            return result;
        }

        /// <summary>
        /// Produces no SQL, so Process runs nothing for this operation.
        /// </summary>
        public SqlText Transform(AddElement ae)
        {
            return null;
        }

        /// <summary>
        /// Creates the table when the cache does not know it, or adds only the missing columns when
        /// it does; returns null when there is nothing to do.
        /// </summary>
        public SqlText Transform(AddTable at)
        {
            // The key list is recorded even when the table already exists, so DropElement and the
            // tier-1 check see the latest keys.
            keyColumnsPerTable[at.Table] = at.Keys;
            SqlText result = new SqlText();
            int i;
            if (!columnsPerTable.ContainsKey(at.Table))
            {
                result.Command.Append("CREATE TABLE ");
                result.Command.Append(at.Table);
                result.Command.Append(" (");
                // The first column is written outside the loop so commas go only between columns;
                // this requires at least one column.
                result.Command.Append(at.Columns[0]);
                result.Command.Append(" ");
                result.Command.Append(at.Domains[0].DBType);
                // A key column is NOT NULL only when the primary key is enforced; every other
                // column allows NULL.
                result.Command.Append(at.Keys.Contains(at.Columns[0]) && at.EnforcePrimaryKey ?
                    " NOT NULL" : " NULL");
                for (i = 1; i < at.Columns.Count; i++)
                {
                    result.Command.Append(", ");
                    result.Command.Append(at.Columns[i]);
                    result.Command.Append(" ");
                    result.Command.Append(at.Domains[i].DBType);
                    result.Command.Append(at.Keys.Contains(at.Columns[i]) && at.EnforcePrimaryKey ?
                        " NOT NULL" : " NULL");
                }
                // The constraint is named pk_ followed by the table name, e.g. pk_Orders, and
                // lists the keys in the order given.
                if (at.EnforcePrimaryKey && at.Keys.Count > 0)
                {
                    result.Command.Append(", ");
                    result.Command.Append("CONSTRAINT pk_");
                    result.Command.Append(at.Table);
                    result.Command.Append(" PRIMARY KEY CLUSTERED (");
                    result.Command.Append(String.Join(", ", at.Keys.ToArray()));
                    result.Command.Append("))");
                }
                else
                {
                    result.Command.Append(")");
                }
                // Caches the column list so later operations on this table see it.
                columnsPerTable[at.Table] = at.Columns;
            }
            else
            {
                var cols = columnsPerTable[at.Table];
                for (i = 0; i < at.Columns.Count; i++)
                {
                    // Columns already present are skipped, so re-adding a table is harmless.
                    // Example: cached [Id, Name] and requested [Id, Name, Age] give "ALTER TABLE T
                    // ADD Age int" when Age's DBType is int.
                    if (cols.Contains(at.Columns[i]))
                    {
                        continue;
                    }

                    result.Command.Append("ALTER TABLE ");
                    result.Command.Append(at.Table);
                    result.Command.Append(" ADD ");
                    result.Command.Append(at.Columns[i]);
                    result.Command.Append(" ");
                    result.Command.Append(at.Domains[i].DBType);
                    // Several missing columns become one batch of ALTER statements separated by
                    // semicolons.
                    result.Command.Append(";");
                    columnsPerTable[at.Table].Add(at.Columns[i]);
                }
                if (!result.hasNoCommand)
                    result.Command.Length -= 1; //take off trailing semicolon
            }
            // An existing table with every column present yields no text and therefore null.
            if (result.hasNoCommand)
            {
                return null;
            }
            else
                return result;
        }

        /// <summary>
        /// Uses SQL Server's sp_rename with the 'COLUMN' type and the table.column form for the old
        /// name; the cached column lists are left as they are.
        /// </summary>
        public SqlText Transform(AlterColumnRename acr)
        {
            SqlText result = new SqlText();
            result.Command.Append("EXEC sp_rename '");
            result.Command.Append(acr.Table);
            result.Command.Append(".");
            result.Command.Append(acr.OldName);
            result.Command.Append("', '");
            result.Command.Append(acr.NewName);
            result.Command.Append("', 'COLUMN'");
            return result;
        }

        /// <summary>
        /// Renames a value rather than a column: every row holding the old value in the column gets
        /// the new one, both wrapped through Common.Wrap.
        /// </summary>
        public SqlText Transform(AlterElementRename aer)
        {
            SqlText result = new SqlText();
            result.Command.Append("UPDATE ");
            result.Command.Append(aer.Table);
            result.Command.Append(" SET ");
            result.Command.Append(aer.Column);
            result.Command.Append("=");
            result.Command.Append(Common.Wrap(aer.NewName));
            result.Command.Append(" WHERE ");
            result.Command.Append(aer.Column);
            result.Command.Append("=");
            result.Command.Append(Common.Wrap(aer.OldName));
            return result;
        }

        /// <summary>
        /// Renames the table with sp_rename.
        /// </summary>
        public SqlText Transform(AlterTableRename atr)
        {
            SqlText result = new SqlText();
            result.Command.Append("EXEC sp_rename '");
            result.Command.Append(atr.OldName);
            result.Command.Append("', '");
            result.Command.Append(atr.NewName);
            result.Command.Append("'");
            return result;
        }

        /// <summary>
        /// Builds NOT EXISTS from the inner side, and the join type chooses which child is outer.
        /// The join condition is written to the inner WHERE.
        /// </summary>
        public SqlText Transform(AntiSemiJoin asj)
        {
            // Both children are visited before either is chosen as outer, so each is converted
            // exactly once.
            SqlText st1 = asj.Child1.Visit(this);
            SqlText st2 = asj.Child2.Visit(this);
            SqlText oSt, iSt;
            if (asj.Type == JoinType.LEFT)
            {
                oSt = st1;
                iSt = st2;
            }
            else
            {
                oSt = st2;
                iSt = st1;
            }
            // The inner query's select list is cleared before it is nested inside NOT EXISTS.
            iSt.ClearProjection();
            if (!iSt.hasNoWhere)
            {
                // An existing WHERE is parenthesized before the AND, so an OR inside it cannot
                // bind to the added condition; e.g. "a=1 OR b=2" becomes "(a=1 OR b=2) AND <join
                // condition>".
                iSt.Where.Insert(0, "(");
                iSt.Where.Append(") AND ");
            }
            iSt.Where.Append(asj.JoinCondition);

            if (!oSt.hasNoWhere)
            {
                oSt.Where.Insert(0, "(");
                oSt.Where.Append(") AND ");
            }
            oSt.Where.Append("NOT EXISTS (");
            oSt.Where.Append(iSt.ToString());
            oSt.Where.Append(")");

            // The outer statement carries the whole anti-join, with the inner query nested in its
            // WHERE.
            return oSt;
        }

        /// <summary>
        /// Replaces the function's input columns with its output columns computed from their SQL
        /// expressions; only functions with an SqlFunctionDefintion are accepted.
        /// </summary>
        public SqlText Transform(ApplyOp ap)
        {
            if (ap.F is SqlFunctionDefintion)
            {
                List<string> SqlInputs = new List<string>();
                SqlText result = ap.Child.Visit(this);
                foreach (var v in ap.Input)
                {
                    // Each input expression is taken from the child's projection and then removed,
                    // so the inputs do not remain as separate output columns.
                    SqlInputs.Add(result[v]);
                    result.Remove(v);
                }
                for (int i = 0; i < ap.Output.Count; i++)
                {
                    // Output i gets the SQL from SqlString(i, ...) with all inputs in the order
                    // listed in ap.Input.
                    result.Add(
                        ap.Output[i],
                        (ap.F as SqlFunctionDefintion).SqlString(i, SqlInputs.ToArray())
                        );
                }
                return result;
            }
            throw new Exception("Functions that do not have an Sql Function Definition defined are not currently supported.");
        }

        /// <summary>
        /// Yields an empty SqlText rather than null.
        /// </summary>
        public SqlText Transform(Check ch)
        {
            return new SqlText();
        }

        /// <summary>
        /// Merges two children into one SELECT: FROM parts joined with CROSS JOIN, WHERE parts
        /// ANDed, and projections combined.
        /// </summary>
        public SqlText Transform(CrossJoin cj)
        {
            SqlText outerSt = cj.Child1.Visit(this),
                    st2 = cj.Child2.Visit(this);
            // When the first child has no FROM, the second's is used as is; when the second has
            // none, the first is kept unchanged.
            if (!outerSt.hasNoFrom && !st2.hasNoFrom)
            {
                outerSt.From.Insert(0, "(");
                outerSt.From.Append(" CROSS JOIN ");
                outerSt.From.Append(st2.From);
                outerSt.From.Append(")");
            }
            else if (!st2.hasNoFrom)
            {
                outerSt.From = st2.From;
            }
            if (!outerSt.hasNoWhere && !st2.hasNoWhere)
            {
                outerSt.Where.Insert(0, "(");
                outerSt.Where.Append(") AND (");
                outerSt.Where.Append(st2.Where);
                outerSt.Where.Append(")");
            }
            else if (!st2.hasNoWhere)
            {
                outerSt.Where = st2.Where;
            }
            // On a duplicate alias the first child's expression wins and the second's is dropped.
            foreach (string s in st2.projectAliases)
                if (!outerSt.projectAliases.Contains(s))
                    outerSt.Add(s, st2[s]);
            return outerSt;
        }

        /// <summary>
        /// With no conditions the statement deletes every row; otherwise Columns[i] is paired with
        /// Conditions[i] and all are ANDed.
        /// </summary>
        public SqlText Transform(Delete d)
        {
            SqlText result = new SqlText();
            result.Command.Append("DELETE FROM ");
            result.Command.Append(d.Table);
            if (d.Conditions.Count == 0)
                return result;
            result.Command.Append(" WHERE ");
            result.Command.Append(d.Columns[0]);
            result.Command.Append(d.Conditions[0].ToString());
            for (int i = 1; i < d.Conditions.Count; i++)
            {
                result.Command.Append(" AND ");
                result.Command.Append(d.Columns[i]);
                result.Command.Append(d.Conditions[i].ToString());
            }
            return result;
        }

        /// <summary>
        /// Also removes the column from the cache; the table must be present there or the lookup
        /// throws.
        /// </summary>
        public SqlText Transform(DropColumn dc)
        {
            SqlText result = new SqlText();
            result.Command.Append("ALTER TABLE ");
            result.Command.Append(dc.Table);
            result.Command.Append(" DROP COLUMN ");
            result.Command.Append(dc.Column);
            columnsPerTable[dc.Table].Remove(dc.Column);

            return result;
        }

        /// <summary>
        /// Removes a value: for a key column the rows holding it are deleted, for any other column
        /// the value is set to NULL and the rows stay.
        /// </summary>
        public SqlText Transform(DropElement de)
        {
            SqlText result = new SqlText();
            if (keyColumnsPerTable[de.Table].Contains(de.Column))
            {
                result.Command.Append("DELETE FROM ");
                result.Command.Append(de.Table);
                result.Command.Append(" WHERE ");
                result.Command.Append(de.Column);
                result.Command.Append("=");
                result.Command.Append(Common.Wrap(de.Element));
            }
            else
            {
                result.Command.Append("UPDATE ");
                result.Command.Append(de.Table);
                result.Command.Append(" SET ");
                result.Command.Append(de.Column);
                result.Command.Append("=NULL WHERE ");
                result.Command.Append(de.Column);
                result.Command.Append("=");
                result.Command.Append(Common.Wrap(de.Element));
            }
            return result;
        }

        /// <summary>
        /// Only flags that foreign keys need processing after the transaction; no SQL is produced
        /// for it.
        /// </summary>
        public SqlText Transform(DropForeignKey dfk)
        {
            foundFK = true;
            return new SqlText();
        }

        /// <summary>
        /// Forgets the table's keys and columns so a later AddTable creates it again instead of
        /// altering it.
        /// </summary>
        public SqlText Transform(DropTable dt)
        {
            SqlText result = new SqlText();
            result.Command.Append("DROP TABLE ");
            result.Command.Append(dt.Table);

            keyColumnsPerTable.Remove(dt.Table);
            columnsPerTable.Remove(dt.Table);

            return result;
        }

        /// <summary>
        /// Builds the check SQL, which raises an error when the wrapped query returns any row.
        /// </summary>
        public SqlText Transform(Error er)
        {
            // The wrapped query is visited and embedded as a derived table named Temp, so any
            // query the visitor can render may be checked.
            SqlText result = new SqlText();
            result.Command.Append("DECLARE @count int ");
            result.Command.Append("SELECT @count=count(*) FROM (");
            result.Command.Append(er.Query.Visit(this).ToString());
            result.Command.Append(") AS Temp; IF @count>0 ");
            result.Command.Append("raiserror('Failed error check',18,1)");

            return result;
        }

        /// <summary>
        /// Builds an EXCEPT between two children as a derived table in FROM; a RowConstant child
        /// becomes a SELECT of its constant columns instead of being visited.
        /// </summary>
        public SqlText Transform(Except e)
        {
            SqlText result = new SqlText();

            result.From.Append("(");
            result.From.Append(e.Child1 is RowConstant ? "SELECT " + (e.Child1 as RowConstant).AsColumnText : e.Child1.Visit(this).ToString());
            result.From.Append(" EXCEPT ");
            result.From.Append(e.Child2 is RowConstant ? "SELECT " + (e.Child2 as RowConstant).AsColumnText : e.Child2.Visit(this).ToString());
            result.From.Append(")");
            // Without an alias a name like temp_3 is generated, since a derived table in FROM
            // needs one.
            if (e.alias != null)
            {
                result.From.Append(" AS ");
                result.From.Append(e.alias);
            }
            else
            {
                result.From.Append(" AS temp_");
                result.From.Append(iCount.ToString());
                iCount++;
            }

            // Each exposed column is added with empty expression text.
            foreach (string s in e.exposedColumns)
                result.Add(s, "");

            return result;
        }

        /// <summary>
        /// ANDs the filter's condition onto the child's WHERE, parenthesizing the existing part
        /// first; with no existing WHERE the condition becomes it.
        /// </summary>
        public SqlText Transform(Filter f)
        {
            SqlText result = f.Child.Visit(this);
            if (result.hasNoWhere)
            {
                result.Where =
                new StringBuilder(f.ConditionString);
            }
            else
            {
                result.Where.Insert(0, "(");
                result.Where.Append(")");
                result.Where.Append(" AND ");
                result.Where.Append(f.ConditionString);
            }

            return result;
        }

        /// <summary>
        /// Only records the foreign key; the constraint or trigger is made later in
        /// ProcessForeignKeys, and the null return means Process runs nothing now.
        /// </summary>
        public SqlText Transform(ForeignKey fk)
        {
            foundFK = true;
            fkWorkList.Add(SerializeTableAndColumns(fk.ChildTable, fk.ChildColumns));

            string tableKey = SerializeTableAndColumns(fk.ChildTable, fk.ChildColumns);
            // Foreign keys with the same child columns and the same child conditions fall into one
            // group. Example: two keys on Orders@CustId with no conditions share the group with
            // the empty key, so IsTier1FKSource sees two and chooses a trigger.
            string conditionKey = SerializeConditions(fk.ChildConditionColumns, fk.ChildConditions);
            if (!ForeignKeyTable.Keys.Contains(tableKey))
            {
                ForeignKeyTable.Add(tableKey, new Dictionary<string, List<ForeignKey>>());
            }
            var tables = ForeignKeyTable[tableKey];
            if (tables.ContainsKey(conditionKey))
            {
                tables[conditionKey].Add(fk);
            }
            else
            {
                List<ForeignKey> fks = new List<ForeignKey>();
                fks.Add(fk);
                tables[conditionKey] = fks;
            }
            return null;
        }

        /// <summary>
        /// Emits INSERT INTO with an explicit column list followed by the child's rendered query,
        /// so the child's columns must line up with i.Columns in order.
        /// </summary>
        public SqlText Transform(Insert i)
        {
            SqlText result = new SqlText();
            result.Command.Append("INSERT INTO ");
            result.Command.Append(i.Table);
            result.Command.Append(" (");
            result.Command.Append(String.Join(",", i.Columns.ToArray()));
            result.Command.Append(") ");
            result.Command.Append(i.Child.Visit(this).ToString());
            return result;
        }

        /// <summary>
        /// Same derived-table form as Except, with every child after the first joined by INTERSECT.
        /// </summary>
        public SqlText Transform(Intersect i)
        {
            SqlText result = new SqlText();

            result.From.Append("(");
            result.From.Append(i.Children[0] is RowConstant ? "SELECT " + (i.Children[0] as RowConstant).AsColumnText : i.Children[0].Visit(this).ToString());
            for (int index = 1; index < i.Children.Count; index++)
            {
                result.From.Append(" INTERSECT ");
                result.From.Append(i.Children[index] is RowConstant ? "SELECT " + (i.Children[index] as RowConstant).AsColumnText : i.Children[index].Visit(this).ToString());
            }
            result.From.Append(")");
            if (i.alias != null)
            {
                result.From.Append(" AS ");
                result.From.Append(i.alias);
            }
            else
            {
                result.From.Append(" AS temp_");
                result.From.Append(iCount.ToString());
                iCount++;
            }

            foreach (string s in i.exposedColumns)
                result.Add(s, "");
            return result;
        }

        /// <summary>
        /// Puts the join into the first child's FROM as "(A &lt;type&gt; JOIN B ON cond)", using
        /// the join type's ToString text as the keyword.
        /// </summary>
        public SqlText Transform(Join j)
        {
            SqlText outerSt = j.Child1.Visit(this);
            SqlText st2 = j.Child2.Visit(this);
            outerSt.From.Insert(0, "(");
            outerSt.From.Append(" ");
            outerSt.From.Append(j.Type.ToString());
            outerSt.From.Append(" JOIN ");
            outerSt.From.Append(st2.From);
            outerSt.From.Append(" ON ");
            outerSt.From.Append(j.JoinCondition);
            outerSt.From.Append(") ");
            // The second child's WHERE is ANDed into the outer WHERE, not into the ON clause.
            if (!outerSt.hasNoWhere && !st2.hasNoWhere)
            {
                outerSt.Where.Insert(0, "(");
                outerSt.Where.Append(") AND (");
                outerSt.Where.Append(st2.Where);
                outerSt.Where.Append(")");
            }
            else if (!st2.hasNoWhere)
            {
                outerSt.Where = st2.Where;
            }
            // Duplicate aliases keep the first child's expression, as in CrossJoin.
            foreach (string s in st2.projectAliases)
                if (!outerSt.projectAliases.Contains(s))
                    outerSt.Add(s, st2[s]);
            return outerSt;
        }

        /// <summary>
        /// Reached for operators with no more specific Transform overload; it always throws, naming
        /// the operator's type.
        /// </summary>
        public SqlText Transform(Operator o)
        {
            throw new Exception("Unknown operator of type " + o.GetType().Name + " found.");
        }

        /// <summary>
        /// Builds a pivot in the dialect chosen by Provider. KeyMap maps each source key column to
        /// its output alias, and FoldValues maps each value of AttCol to the output column that
        /// receives ValCol.
        /// </summary>
        public SqlText Transform(PivotOp po)
        {
            SqlText result, st2;
            st2 = po.Child.Visit(this);
            result = new SqlText();

            // SQL Server: the native PIVOT with max as the aggregate, and fold values referenced
            // as bracketed column names produced by PIVOT.
            if (SqlProvider.Provider == MSSQL_PROVIDER)
            {
                foreach (var kvp in po.KeyMap)
                {
                    result.Add(kvp.Value, po.NewAlias + "." + kvp.Key);
                }
                foreach (string foldValue in po.FoldValues.Keys)
                {
                    result.Add(po.FoldValues[foldValue], "[" + foldValue + "]");
                }

                result.From.Append("(");
                result.From.Append(st2.ToString());
                result.From.Append(") AS ");
                result.From.Append(po.NewAlias);
                result.From.Append(" PIVOT (max(");
                result.From.Append(po.NewAlias);
                result.From.Append(".");
                result.From.Append(po.ValCol);
                result.From.Append(") FOR ");
                result.From.Append(po.NewAlias);
                result.From.Append(".");
                result.From.Append(po.AttCol);
                result.From.Append(" IN ");
                result.From.Append(po.PivotValueList);
                result.From.Append(") AS ");
                result.From.Append(po.NewAlias);
            }
            else if (SqlProvider.Provider == MYSQL_PROVIDER)
            {
                // MySQL has no PIVOT, so DISTINCT key rows are LEFT JOINed once per fold value; a
                // key with no row for a value gets NULL there.
                result.IsDistinct = true;
                foreach (var kvp in po.KeyMap)
                {
                    result.Add(kvp.Value, po.NewAlias + "." + kvp.Key);
                }

                // for mySQL, do left join...
                int i = 0;
                st2 = po.Child.Visit(this);
                foreach (string foldValue in po.FoldValues.Keys)
                {
                    i++;
                    // Fold value n reads from subquery alias U_0n, e.g. values [A, B] read U_01.A
                    // and U_02.B.
                    result.Add(po.FoldValues[foldValue], "U_0" + i + "." + foldValue);
                }

                i = 0;
                result.From.Append("(" + st2.ToString() + ") AS " + po.NewAlias + "\r\n");
                foreach (string foldValue in po.FoldValues.Keys)
                {
                    i++;
                    result.From.Append("LEFT JOIN (\r\n");
                    result.From.Append("SELECT ");

                    foreach (var kvp in po.KeyMap)
                    {
                        result.From.Append(kvp.Value + ", ");
                    }
                    result.From.Append(po.ValCol + " AS " + foldValue + "\r\n");
                    result.From.Append("FROM(" + st2.ToString() + ") " + po.NewAlias + "\r\n");
                    // Each joined subquery keeps only rows whose AttCol equals that fold value,
                    // with the value written as a quoted literal.
                    result.From.Append("WHERE " + po.AttCol + " = '" + foldValue + "'\r\n");
                    result.From.Append(") AS U_0" + i + "\r\n");
                    result.From.Append("ON ");
                    int count = 0;
                    foreach (var kvp in po.KeyMap)
                    {
                        count++;
                        if (count > 1)
                            result.From.Append(" AND ");
                        result.From.Append(po.NewAlias + "." + kvp.Key + " = U_0" + i + "." + kvp.Key);
                    }
                    result.From.Append("\r\n");
                }
            }
            else if (SqlProvider.Provider == SqlProvider.ACCESS_PROVIDER)
            {
                // Access: the crosstab form TRANSFORM ... SELECT ... GROUP BY ... PIVOT, written
                // wholly into Command with key columns both selected and grouped.
                st2 = po.Child.Visit(this);
                st2.useSquareParaAlias = true;
                result.IsDistinct = true;
                result.useSquareParaAlias = true;
                result.Command.Append("TRANSFORM Max(").Append(po.NewAlias).Append(".").Append(po.ValCol).Append(")\r\n");
                result.Command.Append("SELECT ");
                int count = 0;
                foreach (var kvp in po.KeyMap)
                {
                    if (count > 0) result.Command.Append(", ");
                    result.Command.Append(po.NewAlias).Append(".").Append(kvp.Key);
                    count++;
                }
                result.Command.Append("\r\nFROM (").Append(st2.ToString()).Append(") AS ").Append(po.NewAlias);
                result.Command.Append("\r\nGROUP BY ");
                count = 0;
                foreach (var kvp in po.KeyMap)
                {
                    if (count > 0) result.Command.Append(", ");
                    result.Command.Append(po.NewAlias).Append(".").Append(kvp.Key);
                    count++;
                }
                result.Command.Append("\r\nPIVOT ").Append(po.NewAlias).Append(".").Append(po.AttCol);
            }
            else if (SqlProvider.Provider == SqlProvider.ORACLE_PROVIDER)
            {
                // Sets a static flag on PivotOp, so it stays set for all later pivots in the
                // process.
                PivotOp.IsOracle = true;

                foreach (var kvp in po.KeyMap)
                {
                    // Key columns are referenced unqualified here, since this branch gives the
                    // PIVOT result no alias.
                    result.Add(kvp.Value, kvp.Key);
                }
                foreach (string foldValue in po.FoldValues.Keys)
                {
                    result.Add(po.FoldValues[foldValue], foldValue);
                }

                result.From.Append("(");
                result.From.Append(st2.ToString());
                result.From.Append(") ");
                result.From.Append(" PIVOT (max(");
                result.From.Append(po.ValCol);
                result.From.Append(") FOR ");
                result.From.Append(po.AttCol);
                result.From.Append(" IN ");
                result.From.Append(po.PivotValueList);
                result.From.Append(") ");
            }
            else if (SqlProvider.Provider == SqlProvider.POSTGRES_PROVIDER)
            {
                // Postgres: the crosstab function takes the source query and the category list as
                // string literals, so inner quotes are doubled.
                result.From.Append("crosstab('");
                result.From.Append("SELECT ");
                foreach (var kvp in po.KeyMap)
                {
                    result.From.Append(kvp.Value + ", ");
                }
                result.From.Append(po.AttCol + ", ").Append(po.ValCol).Append("\r\n");
                result.From.Append(" FROM (").Append(st2.ToString().Replace("'", "''")).Append(") ").Append(po.NewAlias).Append("\r\n");
                // ORDER BY 1 sorts the source by its first column, the first key.
                result.From.Append("ORDER BY 1',\r\n");
                // crosstab fills the declared columns in the order of its categories, which are
                // the fold values in that order whether or not any row holds them.
                result.From.Append("'VALUES ").Append(string.Join(", ", po.FoldValues.Keys.Select(f => "(''" + f + "'')"))).Append("')").Append("\r\n");
                // crosstab needs the result columns declared: keys as integer and each fold value
                // as text, in the same order as the categories.
                result.From.Append(" AS ").Append(po.NewAlias).Append("(");
                int count = 0;
                foreach (var kvp in po.KeyMap)
                {
                    if (count != 0) result.From.Append(", ");
                    result.From.Append(kvp.Value + " integer");
                    count++;
                }
                foreach (string foldValue in po.FoldValues.Keys)
                {
                    result.From.Append(", ").Append(foldValue).Append(" text");
                }
                result.From.Append(")");
            }

            return result;
        }

        /// <summary>
        /// Keeps exactly the aliases in toProject: others are removed, and missing ones are added
        /// as a column named like the alias.
        /// </summary>
        public SqlText Transform(Project p)
        {
            SqlText st = p.Child.Visit(this);
            List<string> columnsToRemove = new List<string>();

            foreach (string exposedAlias in st.projectAliases)
            {
                if (!p.toProject.Contains(exposedAlias))
                    columnsToRemove.Add(exposedAlias);
            }
            // Removal happens after the scan, since changing projectAliases while enumerating it
            // would throw.
            foreach (string s in columnsToRemove)
            {
                st.Remove(s);
            }

            foreach (string alias in p.toProject)
                if (!st.projectAliases.Contains(alias))
                    st.Add(alias, alias);

            return st;
        }

        /// <summary>
        /// Exposes constant values: exposed column i maps to Fields[i] wrapped through Common.Wrap,
        /// with no FROM.
        /// </summary>
        public SqlText Transform(RowConstant rc)
        {
            SqlText st = new SqlText();
            for (int i = 0; i < rc.exposedColumns.Count; i++)
            {
                st.Add(rc.exposedColumns[i], Common.Wrap(rc.Fields[i]));
            }
            return st;
        }

        /// <summary>
        /// A base table reference: FROM "table AS alias", with each exposed name mapped to
        /// alias.column, e.g. Orders AS o with column Id exposed as OrderId gives OrderId → o.Id.
        /// </summary>
        public SqlText Transform(TableRef tr)
        {
            SqlText st = new SqlText();
            st.From.Append(tr.Table);
            st.From.Append(" AS ");
            st.From.Append(tr.Alias);
            for (int i = 0; i < tr.Columns.Count; i++)
            {
                st.Add(tr.exposedColumns[i], tr.Alias + "." + tr.Columns[i]);
            }
            return st;
        }

        /// <summary>
        /// Same derived-table form as Except, with the children joined by UNION, which removes
        /// duplicate rows.
        /// </summary>
        public SqlText Transform(Union u)
        {
            SqlText result = new SqlText();
            result.From.Append("(");
            result.From.Append((u.Children[0] is RowConstant) ? "SELECT " + (u.Children[0] as RowConstant).AsColumnText : u.Children[0].Visit(this).ToString());
            for (int index = 1; index < u.Children.Count; index++)
            {
                result.From.Append(" UNION ");
                result.From.Append((u.Children[index] is RowConstant) ? "SELECT " + (u.Children[index] as RowConstant).AsColumnText : u.Children[index].Visit(this).ToString());
            }
            result.From.Append(")");
            if (u.alias != null)
            {
                result.From.Append(" AS ");
                result.From.Append(u.alias);
            }
            else
            {
                result.From.Append(" AS temp_");
                result.From.Append(iCount.ToString());
                iCount++;
            }
            foreach (string s in u.exposedColumns)
            {
                result.Add(s, "");
            }
            return result;
        }

        /// <summary>
        /// Builds an unpivot in the dialect chosen by Provider. FoldColumns[0] is the key; the
        /// child's first exposed column is skipped in every branch, and each other exposed column
        /// becomes one (AttCol, ValCol) pair.
        /// </summary>
        public SqlText Transform(UnpivotOp uo)
        {
            SqlText result = null;
            if (SqlProvider.Provider == MSSQL_PROVIDER)
            {
                result = new SqlText();
                string key = uo.FoldColumns[0];

                SqlText st = uo.Child.Visit(this);
                List<string> exposed = uo.Child.exposedColumns;

                //do the unpivot
                result.Command.Append("SELECT " + string.Join(", ", uo.FoldColumns.ToArray()) + "\r\n");
                result.Command.Append("FROM\r\n");

                // The inner SELECT converts every folded column to sql_variant, because SQL
                // Server's UNPIVOT requires all listed columns to share one type.
                result.Command.Append("(SELECT " + key + ",\r\n");
                int count = 0;
                foreach (string s in exposed)
                {
                    count++;
                    if (count == 1)
                        continue;
                    if (count > 2)
                        result.Command.Append(",\r\n");
                    // The first four characters of the exposed name are dropped to get the folded
                    // column's name, e.g. "abcdPrice" gives "Price"; a name shorter than four
                    // characters throws.
                    string t = s.Substring(4);
                    result.Command.Append("Convert(sql_variant, " + s + ") AS " + t);
                }
                result.Command.Append("\r\nFROM (" + st.ToString() + ") " + uo.NewAlias + ") " + uo.NewAlias + "\r\n");
                result.Command.Append("UNPIVOT\r\n");
                result.Command.Append("(" + uo.ValCol + " FOR " + uo.AttCol + " IN (");
                count = 0;
                foreach (string s in exposed)
                {
                    count++;
                    if (count == 1)
                        continue;
                    if (count > 2)
                        result.Command.Append(", ");
                    string t = s.Substring(4);
                    result.Command.Append(t);
                }
                result.Command.Append(")) AS unpvt" + uo.NewAlias);
            }
            else if (SqlProvider.Provider == SqlProvider.ACCESS_PROVIDER
                || SqlProvider.Provider == MYSQL_PROVIDER)
            {
                result = new SqlText();
                List<string> exposed = uo.Child.exposedColumns;
                // Only this branch rejects a child with no exposed columns.
                if (exposed.Count == 0)
                    throw new Exception("There is no columns in the table");
                string key = uo.FoldColumns[0];
                SqlText st = uo.Child.Visit(this);
                int count = 0;
                // Without UNPIVOT, each folded column becomes its own SELECT, joined by UNION ALL
                // so rows are not deduplicated; the separator goes before the third column onward
                // because the first is skipped.
                foreach (string s in exposed)
                {
                    count++;
                    if (count > 2)
                        result.Command.Append("UNION ALL\r\n");
                    else if (count == 1)
                        continue;

                    string t = s.Substring(4);
                    if (SqlProvider.Provider == MYSQL_PROVIDER)
                    {
                        result.Command.Append("SELECT " + key + ", '" + t + "' AS '" + uo.AttCol + "', ");
                        result.Command.Append(s + " AS '" + uo.ValCol + "' \r\n");
                        result.Command.Append("FROM(" + st.ToString() + ") " + uo.NewAlias + "\r\n");

                        // Rows with NULL in the folded column are left out, as the native UNPIVOT
                        // would do.
                        result.Command.Append("WHERE " + s + " IS NOT NULL\r\n");
                    }
                    else if (SqlProvider.Provider == SqlProvider.ACCESS_PROVIDER)
                    {
                        result.Command.Append("SELECT " + key + ", '" + t + "' AS [" + uo.AttCol + "], ");
                        result.Command.Append(s + " AS [" + uo.ValCol + "] \r\n");
                        result.Command.Append("FROM(" + st.ToString() + ") " + uo.NewAlias + "\r\n");

                        result.Command.Append("WHERE " + s + " IS NOT NULL\r\n");
                    }
                }
                // One ORDER BY at the end sorts the whole UNION ALL by the key.
                result.Command.Append("ORDER BY " + key);
            }
            else if (SqlProvider.Provider == SqlProvider.ORACLE_PROVIDER)
            {
                result = new SqlText();
                string key = uo.FoldColumns[0];

                SqlText st = uo.Child.Visit(this);
                List<string> exposed = uo.Child.exposedColumns;

                //do the unpivot
                result.Command.Append("SELECT *");
                result.Command.Append("\r\nFROM\r\n");

                result.Command.Append("(SELECT " + key + ",\r\n");
                int count = 0;
                foreach (string s in exposed)
                {
                    count++;
                    if (count == 1)
                        continue;
                    if (count > 2)
                        result.Command.Append(",\r\n");
                    // TO_CHAR gives every folded column the same type for Oracle's UNPIVOT; the
                    // full exposed name is kept, not shortened.
                    result.Command.Append("TO_CHAR(" + s + ") AS " + s);
                }
                result.Command.Append("\r\nFROM (" + st.ToString() + ") " + uo.NewAlias + ") " + uo.NewAlias + "\r\n");
                result.Command.Append("UNPIVOT\r\n");
                result.Command.Append("(" + uo.ValCol + " FOR " + uo.AttCol + " IN (");
                count = 0;
                foreach (string s in exposed)
                {
                    count++;
                    if (count == 1)
                        continue;
                    if (count > 2)
                        result.Command.Append(", ");
                    result.Command.Append(s);
                }
                result.Command.Append(")) unpvt" + uo.NewAlias);
            }
            else if (SqlProvider.Provider == SqlProvider.POSTGRES_PROVIDER)
            {
                // Calls an unpivot function with the child query as a string literal (inner quotes
                // doubled), the alias, the key, and two text arrays of column names.
                result = new SqlText();
                SqlText st = uo.Child.Visit(this);

                List<string> exposed = uo.Child.exposedColumns;
                string key = uo.FoldColumns[0];
                int count = 0;
                result.Command.Append("SELECT * FROM unpivot('");
                result.Command.Append(st.ToString().Replace("'", "''"));
                result.Command.Append("', '").Append(uo.NewAlias);
                result.Command.Append("', '").Append(key).Append("', '{");
                foreach (string s in exposed)
                {
                    count++;
                    if (count == 1)
                        continue;
                    if (count > 2)
                        result.Command.Append(", ");

                    // The first array uses the raw exposed name when the child is a plain table
                    // reference and the shortened name otherwise; the second array always uses the
                    // shortened name.
                    if (uo.Child is TableRef)
                        result.Command.Append("\"").Append(s).Append("\"");
                    else
                    {
                        string t = s.Substring(4);
                        result.Command.Append("\"").Append(t).Append("\"");
                    }
                }
                result.Command.Append("}'::text[], '{");
                count = 0;
                foreach (string s in exposed)
                {
                    count++;
                    if (count == 1)
                        continue;
                    if (count > 2)
                        result.Command.Append(", ");
                    string t = s.Substring(4);
                    result.Command.Append("\"").Append(t).Append("\"");
                }
                result.Command.Append("}'::text[])").Append("\r\n");
                result.Command.Append("AS ").Append(uo.NewAlias).Append("(");
                // The function's result columns must be declared: key as integer, attribute and
                // value as text.
                result.Command.Append(key).Append(" integer, ").Append(uo.AttCol).Append(" text, ");
                result.Command.Append(uo.ValCol).Append(" text)").Append("\r\n");
                result.Command.Append("ORDER BY ").Append(key);
            }
            return result;
        }

        /// <summary>
        /// Returns null when no columns are set, so Process runs nothing; otherwise the child's
        /// query is turned into an UPDATE by ToUpdateString.
        /// </summary>
        public SqlText Transform(Update up)
        {
            if (up.Columns.Count <= 0) return null;

            SqlText st1 = up.Child.Visit(this),
                       st = new SqlText();
            if (up.needJoin)
            {
                // Two inserts at position 0 in reverse order give "Table LEFT JOIN <child FROM> ON
                // <JoinString>".
                st1.From.Insert(0, " LEFT JOIN ");
                st1.From.Insert(0, up.Table);
                st1.From.Append(" ON ");
                st1.From.Append(up.JoinString);
                // The update's condition becomes the WHERE when the child has none, or is ANDed
                // after the child's WHERE in parentheses; an empty condition string leaves it
                // untouched.
                if (st1.hasNoWhere && up.ConditionString != "")
                {
                    st1.Where = new StringBuilder(up.ConditionString);
                }
                else if (up.ConditionString != "")
                {
                    st1.Where.Insert(0, "(");
                    st1.Where.Append(")");
                    st1.Where.Append(" AND (");
                    st1.Where.Append(up.ConditionString);
                    st1.Where.Append(")");
                }
            }
            else if (up.ConditionString != "")
            {
                // Without a join, a non-empty condition replaces any WHERE the child produced.
                st1.Where = new StringBuilder(up.ConditionString);
            }
            st.Command = new StringBuilder(st1.ToUpdateString(up.Table, up.Columns));
            return st;
        }

        #region SemanticUnits

        /// <summary>
        /// Always returns an empty list, whatever the table.
        /// </summary>
        public List<SemanticUnit> SemanticUnits(string table)
        {
            return new List<SemanticUnit>();
        }

        #endregion SemanticUnits
    }
}
