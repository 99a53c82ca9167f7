/*
 * Keeps one program-wide database connection for five providers and runs all schema reads, schema
 * changes and SQL commands through it. The static Provider string picks the provider and must be
 * set before Initialize, which builds a provider-specific connection string, stores the connection
 * in a static field and opens and closes it once as a check. Every later operation opens that
 * shared connection, runs its command and closes it again. Open first closes a connection that is
 * already open, so each operation resets the previous one's connection. MySQL and PostgreSQL
 * schema reads go to information_schema, the other providers to GetSchema or sys.triggers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.OracleClient;
using Npgsql;
using MySql.Data.MySqlClient;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Xml.Linq;

namespace GuavaData
{
    /// <summary>
    /// All members are static, so every caller in the process shares one provider setting, one
    /// connection and one test-catalog switch.
    /// </summary>
    public class DBConnection
    {
        /// <summary>
        /// Provider is compared against these strings with ==. Any other value makes Initialize
        /// build no connection, while ExecuteNonQuery, ExecuteQuery and CreateSchema fall to their
        /// final else branch and treat it as Postgres.
        /// </summary>
        public static string MSSQL_PROVIDER = "MSSQL";
        public static string MYSQL_PROVIDER = "MySQL";
        public static string ACCESS_PROVIDER = "Access";
        public static string ORACLE_PROVIDER = "Oracle";
        public static string POSTGRES_PROVIDER = "Postgres";
        /// <summary>
        /// Access is the provider used until Provider is assigned.
        /// </summary>
        static string provider = ACCESS_PROVIDER;
        public static string Provider
        {
            get { return DBConnection.provider; }
            set { DBConnection.provider = value; }
        }
        private static string source;
        private static string catalog;
        /// <summary>
        /// The single shared connection, replaced by each Initialize call; it stays null until some
        /// provider branch builds one, and Open and Close return at once while it is null.
        /// </summary>
        private static DbConnection conn;
        private static string testCatalog;
        /// <summary>
        /// When true, Open switches into testCatalog after connecting; set by useTestCatalog and
        /// reset by both Initialize overloads.
        /// </summary>
        private static bool useTest;
              
        /// <summary>
        /// Connects with a fixed account per provider: s is the server, c the catalog (for Access
        /// the database file), and t an optional test database that is dropped and created again.
        /// Oracle uses only s, and Postgres always uses port 5432.
        /// </summary>
        public static void Initialize(string s, string c,string t)
        {
            // Reset before opening so the DROP and CREATE below run on the main catalog rather
            // than an older test catalog.
            useTest = false;
            source = s;
            catalog=c;
            testCatalog = t;

            DbConnectionStringBuilder sb=null;
            if (provider == MSSQL_PROVIDER)
            {
                sb = new SqlConnectionStringBuilder();
                (sb as SqlConnectionStringBuilder).DataSource = s;
                (sb as SqlConnectionStringBuilder).InitialCatalog = c;
                (sb as SqlConnectionStringBuilder).UserID = "sa";
                (sb as SqlConnectionStringBuilder).Password = "<password>";
                (sb as SqlConnectionStringBuilder).ConnectTimeout = 100;
                // If building the connection fails, the message is shown and execution goes on
                // with conn unchanged, so Open below works on the previous connection or returns
                // if there is none.
                try
                {
                    conn = new SqlConnection(sb.ToString());

                } catch (Exception e2)
                {
                    MessageBox.Show(e2.Message);
                }
               
            }
            else if (provider == MYSQL_PROVIDER)
            {
                sb = new MySqlConnectionStringBuilder();
                (sb as MySqlConnectionStringBuilder).Server = s;
                (sb as MySqlConnectionStringBuilder).Database = c;
                (sb as MySqlConnectionStringBuilder).UserID = "root";
                (sb as MySqlConnectionStringBuilder).Password ="<password>";
                (sb as MySqlConnectionStringBuilder).ConnectionTimeout = 100;
                try
                {
                    conn = new MySqlConnection(sb.ToString());
                }
                catch (Exception e2)
                {
                    MessageBox.Show(e2.Message);
                }
            }
            else if (provider == ACCESS_PROVIDER)
            {
                sb = new OleDbConnectionStringBuilder();
                (sb as OleDbConnectionStringBuilder).DataSource = c;
                try
                {
                    conn = new OleDbConnection(sb.ToString());

                }
                catch (Exception e2)
                {
                    MessageBox.Show(e2.Message);
                }
               
            }
            else if (provider == ORACLE_PROVIDER)
            {
                sb = new OracleConnectionStringBuilder();
                (sb as OracleConnectionStringBuilder).DataSource =s;
                (sb as OracleConnectionStringBuilder).UserID = "sa";
                (sb as OracleConnectionStringBuilder).Password = "<password>";
                try
                {
                    conn = new OracleConnection(sb.ToString());
                }
                catch (Exception e2)
                {
                    MessageBox.Show(e2.Message);
                }
                
            }
            else if (provider == POSTGRES_PROVIDER)
            {
                string cs = "Server="+s+";Port=5432;User Id=postgres;Password=<password>;Database=" + c + ";";
                try
                {
                    conn = new NpgsqlConnection(cs);
                }
                catch (Exception e2)
                {
                    MessageBox.Show(e2.Message);
                }
            }
            // Open shows and rethrows a failed connect, so the test database steps below are
            // skipped in that case.
            Open();
            // Dropping and then creating t leaves an empty test database after every call; a
            // failing drop, such as when t does not exist yet, is swallowed so the create still
            // runs.
            if (t != null)
            {
                try
                {
                    string dropTest = "DROP DATABASE " + t;
                    DbCommand cmdT;
                    // The SQL Server path builds a SqlCommand directly, while the other providers
                    // get their command from CreateCommand without text, which is why CommandText
                    // is set on the next step for both.
                    if (conn is SqlConnection)
                        cmdT = new SqlCommand(dropTest, conn as SqlConnection);
                    else
                        cmdT = conn.CreateCommand();
                    cmdT.CommandText = dropTest;
                   
                     cmdT.ExecuteNonQuery();
                }
                catch { }
                // Unlike the drop, a failing create is not caught, so the exception reaches the
                // caller and the Close below is not reached.
                string createTest = "CREATE DATABASE " + t;
                DbCommand cmd;
                if (conn is SqlConnection)
                    cmd = new SqlCommand(createTest, conn as SqlConnection);
                else
                    cmd = conn.CreateCommand();
                cmd.CommandText = createTest;
                int exe = cmd.ExecuteNonQuery();
            }

            Close();
           
        }
        /// <summary>
        /// Same provider switch with caller-supplied credentials and a 4-second connect timeout.
        /// testCatalog is not touched, so a value from the other overload remains. Access and
        /// Oracle take the database argument as their data source.
        /// </summary>
        public static void Initialize(string server, string database, string username, string password)
        {
            source = server;
            catalog = database;
            useTest = false;

            DbConnectionStringBuilder sb = null;
            if (provider == MSSQL_PROVIDER)
            {
                sb = new SqlConnectionStringBuilder();
                (sb as SqlConnectionStringBuilder).DataSource = source;
                (sb as SqlConnectionStringBuilder).InitialCatalog = catalog;
                (sb as SqlConnectionStringBuilder).UserID = username;
                (sb as SqlConnectionStringBuilder).Password = password;
                (sb as SqlConnectionStringBuilder).ConnectTimeout = 4;
                try
                {
                    conn = new SqlConnection(sb.ToString());
                }catch(Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            }
            else if (provider == MYSQL_PROVIDER)
            {
                sb = new MySqlConnectionStringBuilder();
                (sb as MySqlConnectionStringBuilder).Server = source;
                (sb as MySqlConnectionStringBuilder).Database = catalog;
                (sb as MySqlConnectionStringBuilder).UserID = username;
                (sb as MySqlConnectionStringBuilder).Password = password;
                (sb as MySqlConnectionStringBuilder).ConnectionTimeout = 4;
                try
                {
                    conn = new MySqlConnection(sb.ToString());
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            }
            else if (provider == ACCESS_PROVIDER)
            {
                sb = new OleDbConnectionStringBuilder();
                (sb as OleDbConnectionStringBuilder).DataSource = catalog;
                (sb as OleDbConnectionStringBuilder).Provider = "Microsoft.ACE.OLEDB.12.0";
                (sb as OleDbConnectionStringBuilder).PersistSecurityInfo = false;
                try
                {
                    conn = new OleDbConnection(sb.ToString());
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            }
            else if (provider == ORACLE_PROVIDER)
            {
                sb = new OracleConnectionStringBuilder();
                (sb as OracleConnectionStringBuilder).DataSource = catalog;
                (sb as OracleConnectionStringBuilder).UserID = username;
                (sb as OracleConnectionStringBuilder).Password = password;
                try
                {
                    conn = new System.Data.OracleClient.OracleConnection(sb.ToString());
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            }
            else if (provider == POSTGRES_PROVIDER)
            {
                string cs = "Server="+source+";Port=5432;User Id="+username+";Password="+password+";Database="+catalog+";";
                try
                {
                    conn = new NpgsqlConnection(cs);
                }
                catch (Exception e2)
                {
                    // Only this branch rethrows after the message, so a bad Postgres connection
                    // string stops Initialize, while the other branches continue with conn
                    // unchanged.
                    MessageBox.Show(e2.Message);
                    throw;
                }
            }
            // This Open and Close pair only checks that the connection works; a failure shows a
            // message and throws to the caller.
            Open();
            
            Close();
           
        }
        /// <summary>
        /// Takes effect at the next Open, and since every operation opens the connection first, the
        /// very next call already uses the test catalog.
        /// </summary>
        public static void useTestCatalog(bool b)
        {
            useTest = b;
        }
        public static void Open()
        {
            if (conn == null) return;
            // Closing first means each Open starts from a fresh connection, so ChangeDatabase is
            // applied again and a connection left open by a failed earlier call is reset.
            if (conn.State == ConnectionState.Open) conn.Close();
            try
            {
              
                conn.Open();
                if (useTest) conn.ChangeDatabase(testCatalog);
            }
            catch (Exception e) { 
                // The error is shown to the user and still rethrown, so callers must handle it
                // too.
                MessageBox.Show(e.Message);
                throw e;
            }           
        }
        public static void Close()
        {
            if (conn == null) return;
            conn.Close();
        }
        /// <summary>
        /// MySQL and Postgres return only table_name and column_name, ordered by table and column
        /// position. The other providers use GetSchema restrictions of catalog, owner dbo and a
        /// null table entry, which leaves the table unrestricted.
        /// </summary>
        public static DataTable getColumns()
        {
            if (provider == MYSQL_PROVIDER || provider == POSTGRES_PROVIDER)
                return QueryCurrentSchema("SELECT table_name, column_name FROM information_schema.columns WHERE table_schema = " + CurrentSchema + " ORDER BY table_name, ordinal_position", null);
            Open();
            string[] res = new string[3];
            res[0] = catalog;
            res[1] = "dbo";
            DataTable dtCol = conn.GetSchema("Columns", res);
            Close();
           
            return dtCol;
        }
        public static DataTable getForeignKeys()
        {
            // Returns only constraint_name for MySQL and Postgres, filtering on the @type
            // parameter set to FOREIGN KEY. Elsewhere four restrictions are passed, with the last
            // two null.
            if (provider == MYSQL_PROVIDER || provider == POSTGRES_PROVIDER)
                return QueryCurrentSchema("SELECT constraint_name FROM information_schema.table_constraints WHERE table_schema = " + CurrentSchema + " AND constraint_type = @type", "FOREIGN KEY");
            Open();
            string[] x = new string[4];
            x[0] = catalog;
            x[1] = "dbo";
            DataTable dtForeignKeys = conn.GetSchema("ForeignKeys", x);
            Close();

            return dtForeignKeys;
        }
        public static DataTable getTriggers()
        {
            if (provider == MYSQL_PROVIDER || provider == POSTGRES_PROVIDER)
                return QueryCurrentSchema("SELECT DISTINCT trigger_name AS name FROM information_schema.triggers WHERE trigger_schema = " + CurrentSchema, null);
            Open();
            // ExecuteQuery opens and closes the connection on its own, so the surrounding Open and
            // Close only bracket it.
            DataTable res = ExecuteQuery("select name from sys.triggers").Tables[0];
            Close();
            return res;
        }
        /// <summary>
        /// The function that names the schema of the current database: MySQL's database, or
        /// PostgreSQL's current schema.
        /// </summary>
        private static string CurrentSchema
        {
            // Returns a SQL function call, not a name; callers splice it into the query unquoted
            // so the server evaluates it.
            get { return provider == MYSQL_PROVIDER ? "DATABASE()" : "current_schema()"; }
        }

        /// <summary>
        /// Reads the information schema of MySQL or PostgreSQL, with type as the @type parameter.
        /// </summary>
        private static DataTable QueryCurrentSchema(string sql, string type)
        {
            Open();
            DbCommand cmd;
            // Callers reach this only for MySQL or Postgres, so any non-MySQL provider gets an
            // Npgsql command.
            if (provider == MYSQL_PROVIDER)
                cmd = new MySqlCommand(sql, conn as MySqlConnection);
            else
                cmd = new NpgsqlCommand(sql, conn as NpgsqlConnection);
            // A null type adds no parameter, for queries without a @type placeholder.
            if (type != null)
            {
                DbParameter p = cmd.CreateParameter();
                p.ParameterName = "@type";
                p.Value = type;
                cmd.Parameters.Add(p);
            }
            DataTable dt = new DataTable();
            // Load reads every row before the reader is disposed, so the data is complete before
            // the connection is closed.
            using (DbDataReader reader = cmd.ExecuteReader())
                dt.Load(reader);
            Close();
            return dt;
        }
        public static Channel ChannelFromDB()
        {
            Open();
            // Picks the XMLChannel of the DBVersion row with the highest version number.
            string sql = "select XMLChannel from DBVersion where version = (select max(version) from dbversion)";
            Channel c;

            // Rows[0] throws if DBVersion has no rows, and Parse throws if the stored text is not
            // XML.
            XDocument xdoc = XDocument.Parse(
             ExecuteQuery(sql).Tables[0].Rows[0]["XMLChannel"].ToString());
            c = Channel.FromXDocument(xdoc);

                       
            Close();
            return c;
        }

        /// <summary>
        /// For each table in the schema, an existing table only gets its missing columns added, one
        /// ALTER TABLE per column, while a missing table is created from the Scheme's ToString
        /// text.
        /// </summary>
        public static void CreateSchema(Schema sc)
        {
            Open();
            // Restriction array for GetSchema Columns: the first two entries stay null and only
            // the table name is set, so columns are read for that table under any catalog and
            // owner.
            string[] x = new string[3];
            DataTable tables = conn.GetSchema("Tables");

            List<string> tablenames = new List<string>();

            foreach (DataRow row in tables.Rows)
            {
                tablenames.Add(row["TABLE_NAME"].ToString());
            }
            foreach (Scheme t in sc.tables)
            {
                // Table names compare as the database compares them, without regard to case.
                if (tablenames.Exists(n => string.Equals(n, t.TableName, StringComparison.OrdinalIgnoreCase)))
                {
                    x[2] = t.TableName;
                    DataTable dtCol = conn.GetSchema("Columns", x);
                    List<string> columnames = new List<string>();

                    foreach (DataRow row in dtCol.Rows)
                    {
                        columnames.Add(row["COLUMN_NAME"].ToString());
                    }

                    foreach (Column c in t.columns)
                    {
                        // Column names are matched case-sensitively, unlike table names, so a
                        // column differing only in case is added again.
                        if (columnames.Contains(c.Name))
                            continue;
                        string col = "ALTER TABLE " + t.TableName + " ADD " + c.Name + " " + c.dom.DBType;
                        DbCommand cmdDB;
                        if (provider == MSSQL_PROVIDER)
                            cmdDB = new SqlCommand(col, conn as SqlConnection);
                        else if (provider == MYSQL_PROVIDER)
                            cmdDB = new MySqlCommand(col, conn as MySqlConnection);
                        else if (provider == ACCESS_PROVIDER)
                            cmdDB = new OleDbCommand(col, conn as OleDbConnection);
                        else if (provider == ORACLE_PROVIDER)
                            cmdDB = new OracleCommand(col, conn as OracleConnection);
                        else
                            cmdDB = new NpgsqlCommand(col, conn as NpgsqlConnection);
                        cmdDB.ExecuteNonQuery();
                    }

                }
                else
                {
                    DbCommand cmd;
                    if (provider == MSSQL_PROVIDER)
                        cmd = new SqlCommand(t.ToString(), conn as SqlConnection);
                    else if (provider == MYSQL_PROVIDER)
                        cmd = new MySqlCommand(t.ToString(), conn as MySqlConnection);
                    else if (provider == ACCESS_PROVIDER)
                        cmd = new OleDbCommand(t.ToString(), conn as OleDbConnection);
                    else if (provider == ORACLE_PROVIDER)
                        cmd = new OracleCommand(t.ToString(), conn as OracleConnection);
                    else
                        cmd = new NpgsqlCommand(t.ToString(), conn as NpgsqlConnection);
                    cmd.ExecuteNonQuery();
                    // Recording the new name sends a later Scheme with the same table name to the
                    // ALTER path, so it only adds columns the first one lacked.
                    tablenames.Add(t.TableName);
                }
            }
            Close();
        }
        /// <summary>
        /// Returns the affected-row count, or 0 for a null or empty statement without opening the
        /// connection. Commands get a 3000-second timeout.
        /// </summary>
        public static int ExecuteNonQuery(string s)
        {
            if (s == null || s == "") return 0;
            Open();
            DbCommand cmd;
            if (provider == MSSQL_PROVIDER)
                cmd = new SqlCommand(s, conn as SqlConnection);
            else if (provider == MYSQL_PROVIDER)
                cmd = new MySqlCommand(s, conn as MySqlConnection);
            else if (provider == ACCESS_PROVIDER)
            {
                //I am making sure no quotes exist in the 'select' subject. This will ensure column with ' will not
                //  cause problems in a 'from' sql statement
                while (s.IndexOf("'") > -1 && s.IndexOf("'") < s.IndexOf("FROM"))
                    s = s.Remove(s.IndexOf("'"), 1);
                cmd = new OleDbCommand(s, conn as OleDbConnection);
            }
            else if (provider == ORACLE_PROVIDER)
                cmd = new OracleCommand(s, conn as OracleConnection);
            else
                cmd = new NpgsqlCommand(s, conn as NpgsqlConnection);

            cmd.CommandTimeout = 3000;
            int i = cmd.ExecuteNonQuery();
            Close();
            return i;
        }
        /// <summary>
        /// Fills a new DataSet with the query result, found in Tables[0]. Each provider gets its
        /// matching data adapter, and Postgres is the fallback.
        /// </summary>
        public static DataSet ExecuteQuery(string s)
        {
            Open();
            DbDataAdapter dpt;
            if (provider == MSSQL_PROVIDER)
                dpt = new SqlDataAdapter(s, conn as SqlConnection);
            else if (provider == MYSQL_PROVIDER)
                dpt = new MySqlDataAdapter(s, conn as MySqlConnection);
            else if (provider == ACCESS_PROVIDER)
            {
                // Same quote stripping as in ExecuteNonQuery, applied only to Access queries.
                while (s.IndexOf("'") > -1 && s.IndexOf("'") < s.IndexOf("FROM"))
                    s = s.Remove(s.IndexOf("'"), 1);
                dpt = new OleDbDataAdapter(s, conn as OleDbConnection);
            }
            else if (provider == ORACLE_PROVIDER)
                dpt = new OracleDataAdapter(s, conn as OracleConnection);
            else dpt = new NpgsqlDataAdapter(s, conn as NpgsqlConnection);
            DataSet ds = new DataSet();

            // The connection is already open here, so Fill uses it and the Close after it ends the
            // operation.
            dpt.Fill(ds);
            Close();
            return ds;
        }

    }
}
