using System;
using System.Data;

namespace GuavaData
{
    /// <summary>
    /// The application's logical tables and the channel that reaches their data.
    /// </summary>
    static class AppData
    {
        /// <summary>
        /// One table per logical table of the schema; each column carries its Domain in
        /// ExtendedProperties["GDomain"].
        /// </summary>
        public static DataSet ds = new DataSet();
        private static Channel channel;

        /// <summary>
        /// All rows of a logical table through the channel, with columns named table_column.
        /// </summary>
        public static DataTable FetchAllRows(string table)
        {
            Command c = new Command();
            TableRef tr = new TableRef(table, c.nextTableAlias(table));
            foreach (DataColumn dc in ds.Tables[table].Columns)
                tr.AddColumn(dc.ColumnName, table + "_" + dc.ColumnName, (Domain.Domain)dc.ExtendedProperties["GDomain"]);
            c.root = tr;
            return channel.PoseQueryCommand(c).Tables[0];
        }

        /// <summary>
        /// Serves the data of the server's schema (McServer.sch) through the channel.
        /// </summary>
        public static void SetForServerData(string path, string source, string catalog, Channel c)
        {
            channel = c;
            ds = new DataSet();
            if (McServer.sch == null) return;
            foreach (Scheme s in McServer.sch.tables)
            {
                DataTable dt = ds.Tables.Add(s.TableName);
                foreach (Column col in s.columns)
                    dt.Columns.Add(col.Name, col.dom.NaiveType).ExtendedProperties["GDomain"] = col.dom;
            }
        }
    }
}
