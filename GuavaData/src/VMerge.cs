/*
 * Maps two logical tables, a left one and a right one that shares its keys, onto the single
 * physical left table by rewriting the commands that name either of them. AddTable calls record
 * each side's keys and column domains in the dictionaries and key lists, and the left table must
 * be added first. Adding the right table emits AddColumn commands for its non-key columns on the
 * left table. Later column, element and table commands are checked against and update those
 * recorded schemas, and are then either retargeted to the left table or passed on through
 * NotifyChange. Inserts and deletes on the right table become updates of the left table, reads of
 * the right table become filtered reads of the left one, Inverse yields a VSplit, and the XML
 * methods save and restore the two table names.
 */
using System;
using String = System.String;
using Boolean = System.Boolean;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Diagnostics;
using System.Data;
using GuavaData.Domain;
using GuavaData;

namespace GuavaData
{
    // Implementation of Guava v-merge.
    // Merges the columns of a table into another table that shares its keys.
    public class VMerge:Transform {

        /// <summary>
        /// Current names of the two logical tables. The merged data lives in the physical table
        /// named by left, and AlterTableRename updates both fields.
        /// </summary>
        String left;
        String right;

        List<String> keep;
        List<String> rNonPk;
        /// <summary>
        /// Key columns of the left table, taken from its AddTable. Most methods test column names
        /// against this list to tell keys from data columns. It is null before the left table is
        /// added and after it is dropped.
        /// </summary>
        List<string> inputKeysLeft;
        /// <summary>
        /// Key columns of the right table. AddTable checks that each one is also a left key, and
        /// DropTable uses the list to skip keys when dropping the right table's columns.
        /// </summary>
        List<string> inputKeysRight;
        /// <summary>
        /// Column name to domain for the left table, keys included. It is null until the left table
        /// is added and is reset to null when that table is dropped, which lets AddTable detect a
        /// second add.
        /// </summary>
        Dictionary<String, Domain.Domain> inputColumnsLeft; //First column is key
        /// <summary>
        /// Column name to domain for the right table. AddTable fills it with the key columns first
        /// and then the non-key ones, in the order of the right table's column list. Its non-key
        /// entries are the columns the right table contributes to the physical left table.
        /// </summary>
        Dictionary<String, Domain.Domain> inputColumnsRight; //First column is key
        /// <summary>
        /// Condition columns and conditions of the foreign key from right to left, kept as parallel
        /// lists matched index for index. Reads of the right table filter the left table with them.
        /// </summary>
        List<string> mergeFKColumns;
        List<Condition> mergeFKConditions;
        /// <summary>
        /// Parent columns of each foreign key from right to left found when a table is added. Only
        /// its count is used, to require that such a key exists.
        /// </summary>
        List<string> fkColumnsSeen;
        List<String> rightFKChildren;
        List<String> leftFKChildren;
        public bool revOutput = false;

        // Create a v-merge transformation.
        // leftTable: The name of the table which will get the values from the right table.
        // rightTable: The name of the table with the values to move to the left table.
        public VMerge(String leftTable, String rightTable) {
            // Both sides map onto one physical table, so identical names would make every
            // left/right test below ambiguous.
            if (leftTable == rightTable)
                throw new TransformException("The tables " + leftTable + ", " + rightTable + " to be VMerged can not be same");
            left = leftTable;
            right = rightTable;
            // These lists start empty, but the schema dictionaries and key lists stay null until
            // AddTable records a side.
            keep = new List<string>();
            rNonPk = new List<string>();
            fkColumnsSeen = new List<string>();
            mergeFKConditions = new List<Condition>();
            mergeFKColumns = new List<string>();
            rightFKChildren = new List<string>();
            leftFKChildren = new List<string>();
        }

        /// <summary>
        /// A new column on either side becomes a column of the physical left table, so its name
        /// must be unique across both recorded schemas. The uniqueness check runs only once both
        /// schemas exist.
        /// </summary>
        internal override void Expand(AddColumn ac, Command c)
        {
            if (ac.Table != left && ac.Table != right)
                return;
            if(inputColumnsLeft != null && inputColumnsRight != null){
                if(inputColumnsLeft.ContainsKey(ac.Column) || inputColumnsRight.ContainsKey(ac.Column)) 
                    throw new Exception("Column " + ac.Column + " already exists in table " + ac.Table + ".");
            }
             // The domain is recorded on the side the command named, before the command is
             // retargeted, so later commands can still tell which logical table owns the column.
             if(ac.Table == left)
                inputColumnsLeft[ac.Column] = ac.Domain;
            else
                inputColumnsRight[ac.Column] = ac.Domain;

            // After retargeting, the command goes on to add the column to the physical left table.
            ac.Table = left;
        }

        /// <summary>
        /// Renames a column of either side. Because both sides share one physical table, the new
        /// name is checked against both schemas. The entry then moves within whichever dictionary
        /// holds the old name, with left checked first, whatever table the command named.
        /// </summary>
        internal override void Expand(AlterColumnRename acr, Command c)
        {
            if (acr.Table != left && acr.Table != right)
                return;
            if(inputColumnsLeft.ContainsKey(acr.NewName) || inputColumnsRight.ContainsKey(acr.NewName))
                throw new Exception("Column " + acr.NewName + " already exists in table " + acr.Table + ", cant rename to this.");
            if(!inputColumnsLeft.ContainsKey(acr.OldName) && !inputColumnsRight.ContainsKey(acr.OldName))
                throw new Exception("Column " + acr.NewName + " does not exist in table " + acr.Table + ", cant rename.");
            acr.Table = left;
            // Add followed by Remove keeps the same domain object under the new name. The checks
            // above have already made sure the new name is free on both sides.
            if (inputColumnsLeft.ContainsKey(acr.OldName)){
                inputColumnsLeft.Add(acr.NewName, inputColumnsLeft[acr.OldName]);
                inputColumnsLeft.Remove(acr.OldName);
            }
            else if(inputColumnsRight.ContainsKey(acr.OldName)){
                inputColumnsRight.Add(acr.NewName, inputColumnsRight[acr.OldName]);
                inputColumnsRight.Remove(acr.OldName);
            }
        }

        /// <summary>
        /// Drops a column of either side from the physical left table. Existence is checked across
        /// both schemas, but the entry is removed only from the side the command named.
        /// </summary>
        internal override void Expand(DropColumn dc, Command c)
        {
            if (dc.Table != left && dc.Table != right)
                return;
            if (!inputColumnsLeft.ContainsKey(dc.Column) && !inputColumnsRight.ContainsKey(dc.Column))
                throw new Exception("Column " + dc.Column + " does not exist in table " + dc.Table + ".");
            // The side must be read before the table name is overwritten on the next line.
            bool fromLeft = dc.Table == left;
            dc.Table = left;
            if (fromLeft){
                inputColumnsLeft.Remove(dc.Column);
            }
            else{
                inputColumnsRight.Remove(dc.Column);
            }
        }

        /// <summary>
        /// Adds an element to an enumerated column's domain in the recorded schema of the side the
        /// command named, and a duplicate element throws. Only a command on the right table is
        /// retargeted, since a left one already names the physical table.
        /// </summary>
        internal override void Expand(AddElement ae, Command c)
        {
                if (ae.Table != left && ae.Table != right)
                    return;
                if(!(inputColumnsLeft.ContainsKey(ae.Column))&&!(inputColumnsRight.ContainsKey(ae.Column)))
                    throw new Exception("Column " + ae.Column + " does not exist in table " + ae.Table + ", unable to add element " + ae.Element + ".");
                 if(ae.Table == right){
                    Enumerated rDomain = inputColumnsRight[ae.Column] as Enumerated;
                    if (rDomain.Items.Contains(ae.Element))
                        throw new Exception("Domain already contains the element " + ae.Element + ".");
                    ae.Table = left;
                    rDomain.Items.Add(ae.Element);
                    inputColumnsRight[ae.Column] = rDomain;
                }
                else{
                    Enumerated lDomain = inputColumnsLeft[ae.Column] as Enumerated;
                    if (lDomain.Items.Contains(ae.Element))
                        throw new Exception("Domain already contains the element " + ae.Element + ".");
                    lDomain.Items.Add(ae.Element);
                    inputColumnsLeft[ae.Column] = lDomain;
                }
        }

        /// <summary>
        /// Renames an element of an enumerated domain on the named side. The old name must be
        /// present and the new one absent. The new name is appended after the old one is removed,
        /// so renaming b to x in items [a, b, c] gives [a, c, x].
        /// </summary>
        internal override void Expand(AlterElementRename aer, Command c)
        {
            if (aer.Table != left && aer.Table != right)
                return;
            if(!inputColumnsLeft.ContainsKey(aer.Column) && !inputColumnsRight.ContainsKey(aer.Column))
                throw new Exception("Column " + aer.Column + " does not exist in table " + aer.Table + ", unable to rename element " + aer.OldName + ".");
            if(aer.Table == left){
			    Enumerated tDomain = inputColumnsLeft[aer.Column] as Enumerated;
			    if (!tDomain.Items.Contains(aer.OldName))
				    throw new Exception("Element " + aer.OldName + " does not exist in the domain, cannot rename.");
			    if (tDomain.Items.Contains(aer.NewName))
				    throw new Exception("Cannot rename element " + aer.OldName + ".  Domain already contains the element " + aer.NewName + ".");
			    tDomain.Items.Remove(aer.OldName);
			    tDomain.Items.Add(aer.NewName);
			    inputColumnsLeft[aer.Column] = tDomain;
                return;
            }
            else if(aer.Table == right){
                 Enumerated tDomain = inputColumnsRight[aer.Column] as Enumerated;
			    if (!tDomain.Items.Contains(aer.OldName))
				    throw new Exception("Element " + aer.OldName + " does not exist in the domain, cannot rename.");
			    if (tDomain.Items.Contains(aer.NewName))
				    throw new Exception("Cannot rename element " + aer.OldName + ".  Domain already contains the element " + aer.NewName + ".");
			    tDomain.Items.Remove(aer.OldName);
			    tDomain.Items.Add(aer.NewName);
			    inputColumnsRight[aer.Column] = tDomain;
			    // Only the right-side command needs retargeting; the left branch returned with its
			    // table already naming the physical table.
			    aer.Table = left;
            }
        }

        /// <summary>
        /// Drops an enumerated element from the domain of the side the command named, after
        /// checking that at least one side's domain holds it.
        /// </summary>
        internal override void Expand(DropElement de, Command c)
        {
            if (de.Table != left && de.Table != right)
                return;
            if (!inputColumnsLeft.ContainsKey(de.Column) && !inputColumnsRight.ContainsKey(de.Column))
                throw new Exception("Column " + de.Column + " does not exist in table " + de.Table + ", unable to drop element " + de.Element + ".");  
            // The column may stand on one side only; the other side's domain is then null.
            Enumerated lDomain = inputColumnsLeft.ContainsKey(de.Column) ? inputColumnsLeft[de.Column] as Enumerated : null;
            Enumerated rDomain = inputColumnsRight.ContainsKey(de.Column) ? inputColumnsRight[de.Column] as Enumerated : null;
            // IndexOf gives -1 when the element is absent, and a missing side also counts as -1,
            // so the sum is -2 only when neither side holds the element. For example, an element
            // at index 2 on the left with no right column gives 2 + -1 = 1, which passes.
            int match = (lDomain == null ? -1 : lDomain.Items.IndexOf(de.Element)) + (rDomain == null ? -1 : rDomain.Items.IndexOf(de.Element));
            if (match == -2)
			    throw new Exception("Domain does not contain the element " + de.Element + ".");
            // Removal uses the side named by the command, not the side where the element was
            // found.
            if (de.Table == left){
                lDomain.Items.Remove(de.Element);
                inputColumnsLeft[de.Column] = lDomain;
            }
            else{
                rDomain.Items.Remove(de.Element);
                inputColumnsRight[de.Column] = rDomain;
                de.Table = left;
            }
        }

        // Get the fk, the keys and the element columns for the new table.
        internal override void Expand(AddTable at, Command c)
        {
                    // Runs for the left and the right table alike. Before either side is recorded,
                    // the surrounding container must hold a foreign key from the right table to
                    // the left one with no child conditions, and that key's parent columns and
                    // parent conditions are gathered here.
                    if (at.Table != left && at.Table != right)
                        return;
                    foreach (Command comm in c.container.Contents)
                    {
                        if (comm.root is ForeignKey)
                        {
                            ForeignKey thisFK = (ForeignKey) comm.root;
                            if (thisFK.ChildTable.Equals(right) && thisFK.ParentTable.Equals(left))
                            {
                                if (thisFK.ChildConditions.Count > 0)
                                    throw new Exception("Foreign key for a vmerge is not allowed to have child conditions.");

                                fkColumnsSeen.AddRange(thisFK.ParentColumns);
                                // ParentConditionColumns and ParentConditions are read index for
                                // index, so each pair stays aligned in mergeFKColumns and
                                // mergeFKConditions.
                                for (int i = 0; i < thisFK.ParentConditionColumns.Count; i++)
                                {
                                    mergeFKColumns.Add(thisFK.ParentConditionColumns[i]);
                                    mergeFKConditions.Add(thisFK.ParentConditions[i]);
                                }
                            }
                        }
                    }
                    if (fkColumnsSeen.Count == 0) throw new Exception("No foreign keys found linking tables: " + left + " and " + right);


                    // A non-null schema means that side was already added. DropTable sets it back
                    // to null, so a dropped table can be added again.
                    if ((at.Table == left && inputColumnsLeft != null) ||
                        (at.Table == right && inputColumnsRight != null))
                    {
                        throw new Exception("Table " + at.Table + " already exists.");
                    }

                    // Add table with key and single column (order of addition)
                    if (at.Table == right)
                    {
                        // The right table's keys and domains are checked against the left schema,
                        // so the left table must be recorded first.
                        if (inputColumnsLeft == null)
                        {
                            throw new Exception("Table " + left + " has to exist before table " + right + "can be merged.");
                        }
                        inputKeysRight = new List<string>();
                        inputColumnsRight = new Dictionary<string, Domain.Domain>();
                        List<String> newInputKeysRight = at.Keys;
                        List<String> newInputColumnsRight = new List<String>(at.Columns);
                        List<Domain.Domain> newInputColumnDomainsRight = new List<Domain.Domain>(at.Domains.Select(d => d.Clone));
                        List<Command> addCommands = new List<Command>();

                        Dictionary<String, Domain.Domain> tempColumnsRight = new Dictionary<string, Domain.Domain>();
                        //Check that keys match
                        foreach (string col in newInputKeysRight)
                        {
                            // Every right key must already be a left key. For an enumerated key,
                            // every item of the right domain must also be in the left domain: {a,
                            // b} against {a, b, c} passes, while {a, d} fails.
                            if (!inputKeysLeft.Contains(col))
                                throw new Exception("Key " + col + " is not in table to be merged with.");
                            //Check that domains matches
                            Enumerated domainLeft = inputColumnsLeft[col] as Enumerated;
                            // Domains are looked up by the key's position in at.Columns.
                            Enumerated domainRight = newInputColumnDomainsRight[newInputColumnsRight.IndexOf(col)] as Enumerated;
                            if (domainRight != null) //only enumerated key domains are compared
                                foreach (String item in domainRight.Items)
                                {
                                    if (!domainLeft.Items.Contains(item))
                                        throw new Exception("The domain of key column " + col + " is not a subset of the table to be merged with.");
                                }
                            // Keys go into the right schema first, so its dictionary lists keys
                            // before data columns.
                            tempColumnsRight.Add(col, newInputColumnDomainsRight[newInputColumnsRight.IndexOf(col)]);
                        }

                        //To preserve ordering we add the columns but cant add the ones that exists in both tables.
                        for (int i = 0; i < newInputColumnsRight.Count; i++)
                        {
                            // Non-key columns become new columns of the physical left table, in
                            // at.Columns order, and a name already in the left schema throws. For
                            // example, left keys [id] and right columns [id, color] yield one
                            // AddColumn(left, color).
                            if (!inputKeysLeft.Contains(newInputColumnsRight[i]))
                            {
                                if (inputColumnsLeft.ContainsKey(newInputColumnsRight[i]))
                                    throw new Exception("Column " + newInputColumnsRight[i] + " already exists in the merge table.");
                                addCommands.Add(new Command(new AddColumn(left, newInputColumnsRight[i], newInputColumnDomainsRight[i].Clone)));
                                tempColumnsRight.Add(newInputColumnsRight[i], newInputColumnDomainsRight[i].Clone);
                            }
                        }
                        // The generated AddColumn commands are passed to NotifyChange, and the
                        // right schema and keys are set only after that call.
                        c.NotifyChange(addCommands.ToArray());
                        inputColumnsRight = tempColumnsRight;
                        inputKeysRight = newInputKeysRight;
                    }
                    else
                    {
                        // Recording the left table only stores its keys and domains; the AddTable
                        // command itself is left unchanged and still names the left table.
                        inputColumnsLeft = new Dictionary<string, Domain.Domain>();
                        inputKeysLeft = new List<string>();

                        List<String> newInputKeysLeft = at.Keys;
                        inputKeysLeft = newInputKeysLeft;
                        // Columns and Domains are read index for index, so they must have equal
                        // counts.
                        if (at.Columns != null)
                        {
                            for (int i = 0; i < at.Columns.Count; i++)
                            {
                                inputColumnsLeft[at.Columns[i]] = at.Domains[i].Clone;
                            }
                        }
                    }
            
        }

        // Process the renaming command
        internal override void Expand(AlterTableRename atr, Command c)
        {
            // A rename that would make the two stored names equal throws, which keeps the
            // constructor's rule that the tables differ.
            if (atr.OldName != left && atr.OldName != right)
                return;
            // The right table has no physical table of its own, so renaming it changes only the
            // stored name, and NotifyChange is called with an empty command array. Renaming left
            // updates the stored name and leaves the command as it is.
            if (atr.OldName == right)
            {
                if(atr.NewName == left)
                    throw new DDLSideEffectException("Cannot rename a table to " + atr.NewName + " because a table already exists with that name.");
                right = atr.NewName;
                c.NotifyChange(new Command[0]);
            }
            if (atr.OldName == left)
            {
                if(atr.NewName == right)
                    throw new DDLSideEffectException("Cannot rename a table to " + atr.NewName + " because a table already exists with that name.");
                left = atr.NewName;

            }
        }

        /// <summary>
        /// Dropping the left table only forgets its schema. Dropping the right table issues a
        /// DropColumn on the left table for each of its non-key columns, calling NotifyChange once
        /// per right column, with an empty array for key columns.
        /// </summary>
        internal override void Expand(DropTable dt, Command c)
        {
            if (dt.Table != left && dt.Table != right)
                return;
            if(dt.Table == left){
                inputColumnsLeft = null;
                inputKeysLeft = null;
            }
            else{
                foreach (String col in inputColumnsRight.Keys)
                {
                    List<Command> commandsC = new List<Command>();
                    if (!inputKeysRight.Contains(col))
                    {
                        commandsC.Add(new Command(new DropColumn(left, col)));
                    }
                    c.NotifyChange(commandsC.ToArray());
                }
            }
            // These lines run for both branches, so the right schema is also cleared when the left
            // table is dropped.
            inputColumnsRight = null;
            inputKeysRight = null;
        }

        // This transformation has a disruptive non-deterministic effect of deleting entities.
        // It can't be inferred back to deleted entities, so it will be translated into an update instead.
        internal override void Expand(Delete d, Command c)
        {
            // Only deletes on the right table are rewritten; a delete on the left table reaches
            // the physical table unchanged.
            if (d.Table != right)
                return;
            RowConstant spliterRow = new RowConstant();
            List<string> tempColumns = new List<string>();
            // Each non-key column of the right schema is set to null, while keys are kept because
            // the left row still owns them. For right columns {id, color, size} with key id, the
            // update sets color and size to null under the delete's condition columns and
            // conditions.
            foreach (String col in inputColumnsRight.Keys)
            {
                if (inputKeysLeft.Contains(col))
                    continue;
                spliterRow.AddValue(col, inputColumnsRight[col], null);
                tempColumns.Add(col);
            }
            var update = new Update(left, d.Columns, d.Conditions, tempColumns, spliterRow);
            c.NotifyChange(new Command[] { new Command(update) });
        }

        /// <summary>
        /// Adjusts foreign keys that involve the right table. The key from right to left links the
        /// merged tables, so NotifyChange gets an empty array for it. A key whose parent is right
        /// is repointed to left and gets an empty array once a parent column is a left key. A key
        /// whose child is right is repointed to left and gets one once a child condition column is
        /// not a left key.
        /// </summary>
        internal override void Expand(ForeignKey fk, Command c)
        {
            if (!fk.ChildTable.Equals(this.right) && !fk.ParentTable.Equals(this.right))
                return;
            if (fk.ChildTable.Equals(this.right) && fk.ParentTable.Equals(this.left))
            {
                c.NotifyChange(new Command[0]);
            }
            else
            {
                string col;
                if (fk.ParentTable.Equals(this.right))
                {
                    fk.ParentTable = this.left;

                    var e = fk.ParentColumns.GetEnumerator();
                    while (e.MoveNext())
                    {
                        col = e.Current;
                        if (inputKeysLeft.Contains(col))
                        {
                            c.NotifyChange(new Command[0]);
                            break;
                        }
                    }
                }
                else
                {
                    fk.ChildTable = this.left;

                    var e = fk.ChildConditionColumns.GetEnumerator();
                    while (e.MoveNext())
                    {
                        col = e.Current;
                        if (!inputKeysLeft.Contains(col))
                        {
                            c.NotifyChange(new Command[0]);
                            break;
                        }
                    }
                }
            }
        }

        // An insert into the right table becomes an update of the left table
        // because this transformation is strictly vertical.
        internal override void Expand(Insert i, Command c)
        {
            // Inserts into the left table pass unchanged, since it is the physical table.
            if (i.Table != right)
                return;
            // The child is visited first so that any table references inside it are rewritten
            // before its rows are used.
            i.Child.Visit(this, c);
            if(i.Child as RowConstant != null)
            {
                //Key columns become the conditions of the update, the other columns its values.
                List<string> updateColumnsLeft = new List<string>();
                List<string> conditionColumns = new List<string>();
                List<object> conditionValues = new List<object>();
                RowConstant newCommandRow = new RowConstant();
                // Columns and Fields are matched by position. For example, inserting (id, color) =
                // (7, red) with left key id gives an update of left that sets color to red where
                // id equals 7.
                for (int j = 0; j < i.Columns.Count; j++)
                {
                    string column = i.Columns[j];
                    if (inputKeysLeft.Contains(column))
                    {
                        conditionColumns.Add(column);
                        conditionValues.Add(((RowConstant)i.Child).Fields[j]);
                        continue;
                    }
                    updateColumnsLeft.Add(column);
                    newCommandRow.AddValue(i.Child.exposedColumns[j], i.Child.exposedDomains[j], ((RowConstant)i.Child).Fields[j]);
                }
                var update = new Update(left, updateColumnsLeft, newCommandRow);
                for (int j = 0; j < conditionColumns.Count; j++)
                    update.AddCondition(conditionColumns[j], Condition.NewCondition(ConditionType.EQ, conditionValues[j]));
                c.NotifyChange(new Command[] { new Command(update) });                   
            }
            else {
                //If we have a subinsert, we need to process the child and generate a command for each new row created.
                Transaction temp = new Transaction(i.Child);
                // A non-constant child is run through this transform's Process, and each returned
                // row becomes its own update of the left table. Only the first result table is
                // read.
                DataSet result = this.Process(temp);
                if(!(result.Tables.Count > 0))
                throw new Exception("Query did not return table " + left + ".");
                DataTable t = result.Tables[0];
                List<Command> commands = new List<Command>();
                foreach (DataRow row in result.Tables[0].Rows)
                {
                    RowConstant updateRow = new RowConstant();
                    List<string> tempColumns1 = new List<string>();
                    List<Condition> conditions = new List<Condition>();
                    List<string> keysInsert = new List<string>();
                    //Go through each column in resultTable and add a value to a rowconstant.
                    foreach (DataColumn column in t.Columns)
                    {
                        // Every result column must be a left column, a right column or a left key.
                        // Keys become equality conditions, and all other columns become values of
                        // the update.
                        if (!this.inputColumnsLeft.ContainsKey(column.ColumnName) &&
                            !this.inputColumnsRight.ContainsKey(column.ColumnName) && 
                            !this.inputKeysLeft.Contains(column.ColumnName))
                            throw new Exception("Invalid column: " + column.ColumnName + ", for table: " + left + ".");
                        if (this.inputKeysLeft.Contains(column.ColumnName))
                        {
                            tempColumns1.Add(column.ColumnName);
                            conditions.Add(Condition.NewCondition(ConditionType.EQ, row[column]));
                            continue;
                        }
                        keysInsert.Add(column.ColumnName);
                        // Non-key values take their domain from the side that holds the column.
                        updateRow.AddValue(column.ColumnName, this.inputColumnsLeft.ContainsKey(column.ColumnName) ? this.inputColumnsLeft[column.ColumnName] : this.inputColumnsRight[column.ColumnName], row[column]);
                    }
                    // The condition columns are the key columns and the value columns are the
                    // others, both in result column order.
                    var update = new Update(left, tempColumns1, conditions, keysInsert, updateRow);
                    commands.Add(new Command(update));
                }
                c.NotifyChange(commands.ToArray());
            }
        }

        /// <summary>
        /// Reads of either logical table are rewritten as reads of the physical left table,
        /// restricted to that side's columns.
        /// </summary>
        internal override void Expand(TableRef tr, Command c)
        {
            if (tr.Table != left && tr.Table != right)
                return;
            // For the left side, the reference keeps the requested columns that belong to the left
            // schema, in the schema's order. It is wrapped in a Project of their exposed names,
            // which replaces the original reference in its parent.
            if (tr.Table == left)
            {
                TableRef newTable = new TableRef(left, tr.Alias);
                foreach (string col in inputColumnsLeft.Keys)
                {
                    if (tr.Columns.Contains(col))
                        newTable.AddColumn(col, tr.exposedColumns[tr.Columns.IndexOf(col)], tr.exposedDomains[tr.Columns.IndexOf(col)]);
                }
                List<String> cols = new List<string>();
                foreach (string col in newTable.Columns)
                {
                    if (inputColumnsLeft.ContainsKey(col))
                        cols.Add(tr.exposedColumns[tr.Columns.IndexOf(col)]);
                }           
                tr.parent.NotifyChange(tr, new Project(newTable, cols));
            }
            else
            {
                string aliasl = c.nextTableAlias(left);
                TableRef newTable = new TableRef(left, tr.Alias);

                // For the right side, the new reference keeps the requested right columns, keys
                // included.
                foreach (string col in inputColumnsRight.Keys)
                {
                    if (tr.Columns.Contains(col))
                        newTable.AddColumn(col, tr.exposedColumns[tr.Columns.IndexOf(col)], tr.exposedDomains[tr.Columns.IndexOf(col)]);
                }
               
                Operator from = newTable;

                // The linking key's parent conditions restrict the left table to the rows that can
                // hold right data.
                if (mergeFKColumns.Count > 0)
                {
                    Filter fromF = new Filter(from);
                    for (int cc = 0; cc < mergeFKColumns.Count; cc++)
                    {
                        fromF.AddCondition(mergeFKColumns[cc], mergeFKConditions[cc]);
                    }
                    from = fromF;
                }

                // A left row counts as a right row only if every non-key right column is non-null,
                // which matches Delete writing nulls to those columns.
                Filter f = new Filter(from);

                foreach (string col in inputColumnsRight.Keys)
                {
                    if (!inputKeysRight.Contains(col))
                    {
                        //Non-key columns of the right table must not be null.
                        f.AddCondition(newTable.Alias + "." + col, Condition.NewCondition(ConditionType.ISNOTNULL));
                    }
                }

                List<String> cols1 = new List<string>();
                foreach (string col in newTable.Columns)
                {
                    if (inputColumnsRight.ContainsKey(col))
                        cols1.Add(tr.exposedColumns[tr.Columns.IndexOf(col)]);
                }

                Project p = new Project(f, cols1);

                // The reference is replaced by the Filter only when it has a parent.
                if (tr.parent != null)
                    tr.parent.NotifyChange(tr, f);
            }
        }

        /// <summary>
        /// Updates on either side are applied to the physical left table. The child is visited
        /// first so that its table references are rewritten too.
        /// </summary>
        internal override void Expand(Update u, Command c)
        {
            if (u.Table != right && u.Table != left)
                return;
            u.Child.Visit(this, c);
            u.Table = left;
        }
        

        /// <summary>
        /// The split takes every right column, keys included, since the right schema holds both; it
        /// needs the right schema to be set.
        /// </summary>
        public override Transform Inverse()
        {
            List<string> cols = new List<string>();
            foreach(String s in inputColumnsRight.Keys){
                cols.Add(s);
            }
            return new VSplit(left, right, cols);
            
        }

        /// <summary>
        /// Serializes the chain of transforms below this one first and appends this element last,
        /// so the list runs from the innermost transform outward. The chain stops at the
        /// SqlProvider.
        /// </summary>
        public override List<XElement> ToXElement()
        {
            {
                XElement me = new XElement("Transform",
                    new XAttribute("type", "VMerge"),
                    new XAttribute("left", this.left),
                    new XAttribute("right", this.right));
                List<XElement> l = new List<XElement>();
                if (!(this.Child is SqlProvider))
                    l = ((Transform)this.Child).ToXElement();
                l.Add(me);
                return l;
            }
        }

        /// <summary>
        /// Rebuilds a VMerge from its two table-name attributes only. The recorded schemas start
        /// unset, and the foreign-key lists start empty.
        /// </summary>
        public static VMerge FromXElement(XElement x)
        {
            // A missing attribute reads as null and fails the check below.
            string left = (string)x.Attribute("left");
            string right = (string)x.Attribute("right");

            if (left != null && right != null)
                return new VMerge(left, right);
            else
                throw new Exception("Error while loading VMerge from XML");
        }
    }
}
