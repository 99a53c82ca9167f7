using System;
using System.Collections.Generic;
using System.Data;

namespace GuavaData
{
    /* 
     * Description: This provider outputs the schema to SQL commands as text.
     */
    class SqlTextProvider : SqlProvider
    {
        public SqlTextProvider() : base() { }

        /// <summary>
        /// These collections are replaced with empty ones on every Process call, so no schema state
        /// carries over from an earlier transaction.
        /// </summary>
        private void GetCurrentSchema()
        {
            // No schema analysis for now.
            columnsPerTable = new Dictionary<string, List<string>>();
            foreignKeys = new List<string>();
            triggers = new List<string>();
        }

        public override DataSet Process(Transaction t)
        {
            GetCurrentSchema();
            SqlText r;

            // Process DDL requests.
            foreach (Command c in t.Contents)
            {
                // The visitor returns the SQL text for a command, or null when that command
                // produces no text; null results are skipped.
                r = c.root.Visit(this);

                if (r != null)
                    t.sqlTextResult = t.sqlTextResult + r.ToString() + Environment.NewLine;
            }

            // Process the foreign keys.
            if (foundFK == true)
            {
                // Foreign key text is appended only after every command's text, so each constraint
                // line follows the table statements it refers to.
                ProcessForeignKeys(t);
                // After clearing, a later Process call writes foreign key text only if foundFK is
                // set true again.
                foundFK = false;
            }

            // Output goes through t.sqlTextResult; no DataSet is produced.
            return null;
        }

        // Processes FK operators by prioritizing non-composite FK constraints first since this change
        // the table structure. We need to process multiple rounds by making sure we never
        // add an invalid FK constraints that refer to a table created in a later round.
        private void ProcessForeignKeys(Transaction t)
        {
            SqlText fkr = null;
            ForeignKey fk;

            foreach (string s in fkWorkList)
            {
                fk = IsTier1FKSource(s);

                if (fk != null)                 // tier 1 non-composite FK
                    fkr = CreateTier1ForeignKey(fk);
                else
                {
                    fkr = CreateTier2ForeignKey(s);
                }

                // A null result means no constraint text for this entry, and nothing is appended.
                if (fkr != null)
                {
                    t.sqlTextResult = t.sqlTextResult + fkr.ToString() + Environment.NewLine;
                }

                fkr = null;
            }
        }
    }
}
