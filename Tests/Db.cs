/*
 * Points GuavaData's static DBConnection and SqlProvider at MySQL or Postgres from environment
 * settings and wraps its statement and query calls. Test parallelization is disabled for the whole
 * assembly because every test shares this one static connection.
 */
using System;
using System.Data;
using GuavaData;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackEnd.Tests
{
    /// <summary>
    /// Connects GuavaData's static connection to the test databases; settings come from the
    /// environment, with the defaults that .ci/run uses.
    /// </summary>
    static class Db
    {
        static string Setting(string name, string fallback)
        {
            // The fallback applies only when the variable is unset; an empty value is used as
            // given.
            return Environment.GetEnvironmentVariable(name) ?? fallback;
        }

        public static readonly string Host = Setting("GUAVA_DB_HOST", "127.0.0.1");
        public static readonly string Database = Setting("GUAVA_DB_NAME", "guava");

        public static void MySql()
        {
            DBConnection.Provider = "MySQL";
            SqlProvider.Provider = "MySQL";
            DBConnection.Initialize(Host, Database, Setting("GUAVA_MYSQL_USER", "root"), Setting("GUAVA_MYSQL_PASSWORD", "root"));
        }

        public static void Postgres()
        {
            DBConnection.Provider = "Postgres";
            SqlProvider.Provider = "Postgres";
            DBConnection.Initialize(Host, Database, Setting("GUAVA_PG_USER", "postgres"), Setting("GUAVA_PG_PASSWORD", "postgres"));
        }

        public static void Exec(params string[] sql)
        {
            // Statements run one at a time in the given order, so a DROP can precede the CREATE it
            // clears the way for.
            foreach (string s in sql) DBConnection.ExecuteNonQuery(s);
        }

        public static DataTable Query(string sql)
        {
            // Only the first table of the result set is returned.
            return DBConnection.ExecuteQuery(sql).Tables[0];
        }
    }
}
