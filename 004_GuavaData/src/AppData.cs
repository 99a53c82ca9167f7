using System;
using System.Data;

namespace GuavaData
{
    /// <summary>
    /// The application's logical tables and the channel that reaches their data.
    /// </summary>
    static class AppData
    {
        public static DataSet ds = new DataSet();

        public static DataTable FetchAllRows(string table)
        {
            return new DataTable(table);
        }

        public static void SetForServerData(string path, string source, string catalog, Channel c)
        {
        }
    }
}
