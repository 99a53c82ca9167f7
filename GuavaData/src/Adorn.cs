/*
 * Adds one extra column, filled by a function with no inputs, to a chosen set of tables and keeps
 * that column in step with schema and data commands. BuildUnits and the AddTable expansion put the
 * column into the schema. Process evaluates the function once per transaction into a shared value,
 * and the Insert and Update expansions then attach that value to the rows being written. Renames
 * of the column or of the tables update the stored names, and XML round trips go through
 * ToXElement and FromXElement.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Data;
namespace GuavaData
{
    public class Adorn : SemanticTransform
    {
        /// <summary>
        /// Names of adorned tables; every lookup is an exact-name match through List.Contains.
        /// </summary>
        private List<String> tables = new List<String>();
        
        private string newColumn;
        private Function adorner;
        /// <summary>
        /// When true, updates leave the column untouched and only inserts set it.
        /// </summary>
        private bool insertOnly;
        /// <summary>
        /// Result of the function for the current transaction. Process fills it before base
        /// processing, so the Insert and Update expansions must run after it is set.
        /// </summary>
        private object[] now;



        public Adorn(IEnumerable<String> tables, string newColumn, Function adorner, bool insertOnly)
        {
            // The check runs before any field is set, so a rejected function never leaves a
            // half-built transform.
            if (!ValidateFunction(adorner))
                throw new TransformException("Cannot use function " + adorner.GetType().Name + ".  Adorn transforms only work with functions with no inputs and one output.");
            this.tables.AddRange(tables);
            this.newColumn = newColumn;
            this.adorner = adorner;
            this.insertOnly = insertOnly;
        }
        public bool ValidateFunction(Function adorner)
        {
            if (adorner.inputs.Count != 0)
                return false;
            else if (adorner.outputs.Count != 1)
                return false;
            else return true;
        }

        public override void BuildUnits(String table, List<SemanticUnit> ls)
        {
            if (tables.Contains(table)) 
            {
                ls.Add(new AddColumnUnit(newColumn, adorner.outputs[0]));
            }
        }

        public override DataSet Process(Transaction o)
        {
            // The function is called once here, so every row written within one transaction gets
            // the same value, such as one timestamp for all inserts.
            now = adorner.apply (new object[] { });
            return base.Process(o);
        }


        internal override void Expand(AddColumn ac, Command c)
        {
            if (!tables.Contains(ac.Table))
                return;
            // Only a column with the same name in an adorned table conflicts; other added columns
            // pass through unchanged.
            if (ac.Column == newColumn)
                throw new DDLSideEffectException("Adorn operator already tries to add a column named " + newColumn + ".");
        }
        internal override void Expand(AddTable at, Command c)
        {
            if (!tables.Contains(at.Table))
                return;
            if (at.Columns.Contains(newColumn))
                throw new Exception("Table " + at.Table + " already contains a column named " + newColumn + " and cannot be adorned.");
            // The column is appended to the table definition using the function's single output
            // domain.
            at.AddColumn(newColumn, adorner.outputs[0], false);
        }
        internal override void Expand(AlterColumnRename acr, Command c)
        {
            if (!tables.Contains(acr.Table))
                return;
            if (acr.NewName == newColumn)
                throw new DDLSideEffectException("Adorn operator already tries to add a column named " + newColumn + ".");
            // When the adorned column itself is renamed, the transform follows the new name, so
            // later commands still target it.
            if (acr.OldName == newColumn)
                newColumn = acr.NewName;
        }
        internal override void Expand(AlterTableRename atr, Command c)
        {
            // A table that is not adorned may not be renamed to an adorned name, because that name
            // already gets the extra column.
            if (!tables.Contains(atr.OldName))
            {
                if (tables.Contains(atr.NewName))
                    throw new DDLSideEffectException("Adorn operator already tries to add a column named " + newColumn + ".");
            }
            else
            {
                // The old name is swapped for the new one, and the check avoids a duplicate entry
                // when the new name is already listed.
                tables.Remove(atr.OldName);
                if (!tables.Contains(atr.NewName))
                    tables.Add(atr.NewName);
            }
        }

        internal override void Expand(Insert i, Command c)
        {
            if (!tables.Contains(i.Table))
                return;
            // The child is expanded first, so any transforms inside the inserted source run before
            // the extra column is attached.
            i.Child.Visit(this, c);
            // The column name is added to the insert's column list, and the next step supplies a
            // matching value in the source.
            i.Columns.Add(newColumn);
            //if it's a constant insert, just add a column to the inserted
            //constant table
            if (i.Child is RowConstant)
            {
                (i.Child as RowConstant).AddValue(newColumn, adorner.outputs[0], now[0]);
            }
            //otherwise, we need to artificially generate a constant table
            else
            {
                // This is a one-row table holding just the function result. Crossing the source
                // with it appends the same value to every source row, so three source rows still
                // give three rows, each with the extra column.
                RowConstant newTable = new RowConstant(new String[] { newColumn }, new Domain.Domain[] { adorner.outputs[0] }, now);
                CrossJoin x = new CrossJoin(i.Child,newTable);
                // The cross join takes the old child's place in the insert, which keeps the parent
                // link current.
                i.NotifyChange(i.Child, x);
            }
        }
        internal override void Expand(Update u, Command c)
        {
            // Tables that are not adorned, and insert-only adornment, skip the update entirely and
            // leave the column's earlier value.
            if (!tables.Contains(u.Table) || insertOnly)
                return;
            u.Columns.Add(newColumn);
            if (u.Child is RowConstant)
            {
                (u.Child as RowConstant).AddValue(newColumn, adorner.outputs[0], now[0]);
            }
            //otherwise, we need to artificially generate a constant table
            else
            {
                RowConstant newTable = new RowConstant(new String[] { newColumn }, new Domain.Domain[] { adorner.outputs[0] }, now);
               CrossJoin x = new CrossJoin(u.Child,newTable);
                u.NotifyChange(u.Child, x);
            }
        }
        /// <summary>
        /// Produces an XML version of the operator.
        /// </summary>
        /// <returns>XMLelement of the operator</returns>
        public override List<XElement> ToXElement()
        {
            // The function is serialized inside the element, and each table becomes a child
            // element named after the table.
            XElement root = new XElement("Transform", new XAttribute("type", "Adorn"), new XAttribute("newColumn", newColumn),new XAttribute("insertOnly", insertOnly.ToString()), adorner.ToXElement());
            for (int i = 0; i < tables.Count; i++)
            {
                root.Add(new XElement(tables[i]));
            }
            List<XElement> children = new List<XElement>();
            // Transforms further down the chain are serialized first, so the returned list runs
            // from the innermost transform to this one.
            if (!(Child is SqlProvider))
                children = (Child as Transform).ToXElement();
            children.Add(root);
            return children;
        }
        /// <summary>
        /// Reads an Adorn from a XML
        /// </summary>
        /// <param name="x"></param>
        /// <returns>new Adorn</returns>
        public static Adorn FromXElement(XElement x)
        {
            List<string> tables = new List<string>();
            String newCol = x.Attribute("newColumn").Value;
            // Every child element other than the function is read back as a table name, mirroring
            // ToXElement.
            foreach (XElement ch in x.Elements())
                if (ch.Name.LocalName != "Function")
                    tables.Add(ch.Name.LocalName);
            Function f = null;
            foreach (XElement ch in x.Elements())
                if (ch.Name.LocalName == "Function" && ch.ToString() != "<Function />")
                {
                    // Only the three listed function types can be restored and any other text
                    // throws. An empty function element is skipped, which leaves f null.
                    switch (ch.Value)
                    {
                        case "GuavaData.CurrentTime":
                            f = new CurrentTime();
                            break;
                        case "GuavaData.CurrentMachine":
                            f = new CurrentMachine();
                            break;
                        case "GuavaData.CurrentUser":
                            f = new CurrentUser();
                            break;
                        default:
                            throw new Exception("Adorn: Error loading function from XML");

                    }
                }
            bool insertOnly = false;
             // The flag is read case-insensitively, so "True" as written by bool.ToString counts
             // as true.
             if(string.Equals(x.Attribute("insertOnly").Value, "true", StringComparison.OrdinalIgnoreCase))
                insertOnly = true;
            // The Adorn constructor checks the function again, so a restored transform passes the
            // same validation as a new one.
            if (f != null && newCol != null && tables.Count > 0)
                return new Adorn(tables, newCol, f, insertOnly);
            else throw new Exception("Error while loading Adorn from XML");
        }

    }
}
