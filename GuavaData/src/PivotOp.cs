using System;
using System.Collections.Generic;

namespace GuavaData {
    /// <summary>
    /// Turns attribute/value rows into columns. It exposes the child's columns minus the attribute
    /// and value columns, then one column per fold value, each with the value column's domain.
    /// </summary>
    public class PivotOp : Operator {
        private Operator child;
        private Dictionary<string, string> keyMap;
        private Dictionary<string, string> foldValues;
        private string attCol, valCol;
        private string newAlias;

        /// <summary>
        /// The view to be altered.
        /// </summary>
        public Operator Child
        {
            get { return child; }
            set { child = value; }
        }
        /// <summary>
        /// The key->default value map.
        /// </summary>
        public Dictionary<string, string> KeyMap
        {
            get { return keyMap; }
            set { keyMap = value; }
        }
        /// <summary>
        /// att value -> new column mapping.
        /// </summary>
        public Dictionary<string, string> FoldValues
        {
            get { return foldValues; }
            set { foldValues = value; }
        }
        /// <summary>
        /// The attribute column name.
        /// </summary>
        public string AttCol
        {
            get { return attCol; }
            set { attCol = value; }
        }
        /// <summary>
        /// The value column name.
        /// </summary>
        public string ValCol
        {
            get { return valCol; }
            set { valCol = value; }
        }
        /// <summary>
        /// The new name for the value column.
        /// </summary>
        public string NewAlias
        {
            get { return newAlias; }
            set { newAlias = value; }
        }

        /// <summary>
        /// New pivot, pivot commands, everyone's pivot.
        /// </summary>
        /// <param name="child"></param>
        /// <param name="keyMap"></param>
        /// <param name="foldValues"></param>
        /// <param name="attCol"></param>
        /// <param name="valCol"></param>
        /// <param name="newAlias"></param>
        public PivotOp(Operator child, Dictionary<string, string> keyMap, Dictionary<string, string> foldValues, string attCol, string valCol, string newAlias) {
            this.child = child;
            // Sets the child's back-pointer, so a child operator belongs to one parent at a time.
            // Clone passes a cloned child, which leaves the original child's parent intact.
            child.parent = this;
            this.keyMap = keyMap;
            this.foldValues = foldValues;
            this.attCol = attCol;
            this.valCol = valCol;
            this.newAlias = newAlias;


            Domain.Domain aDom = null;
            Domain.Domain vDom = null;

            exposedColumns = new List<string>();
            exposedDomains = new List<Domain.Domain>();
            // If attCol equals valCol, the first branch always wins. vDom then stays null and the
            // constructor throws.
            for (int i = 0; i < child.exposedColumns.Count; i++) {
                if (child.exposedColumns[i] == attCol) {
                    aDom = child.exposedDomains[i];
                }
                else
                    if (child.exposedColumns[i] == valCol) {
                        vDom = child.exposedDomains[i];
                    }
                    else
                    {
                        exposedColumns.Add(child.exposedColumns[i]);
                        exposedDomains.Add(child.exposedDomains[i]);
                    }
            }
            if (aDom == null)
                throw new Exception("Did not find attribute column " + attCol + " to pivot.");
            if (vDom == null)
                throw new Exception("Did not find value column " + valCol + " to pivot.");
            Domain.Enumerated enumeratedDom = new Domain.Enumerated(foldValues.Keys);
            // New columns take their names from the map's values, in the dictionary's key order.
            // PivotValueList walks the same keys, so the two lists line up.
            foreach (String key in FoldValues.Keys)
            {
                exposedColumns.Add(foldValues[key]);
                exposedDomains.Add(vDom);
            }
        }
        /// <summary>
        /// Pivot list string (needed for queries.)
        /// </summary>
        public string PivotValueList {
            get {
                List<string> strList = new List<string>(foldValues.Keys);
                string valueList;

                // Expects at least one key, each containing a double-quoted part. The text between
                // the first two quotes becomes the literal and the whole key the alias, so the key
                // "Red" (with its quotes) gives ('Red' AS "Red").
                if (IsOracle)
                {
                    // Map each quoted key back to the original attribute value.

                    // first, let's pull off the first attribute name, and use it to seed our list.
                    valueList = "('" + strList[0].Split('\"')[1] + "' AS " + strList[0]; 
                    // now we can get into the loop.
                    for (int i = 1; i < strList.Count; i++)
                    {
                        valueList += ", '" + strList[i].Split('\"')[1] + "' AS " + strList[i];
                    }
                    // for "pivot" to work in oracle, we need a closing paren at the end.
                    valueList += ")";
                    return valueList;
                }

                // Builds a bracketed list. Keys A and B give ([A], [B]), and no keys give an empty
                // string.
                if (strList.Count == 0)
                    return "";

                valueList = "([" + strList[0] + "]";
                for (int i = 1; i < strList.Count; i++)
                {
                    valueList += ", [" + strList[i] + "]";
                }
                valueList += ")";
                return valueList;
            }
        }
        /// <summary>
        /// Static, so it switches the list format for every PivotOp in the process.
        /// </summary>
        public static bool IsOracle = false;
        public override SqlText Visit(Provider qv) {
            return qv.Transform(this);
        }
        /// <summary>
        /// Rename some columns.
        /// </summary>
        /// <param name="t"></param>
        /// <param name="c"></param>
        public override void Visit(Transform t, Command c) {
            t.Expand(this, c);
        }
        /// <summary>
        /// Clone the operator.
        /// </summary>
        /// <returns></returns>
        public override Operator Clone() {
            // Rebuilds through the constructor, so exposed columns are recomputed. The two
            // dictionaries are shared with the original, not copied.
            return new PivotOp(child.Clone(), keyMap, foldValues, attCol, valCol, newAlias);
        }
        /// <summary>
        /// Change the child if necessary.
        /// </summary>
        /// <param name="old"></param>
        /// <param name="newOp"></param>
        public override void NotifyChange(Operator old, Operator newOp) {
            // Acts only when old is the current child. It then points the new child's parent at
            // this operator.
            if (child == old) {
                child = newOp;
                newOp.parent = this;
            }
        }
        public override void Visit(Channel c, string table) {
            c.MapAliases(this, table);
        }
    }
}
