/*
 * Splits one logical table t into one physical table per value of its enumerated column cin1,
 * names each physical table after that value, and leaves cin1 out of them. Each Expand overload
 * rewrites one kind of command on t. A command with a condition on cin1 is sent to the single
 * table that the condition's first argument names. Other schema and data commands are repeated on
 * every table in cin, and a query's TableRef becomes a union of the physical tables, each
 * cross-joined with a constant cin1 column. Rewrites go back through Command.NotifyChange or
 * Operator.NotifyChange. An AddTable for t must be expanded first, because it builds cin,
 * inputColumns and inputKeys, which the other overloads read and keep in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GuavaData.Domain;

namespace GuavaData
{
    /// <summary>
    /// A single table must be horizontally split into multiple tables where a specific
    /// column assigns facts in each input row to one of multiple output tables. The
    /// facts may not be exhaustive - that is, rows may exist that are not assigned to
    /// one of the output tables. HSplit is a non-terminal transform.
    /// </summary>
    public class HSplit : Transform
    {
        /// <summary>
        /// Name of the logical table; only commands on this name are rewritten, and
        /// AlterTableRename updates it.
        /// </summary>
        private string t;
        /// <summary>
        /// Names of the physical tables, one per item of cin1's enumerated domain, taken from each
        /// item's ToString.
        /// </summary>
        private List<string> cin;
        /// <summary>
        /// The column whose value picks a row's physical table; it is stored in no physical table.
        /// </summary>
        private string cin1;

        /// <summary>
        /// Logical columns of t, cin1 included, with their domains; null until an AddTable for t
        /// and again after a DropTable.
        /// </summary>
        private Dictionary<string, Domain.Domain> inputColumns;
        /// <summary>
        /// Names of the logical key columns, used to mark keys when a new physical table is
        /// created.
        /// </summary>
        private List<string> inputKeys;

        /// <summary>
        /// Constructs a horizontal split transform.
        /// </summary>
        /// <param name="table">The table in the physical schema to split. A relational
        /// algebra expression must exist for this table in the guard and guavaSchema
        /// attributes of the local semantics annotation.</param>
        /// <param name="cin1">The column for which the values in a table uniquely
        /// determine the table to which a row belongs. This must be the root operator of 
        /// an enumerated domain.
        /// </param>
        public HSplit(string table, string cin1)
        {
            this.t = table;
            this.cin = new List<string>();
            this.cin1 = cin1;

            // The schema state starts null, so an AddTable for t must come before any other
            // command on t that reads it.
            this.inputColumns = null;
            this.inputKeys = null;
        }

        /// <summary>
        /// Adds the column to every physical table and records it in the logical map. A name
        /// already in the map throws. Example: with cin = {Red, Blue}, AddColumn(t, x, d) becomes
        /// AddColumn(Red, x, d) and AddColumn(Blue, x, d).
        /// </summary>
        internal override void Expand(AddColumn ac, Command c)
        {
            if (ac.Table != this.t) return; // nothing to do, then
            if (this.inputColumns.ContainsKey(ac.Column)) throw new Exception("Column " + ac.Column + " already exists in table " + ac.Table + ".");
            if (!this.inputColumns.ContainsKey(ac.Column))
            {
                // Create commands for each separated table to add the column.
                List<Command> newCommands = new List<Command>();
                Command c1;
                foreach (string s in this.cin)
                {
                    c1 = new Command(new AddColumn(s, ac.Column, ac.Domain));
                    newCommands.Add(c1);
                }

                // The logical map is updated so that later AddElement calls on cin1 give new
                // physical tables this column too.
                this.inputColumns.Add(ac.Column, ac.Domain);
                c.NotifyChange(newCommands.ToArray());
            }
        }

        /// <summary>
        /// Drops the column from every physical table and removes it from the logical map and the
        /// key list. An unknown column throws.
        /// </summary>
        internal override void Expand(DropColumn dc, Command c)
        {
            if (dc.Table != this.t) return; // nothing to do, then
            if (!this.inputColumns.ContainsKey(dc.Column)) throw new Exception("Column " + dc.Column + " does not exist in table " + dc.Table + ".");
            if (this.inputColumns.ContainsKey(dc.Column))
            {
                // Create commands for each separated table to drop the column.
                List<Command> newCommands = new List<Command>();
                Command c1;
                foreach (string s in this.cin)
                {
                    c1 = new Command(new DropColumn(s, dc.Column));
                    newCommands.Add(c1);
                }

                // The key list must lose the column as well, otherwise a later AddElement on cin1
                // would still mark it as a key in the new table.
                if (this.inputKeys.Contains(dc.Column))
                {
                    this.inputKeys.Remove(dc.Column);
                }

                this.inputColumns.Remove(dc.Column);

                c.NotifyChange(newCommands.ToArray());
            }
        }

        /// <summary>
        /// Drops every physical table and resets the logical state. Setting inputColumns back to
        /// null lets a later AddTable for t pass its existence check.
        /// </summary>
        internal override void Expand(DropTable dt, Command c)
        {
            if (dt.Table != this.t) return; // nothing to do, then
            this.inputColumns.Clear();
            this.inputColumns = null;
            this.inputKeys.Clear();
            this.inputKeys = null;

            List<Command> newCommands = new List<Command>();
            Command c1;
            foreach (string s in this.cin)
            {
                c1 = new Command(new DropTable(s));
                newCommands.Add(c1);
            }
            // With cin empty, later fan-outs for t produce empty command lists.
            this.cin.Clear();

            c.NotifyChange(newCommands.ToArray());
        }

        /// <summary>
        /// Renames the column in each physical table, then renames its key in the logical map and
        /// in the key list.
        /// </summary>
        internal override void Expand(AlterColumnRename acr, Command c)
        {
            if (acr.Table != this.t) return; // nothing to do, then
            // Create commands for each separated table to rename the column.
            List<Command> newCommands = new List<Command>();
            Command c1;
            foreach (string s in this.cin)
            {
                // No physical table holds cin1, so a rename of it issues no commands.
                if (acr.OldName == this.cin1) break;
                c1 = new Command(new AlterColumnRename(s, acr.OldName, acr.NewName));
                newCommands.Add(c1);
            }

            // Commands are issued before the logical column map is rebuilt; a rename of cin1
            // itself changes only the map and cin1, since no physical table holds that column.
            c.NotifyChange(newCommands.ToArray());
            if (acr.OldName == this.cin1) this.cin1 = acr.NewName;

            // A dictionary key cannot be renamed in place, so a new map is built that keeps each
            // domain under the new name.
            Dictionary<string, Domain.Domain> dict = new Dictionary<string, Domain.Domain>();
            foreach (KeyValuePair<string, Domain.Domain> kvp in this.inputColumns)
            {
                if (kvp.Key != acr.OldName)
                {
                    dict.Add(kvp.Key, kvp.Value);
                }
                else
                {
                    dict.Add(acr.NewName, kvp.Value);
                }
            }

            this.inputColumns.Clear();
            this.inputColumns = dict;

            // Amend the input keys list.
            if (this.inputKeys.Contains(acr.OldName))
            {
                this.inputKeys.Remove(acr.OldName);
                // The new name is appended, so the renamed key moves to the end of the key list.
                this.inputKeys.Add(acr.NewName);
            }        
        }

        /// <summary>
        /// Adds an element to an enumerated column's domain. If the column is cin1 this creates a
        /// new physical table; otherwise each physical table gets the element. An element that is
        /// already present returns with no commands.
        /// </summary>
        internal override void Expand(AddElement ae, Command c)
        {
            if (ae.Table != this.t) return; // nothing to do, then
            // The column's domain must be Enumerated, because its Items list is searched below.
            Enumerated enumerateCheck = this.inputColumns[ae.Column] as Enumerated;
            int d = enumerateCheck.Items.IndexOf(ae.Element);
            if (d >= 0) return; // nothing to do, then...

            // Example: cin1 has domain {Red, Blue} and the logical columns are id (a key), cin1
            // and x. Adding Green emits AddTable Green(id key, x) and adds Green to cin.
            if (ae.Column == this.cin1)
            {
                // Working on a copy means that removing cin1 leaves the logical map unchanged.
                Dictionary<string, Domain.Domain> inputCopy = new Dictionary<string, Domain.Domain>(this.inputColumns);
                inputCopy.Remove(cin1);

                // Emit an AddTable command.
                AddTable at = new AddTable(ae.Element);
                foreach (KeyValuePair<string, Domain.Domain> kvp in inputCopy)
                {
                    if (this.inputKeys.Contains(kvp.Key))
                    {
                        at.AddColumn(kvp.Key, kvp.Value, true);
                    }
                    else
                    {
                        at.AddColumn(kvp.Key, kvp.Value, false);
                    }
                }

                c.NotifyChange(new Command[] { new Command(at) });

                // Amend cin list.
                this.cin.Add(ae.Element);
            }
            else
            {
                // Create commands for each separated table to add the element.
                List<Command> newCommands = new List<Command>();
                Command c1;
                foreach (string s in this.cin)
                {
                    c1 = new Command(new AddElement(s, ae.Column, ae.Element));
                    newCommands.Add(c1);
                }

                c.NotifyChange(newCommands.ToArray());
            }

            // Replaces the column's map entry with an Enumerated built from the old items plus the
            // new element, so later duplicate checks find it.
            Enumerated inputEnums = new Enumerated(enumerateCheck.Items);
            inputEnums.Items.Add(ae.Element);
            this.inputColumns[ae.Column] = inputEnums; // this should always overwrite!
        }

        /// <summary>
        /// Builds the logical state and issues one AddTable per item of cin1's domain, each with
        /// every column except cin1 and with the key flags kept.
        /// </summary>
        internal override void Expand(AddTable at, Command c)
        {
            if (at.Table != this.t) return; // nothing to do, then
            // A non-null map means t was already created and not dropped since.
            if (this.inputColumns != null) throw new Exception("Table " + at.Table + " already exists."); // this should never happen!
            this.inputColumns = new Dictionary<string, Domain.Domain>();
            this.inputKeys = new List<string>();

            // cin1 must be one of the new table's columns and must carry an Enumerated domain; its
            // items become the physical table names.
            int i = at.Columns.IndexOf(cin1);
            Domain.Domain enumerated = at.Domains[i];
            Enumerated enumerateCheck = enumerated as Enumerated;
            for (i = 0; i < enumerateCheck.Items.Count; i++)
            {
                cin.Add(enumerateCheck.Items[i].ToString());
            }

            List<Command> newCommands = new List<Command>();
            AddTable at1;
            foreach (string s in cin)
            {
                at1 = new AddTable(s);
                for (i = 0; i < at.Columns.Count; i++)
                {
                    if (at.Columns[i] != cin1)
                    {
                        if (!at.Keys.Contains(at.Columns[i]))
                        {
                            at1.AddColumn(at.Columns[i], at.Domains[i], false);
                        }
                        else
                        {
                            at1.AddColumn(at.Columns[i], at.Domains[i], true);
                        }
                    }
                }

                newCommands.Add(new Command(at1));
            }

            // The logical map keeps cin1 too, because AddElement, DropElement and TableRef
            // expansion read its domain.
            for (i = 0; i < at.Columns.Count; i++)
            {
                this.inputColumns.Add(at.Columns[i], at.Domains[i]);
            }

            // inputKeys now refers to the AddTable's own Keys list object, which replaces the
            // empty list created above.
            this.inputKeys = at.Keys;

            c.NotifyChange(newCommands.ToArray());
        }

        /// <summary>
        /// Removes an element from an enumerated column. For cin1 this drops the physical table
        /// named after the element; for other columns it drops the element in every physical table.
        /// A missing element throws.
        /// </summary>
        internal override void Expand(DropElement de, Command c)
        {
            if (de.Table != this.t) return; // nothing to do, then
            List<Command> newCommands = new List<Command>();
            Enumerated enumerateCheck = this.inputColumns[de.Column] as Enumerated;
            int i = enumerateCheck.Items.IndexOf(de.Element);
            if (i < 0) throw new Exception("Domain does not contain the element " + de.Element + ".");

            if (de.Column == cin1)
            {
                c.NotifyChange(new Command[] { new Command(new DropTable(de.Element)) });
                cin.Remove(de.Element);
            }
            else
            {
                foreach (string s in cin)
                {
                    Command c1 = new Command(new DropElement(s, de.Column, de.Element));
                    newCommands.Add(c1);
                }

                c.NotifyChange(newCommands.ToArray());
            }

            // Removes the item at the index found above, so the map's item order stays aligned
            // with the domain.
            Enumerated inputEnums = new Enumerated(enumerateCheck.Items);
            inputEnums.Items.RemoveAt(i);
            this.inputColumns[de.Column] = inputEnums; // this should always overwrite!
        }

        /// <summary>
        /// Renames an element. For cin1 this renames the physical table and replaces its name in
        /// cin, where it moves to the end; for other columns each physical table renames the
        /// element. A missing element throws.
        /// </summary>
        internal override void Expand(AlterElementRename aer, Command c)
        {
            if (aer.Table != this.t) return; // nothing to do, then
            Enumerated enumerateCheck = this.inputColumns[aer.Column] as Enumerated;
            int i = enumerateCheck.Items.IndexOf(aer.OldName);
            if (i < 0) throw new Exception("Domain does not contain the element " + aer.OldName + ".");
            List<Command> newCommands = new List<Command>();

            if (aer.Column == cin1)
            {
                c.NotifyChange(new Command[] { new Command(new AlterTableRename(aer.OldName, aer.NewName)) });
                cin.Remove(aer.OldName);
                cin.Add(aer.NewName);
            }
            else
            {
                foreach (string s in cin)
                {
                    Command c1 = new Command(new AlterElementRename(s, aer.Column, aer.OldName, aer.NewName));
                    newCommands.Add(c1);
                }

                c.NotifyChange(newCommands.ToArray());
            }

            // The new name goes in at the old index, so the order of the items is kept.
            Enumerated inputEnums = new Enumerated(enumerateCheck.Items);
            inputEnums.Items.RemoveAt(i);
            inputEnums.Items.Insert(i, aer.NewName);
            this.inputColumns[aer.Column] = inputEnums; // this should always overwrite!
        }

        /// <summary>
        /// Sends a row to the physical table named by its cin1 value, after first rewriting any
        /// reference to t inside the insert's source.
        /// </summary>
        internal override void Expand(Insert i, Command c)
        {
            if (i.Table != this.t) return; // nothing to do, then

            i.Child.Visit(this, c); // we may or may not have to modify the child
            int index;
            string element;
            Insert i1;
            
            // A constant row carries its cin1 value directly, so the row is changed in place.
            // Example: Insert(t, [id, cin1, x], row(1, Red, 5)) becomes Insert(Red, [id, x],
            // row(1, 5)).
            if (i.Child is RowConstant)
            {
                index = (i.Child as RowConstant).exposedColumns.IndexOf(cin1);
                (i.Child as RowConstant).exposedColumns.RemoveAt(index);
                (i.Child as RowConstant).exposedDomains.RemoveAt(index);
                element = (i.Child as RowConstant).Fields[index].ToString();
                (i.Child as RowConstant).Fields.RemoveAt(index);
                i.Columns.Remove(cin1);

                // Issue one command that inserts cin to table element.
                i1 = new Insert(element, i.Columns, i.Child);
                c.NotifyChange(new Command[] { new Command(i1) });
            }
            else
            {
                // Issue multiple commands that insert subsets of the row
                // into each of the respective tables.
                List<Command> newCommands = new List<Command>();
                Filter f;
                Project p;
                foreach (string s in cin)
                {
                    // List.Remove does nothing when the item is absent, so after the first pass
                    // this line has no effect.
                    i.Columns.Remove(cin1);
                    // The filter keeps only the source rows whose cin1 equals s, and the
                    // projection then removes cin1 before the insert into table s.
                    f = new Filter(i.Child);
                    f.AddCondition(cin1, Condition.NewCondition(ConditionType.EQ, s));
                    p = new Project(f, i.Columns);
                    i1 = new Insert(s, i.Columns, p);
                    newCommands.Add(c.CloneState(i1));
                }

                c.NotifyChange(newCommands.ToArray());
            }
        }

        internal override void Expand(AlterTableRename atr, Command c)
        {
            // Renames of other tables pass on unchanged. A rename of t is swallowed: an empty
            // command list replaces it, since the physical tables are named after cin1's values.
            if (atr.OldName != this.t) return;
            // Later commands must use the new name to match this split.
            this.t = atr.NewName;
            c.NotifyChange(new Command[0]);
        }

        /// <summary>
        /// An update with an equality on cin1 goes to the single table that the condition names;
        /// any other update is repeated on every physical table.
        /// </summary>
        internal override void Expand(Update u, Command c)
        {
            if (u.Table != this.t) return; // done.

            u.Child.Visit(this, c); // we may or may not have to modify the child
            
            if (u.CondColumns.Contains(this.cin1))
            {
                // CondColumns and Conditions are parallel lists, so the same index finds the cin1
                // condition. Example: Update t where cin1 = Red and id = 1 becomes Update Red
                // where id = 1.
                int index = u.CondColumns.IndexOf(this.cin1);
                string table = u.Conditions[index].Args[0].ToString();
                List<Condition> newConds = new List<Condition>(u.Conditions);
                newConds.Remove(u.Conditions[index]);
                List<string> newCondNames = new List<string>(u.CondColumns);
                newCondNames.Remove(this.cin1);
                Update u1 = new Update(table, newCondNames, newConds, u.Columns, u.Child);
                c.NotifyChange(new Command[] { new Command(u1) });
            }
            else
            {
                List<Command> commands = new List<Command>();
                Update u1;
                foreach (string s in cin)
                {
                    u1 = new Update(s, u.CondColumns, u.Conditions, u.Columns, u.Child);
                    commands.Add(new Command(u1));
                }

                c.NotifyChange(commands.ToArray());
            }
        }

        /// <summary>
        /// Like the Update case, except that there is no source to rewrite. d.Columns holds the
        /// condition column names, in parallel with d.Conditions.
        /// </summary>
        internal override void Expand(Delete d, Command c)
        {
            if (d.Table != this.t) return; // done.

            if (d.Columns.Contains(this.cin1))
            {
                int index = d.Columns.IndexOf(this.cin1);
                string table = d.Conditions[index].Args[0].ToString();
                List<Condition> newConds = new List<Condition>(d.Conditions);
                newConds.Remove(d.Conditions[index]);
                List<string> newCondNames = new List<string>(d.Columns);
                newCondNames.Remove(this.cin1);
                Delete d1 = new Delete(table, newCondNames, newConds);
                c.NotifyChange(new Command[] { new Command(d1) });
            }
            else
            {
                List<Command> commands = new List<Command>();
                Delete d1;
                foreach (string s in cin)
                {
                    d1 = new Delete(s, d.Columns, d.Conditions);
                    commands.Add(new Command(d1));
                }

                c.NotifyChange(commands.ToArray());
            }
        }

        /// <summary>
        /// Rewrites a foreign key that touches t. The first branch that matches is the only one
        /// applied, so when both sides are t only the child-side branches run. The ForeignKey's own
        /// column lists are changed in place before the new ones are built.
        /// </summary>
        internal override void Expand(ForeignKey fk, Command c)
        {
            // Foreign keys that do not involve t are left as they are.
            if (fk.ChildTable != t && fk.ParentTable != t) { } // nothing to do, then...
            else
                if (fk.ChildTable == t && fk.ChildConditionColumns.Contains(cin1))
                {
                    // A condition on cin1 for the child picks one physical child table, whose name
                    // is the condition's first argument.
                    int index = fk.ChildConditionColumns.IndexOf(cin1);
                    Condition c1 = fk.ChildConditions[index];
                    string s = c1.Args[0].ToString();
                    fk.ChildColumns.Remove(cin1);
                    fk.ChildConditionColumns.Remove(cin1);
                    fk.ChildConditions.Remove(c1);
                    fk.ParentColumns.Remove(cin1);
                    ForeignKey fk1 = new ForeignKey(s, fk.ChildConditionColumns, fk.ChildConditions, fk.ChildColumns, fk.ParentTable,
                        fk.ParentConditionColumns, fk.ParentConditions, fk.ParentColumns);
                    c.NotifyChange(new Command[] { new Command(fk1) });
                }
                else
                    if (fk.ChildTable == t && !fk.ChildConditionColumns.Contains(cin1))
                    {
                        // In this case, the column cin1 is on the left-hand side of the foreign key.
                        fk.ChildColumns.Remove(cin1);
                        // One foreign key is emitted from each physical table, all pointing at the
                        // same parent.
                        fk.ParentColumns.Remove(cin1);
                        List<Command> commands = new List<Command>();
                        ForeignKey fk1;
                        foreach (string s in cin)
                        {
                            fk1 = new ForeignKey(s, fk.ChildConditionColumns, fk.ChildConditions, fk.ChildColumns, fk.ParentTable,
                                fk.ParentConditionColumns, fk.ParentConditions, fk.ParentColumns);
                            commands.Add(new Command(fk1));
                        }
                        c.NotifyChange(commands.ToArray());

                    }
                    else
                        if (fk.ParentTable == t && fk.ParentConditionColumns.Contains(cin1))
                        {
                            // A condition on cin1 for the parent picks the one physical parent
                            // table.
                            fk.ChildColumns.Remove(cin1);
                            int index = fk.ParentConditionColumns.IndexOf(cin1);
                            Condition c1 = fk.ParentConditions[index];
                            string s = c1.Args[0].ToString();
                            fk.ParentColumns.Remove(cin1);
                            fk.ParentConditionColumns.Remove(cin1);
                            fk.ParentConditions.Remove(c1);
                            ForeignKey fk1 = new ForeignKey(fk.ChildTable, fk.ChildConditionColumns, fk.ChildConditions, fk.ChildColumns, s,
                                fk.ParentConditionColumns, fk.ParentConditions, fk.ParentColumns);
                            c.NotifyChange(new Command[] { new Command(fk1) });
                        }
                        else
                            if (fk.ParentTable == t && !fk.ParentConditionColumns.Contains(cin1))
                            {
                                // In this case, the values of cin1 are not needed in this foreign key command at all.
                                c.NotifyChange(new Command[0]);
                            }
        }

        /// <summary>
        /// Replaces a scan of t with a union over the physical tables, each cross-joined with a
        /// constant row that restores cin1. Example: with {Red, Blue} the result is
        /// Union(CrossJoin(Red, row cin1 = Red), CrossJoin(Blue, row cin1 = Blue)).
        /// </summary>
        internal override void Expand(TableRef tr, Command c)
        {
            if (tr.Table != t) return; // nothing to do, then
            
            // The table list comes from cin1's domain in the logical map, which AddElement,
            // DropElement and AlterElementRename keep in step with cin.
            Domain.Domain dom = inputColumns[cin1];
            Enumerated enums = dom as Enumerated;
            List<string> enumList = new List<string>(enums.Items);

            List<Operator> union = new List<Operator>();
            for (int i = 0; i < enumList.Count; i++)
            {
                RowConstant rc = new RowConstant(new string[]{cin1}, new Domain.Domain[]{dom}, new string[]{enumList[i]});
                // Each physical reference gets a new alias from the command, so the branches of
                // the union do not clash.
                string tableAlias = c.nextTableAlias(enumList[i]);
                TableRef tr1 = new TableRef(enumList[i], tableAlias);
                for (int j = 0; j < tr.Columns.Count; j++)
                {
                    if (tr.Columns[j] != cin1)
                    {
                        // The exposed name and domain at the same index j are copied for each
                        // column except cin1.
                        tr1.AddColumn(tr.Columns[j], tr.exposedColumns[j], tr.exposedDomains[j]);
                    }
                }

                CrossJoin cj = new CrossJoin(tr1, rc);
                union.Add(cj);
            }

            // The union takes the query's alias, so filters on tr.Alias read it.
            Union u = new Union(union, tr.Alias);
            // tr.parent must be set, because the parent replaces its child with the union.
            tr.parent.NotifyChange(tr, u);
        }

        public override Transform Inverse()
        {
            // HMerge receives the same cin list object, not a copy.
            return new HMerge(this.cin, this.t, this.cin1);
        }

        /// <summary>
        /// Only the table and the split column are written; cin and the schema maps are not saved.
        /// </summary>
        public override List<XElement> ToXElement()
        {
            XElement xe = new XElement("Transform", new XAttribute("type", "HSplit"), new XAttribute("table", t),
                new XAttribute("column", cin1));

            List<XElement> xl = new List<XElement>();
            // A SqlProvider child ends the chain; any other child is cast to Transform, and its
            // elements come before this one.
            if (!(Child is SqlProvider))
                xl = (Child as Transform).ToXElement();
            xl.Add(xe);
            return xl;
        }

        public static HSplit FromXElement(XElement x)
        {
            // The string conversion turns a missing attribute into null, so the check below covers
            // absent attributes.
            string table = (string)x.Attribute("table");
            string column = (string)x.Attribute("column");

            if (table != null && column != null)
                return new HSplit(table, column);

            throw new Exception("While loading HSplit from XML: table or column was null");
        }
    }
}
