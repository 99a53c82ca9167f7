/*
 * Turns a value into text for generated SQL. Strings are quoted with inner quotes doubled, so
 * O'Brien becomes 'O''Brien'. Guids and dates are quoted, null and DBNull become NULL, booleans
 * become 1 or 0, and column references give their alias unquoted.
 */
using System;

namespace GuavaData {
    public class Common {
        public static string Wrap(object o) {
            if (o is ColumnReference)
                return (o as ColumnReference).columnAlias;
            if (o is string)
                return "'" + o.ToString().Replace("'", "''") + "'";
            if (o is Guid)
                return "'" + o.ToString() + "'";
            // Written in ISO form, which every database reads whatever the machine's culture.
            if (o is DateTime)
                return "'" + ((DateTime)o).ToString("yyyy-MM-ddTHH:mm:ss") + "'";
            if (o is DBNull)
                return "NULL";
            if (o is bool)
            {
                return (o.Equals(true)) ? "1" : "0";
            }
            // A null value reaches this line because every is-test above is false on null.
            if (o == null)
                return "NULL";

            return (o.ToString() == null) ? "" : o.ToString();
        }
    }
}
