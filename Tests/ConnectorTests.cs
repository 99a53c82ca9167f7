/*
 * Tests that start the ChannelConnector executable under mono against a live MySQL or Postgres
 * database, feed it the sample's XML query files over TCP, and check its answers, plus tests that
 * call Schema, DBConnection, McServer, AppData and SchemaController directly. Every database test
 * first points the shared static connection with Db.MySql or Db.Postgres, then reloads schema.sql
 * through LoadSample into that database. Ask picks a free port, launches the process, connects
 * each session in turn and uses Read to collect lines until the server closes the stream.
 * SampleChannel sets McServer's static schema and connection, and the McServer and AppData tests
 * read that state afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using GuavaData;
using GuavaData.Domain;
using Xunit;
using GString = GuavaData.Domain.String;

namespace BackEnd.Tests
{
    /// <summary>
    /// The query server with its sample, and the schema, AppData and McServer it rests on.
    /// </summary>
    public class ConnectorTests
    {
        /// <summary>
        /// Climbs four directories from the test binary's base directory; the sample files and the
        /// connector's built executable are both located under this path.
        /// </summary>
        internal static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
        static readonly string Sample = Path.Combine(Root, "ChannelConnector", "sample");

        static void LoadSample()
        {
            Db.Exec(File.ReadAllText(Path.Combine(Sample, "schema.sql")));
        }

        /// <summary>
        /// Starts the connector as its README does, with or without the sample's channel and GTree,
        /// sends each list of lines as one client from the given address, and returns what each
        /// is answered and whether the process ended. Clients are answered one after another, or
        /// all sent first and then read when together is set.
        /// </summary>
        static List<List<string>> Ask(string provider, string user, string password, bool sample, out bool ended, bool together, params (string host, IEnumerable<string> lines)[] sessions)
        {
            // Binding port 0 lets the OS choose a free port; the listener is stopped at once so
            // the connector can bind the same number.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // Connector arguments are port, database host, user, password, database name and
            // provider; the channel (-c) and GTree (-g) files are added only when sample is set.
            ProcessStartInfo psi = new ProcessStartInfo("mono", string.Join(" ", new[] {
                Path.Combine(Root, "ChannelConnector", "bin", "Debug", "net48", "ChannelConnector.exe"),
                "-p", port.ToString(), "-s", Db.Host, "-u", user, "-P", password, "-d", Db.Database, "-sp", provider }
                .Concat(sample ? new[] { "-c", Path.Combine(Sample, "channel.xml"), "-g", Path.Combine(Sample, "gtree.xml") } : new string[0])))
            { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process p = Process.Start(psi))
            {
                List<List<string>> answers = new List<List<string>>();
                List<TcpClient> waiting = new List<TcpClient>();
                foreach (var session in sessions)
                {
                    TcpClient client = null;
                    // Up to 100 attempts, sleeping 200 ms after each refused connection, give the
                    // process about 20 seconds to start listening.
                    for (int i = 0; i < 100 && client == null; i++)
                    {
                        try { client = new TcpClient(session.host, port); }
                        catch (SocketException) { Thread.Sleep(200); }
                    }
                    StreamWriter w = new StreamWriter(client.GetStream());
                    foreach (string l in session.lines) w.WriteLine(l);
                    w.Flush();
                    // Closing the send side marks the end of input for the server while the
                    // receive side stays open for Read.
                    client.Client.Shutdown(SocketShutdown.Send);
                    // With together, every session is connected and sent before any answer is
                    // read, so the server holds several clients at once; answers still come back
                    // in session order.
                    if (together) waiting.Add(client);
                    else answers.Add(Read(client));
                }
                if (together) answers.AddRange(waiting.Select(Read));
                // Waits up to 20 s only when the last session contains "QUIT"; otherwise the zero
                // timeout just checks whether the process already ended, and it is killed so it
                // does not outlive the test.
                ended = p.WaitForExit(sessions.Last().lines.Contains("QUIT") ? 20000 : 0);
                if (!ended) p.Kill();
                return answers;
            }
        }

        static List<string> Read(TcpClient client)
        {
            List<string> answer = new List<string>();
            StreamReader r = new StreamReader(client.GetStream());
            // Reads until ReadLine returns null, which happens once the server closes its side of
            // the connection.
            for (string l = r.ReadLine(); l != null; l = r.ReadLine()) answer.Add(l);
            return answer;
        }

        static IEnumerable<string> Lines(string file)
        {
            // Query sessions end with an "_END_" line after the file's contents; the error and
            // QUIT sessions in the MariaDB test are written by hand without it.
            return File.ReadAllLines(Path.Combine(Sample, file)).Concat(new[] { "_END_" });
        }

        static List<string> Query(string file, string provider = "MySQL", string user = "root", string password = "root")
        {
            bool ended;
            // One loopback session with the sample channel and GTree; only that session's answer
            // is returned.
            return Ask(provider, user, password, true, out ended, false, ("127.0.0.1", Lines(file)))[0];
        }

        static List<string> Sorted(List<string> answer)
        {
            // Keeps the first two lines (row count and column header, as the assertions show) and
            // sorts only the data rows, e.g. {"2","reason","fever","checkup"} becomes
            // {"2","reason","checkup","fever"}, so row order does not matter.
            return answer.Take(2).Concat(answer.Skip(2).OrderBy(s => s)).ToList();
        }

        [Fact]
        public void ConnectorAnswersQueriesOnMariaDB()
        {
            Db.MySql();
            LoadSample();
            // A last name holding a comma and quotes checks the quoting of answers[1]: the field
            // is wrapped in quotes and inner quotes doubled, giving "Ray, ""Jr""".
            Db.Exec("UPDATE Patient SET lastname = 'Ray, \"Jr\"' WHERE firstname = 'Bob'");
            string local = "127.0.0.1";
            // First IPv4 address that is not loopback; First throws if the machine has none, so
            // the test needs one.
            string remote = NetworkInterface.GetAllNetworkInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(u => u.Address)
                .First(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a)).ToString();
            bool ended;
            // The remote QUIT (answers[5]) gets no answer and does not stop the server, since the
            // next project query (answers[6]) still matches answers[2]; only the final local QUIT
            // lets the process end.
            List<List<string>> answers = Ask("MySQL", "root", "root", true, out ended, false,
                (local, Lines("query.xml")), (local, Lines("filter.xml")), (local, Lines("project.xml")),
                (local, new[] { "<?xml version=\"1.0\"?>", "<operator type=\"tableRef\" table=\"Nowhere\" alias=\"Nowhere_1\"><column name=\"id\"/></operator>", "_END_" }),
                (local, new[] { "<?xml version=\"1.0\"?>" }), (remote, new[] { "QUIT" }), (local, Lines("project.xml")), (local, new[] { "QUIT" }));
            Assert.Equal("2", answers[0][0]);
            Assert.Equal("id,city,age", answers[0][1]);
            Assert.Equal(new[] { "11111111-1111-1111-1111-111111111111,Oslo,40", "33333333-3333-3333-3333-333333333333,Rome,71" }, answers[0].Skip(2).OrderBy(s => s));
            Assert.Equal(new[] { "2", "firstname,lastname", "Bob,\"Ray, \"\"Jr\"\"\"", "Cy,Fox" }, Sorted(answers[1]));
            Assert.Equal(new[] { "2", "reason", "checkup", "fever" }, Sorted(answers[2]));
            // The unknown table Nowhere and the lone XML header without "_END_" each produce one
            // line starting with "DB error: ".
            Assert.StartsWith("DB error: ", answers[3].Single());
            Assert.StartsWith("DB error: ", answers[4].Single());
            Assert.Empty(answers[5]);
            Assert.Equal(Sorted(answers[2]), Sorted(answers[6]));
            Assert.Empty(answers[7]);
            Assert.True(ended);
            // A second run without the sample channel and GTree sends four identical filter
            // sessions together; each must match the first run's filter answer once sorted.
            Assert.All(Ask("MySQL", "root", "root", false, out ended, true, (local, Lines("filter.xml")), (local, Lines("filter.xml")), (local, Lines("filter.xml")), (local, Lines("filter.xml"))),
                answer => Assert.Equal(Sorted(answers[1]), Sorted(answer)));
        }

        [Fact]
        public void ConnectorAnswersQueriesOnPostgres()
        {
            Db.Postgres();
            // finally restores MySQL so later tests, which share the static connection, are not
            // left on Postgres.
            try
            {
                LoadSample();
                List<string> project = Query("project.xml", "Postgres", "postgres", "postgres");
                Assert.Equal(new[] { "2", "reason", "checkup", "fever" }, project.Take(2).Concat(project.Skip(2).OrderBy(s => s)));
            }
            finally
            {
                Db.MySql();
            }
        }

        [Fact]
        public void SchemaFromGTreeGivesTablesKeysAndForeignKeys()
        {
            // The sample GTree yields three tables in order; Demographics has id as both primary
            // and foreign key, and Visit links to Patient through fk with a UniqueIdentifier
            // domain.
            Schema s = Schema.SchemaFromGTree(Path.Combine(Sample, "gtree.xml"));
            Assert.Equal(new[] { "Patient", "Demographics", "Visit" }, s.tables.Select(t => t.TableName));
            Assert.Equal(new[] { "id", "firstname", "lastname" }, s.tables[0].columns.Select(c => c.Name));
            Assert.Equal(new[] { "id" }, s.tables[1].fkColumns.Select(c => c.Name));
            Assert.Equal(new[] { "id" }, s.tables[1].pkColumns.Select(c => c.Name));
            Assert.Equal(new[] { "fk" }, s.tables[2].fkColumns.Select(c => c.Name));
            Assert.Same(s.tables[0], s.tables[2].parents.Single());
            Assert.IsType<UniqueIdentifier>(s.tables[2]["fk"].dom);
            // Constraint names in the generated SQL join the table and column with "@", e.g.
            // Visit@fk.
            string sql = new Channel().GetSQL(s.Transaction);
            Assert.Contains("CREATE TABLE Patient (id uniqueidentifier NOT NULL, firstname nvarchar(50) NULL, lastname nvarchar(50) NULL, CONSTRAINT pk_Patient PRIMARY KEY CLUSTERED (id))", sql);
            Assert.Contains("ALTER TABLE Visit ADD CONSTRAINT Visit@fk FOREIGN KEY (fk) REFERENCES Patient (id)", sql);
            Assert.Contains("ALTER TABLE Demographics ADD CONSTRAINT Demographics@id FOREIGN KEY (id) REFERENCES Patient (id)", sql);
        }

        [Fact]
        public void CreateSchemaLaysTablesAndAddsNewColumns()
        {
            Db.MySql();
            // CsKid gets a foreign key column into CsParent, so it is dropped first.
            Db.Exec("DROP TABLE IF EXISTS CsKid", "DROP TABLE IF EXISTS CsParent");
            Scheme parent = new Scheme("CsParent", null);
            parent.newColumn("id", new Integer(), true, false);
            parent.newColumn("name", new GString(10), false, false);
            parent.children.Add("CsKid");
            Scheme kid = new Scheme("CsKid", parent);
            kid.newColumn("id", new Integer(), true, false);
            kid.newColumn("pid", new Integer(), false, true);
            Schema s = new Schema(new[] { parent, kid });
            // CreateSchema runs twice; the second run must add the new note column to the existing
            // table, and the count of one foreign key shows the constraint is not added again.
            DBConnection.CreateSchema(s);
            kid.newColumn("note", new GString(5), false, false);
            DBConnection.CreateSchema(s);
            Assert.Equal(new[] { "id", "pid", "note" }, Db.Query("SELECT column_name FROM information_schema.columns WHERE table_schema = DATABASE() AND table_name = 'cskid' ORDER BY ordinal_position").Rows.Cast<DataRow>().Select(r => r[0].ToString()));
            Assert.Equal(1, Convert.ToInt32(Db.Query("SELECT COUNT(*) FROM information_schema.table_constraints WHERE table_schema = DATABASE() AND table_name = 'cskid' AND constraint_type = 'FOREIGN KEY'").Rows[0][0]));
        }

        static Channel SampleChannel()
        {
            Db.MySql();
            LoadSample();
            Channel ch = Channel.FromXDocument(XDocument.Load(Path.Combine(Sample, "channel.xml")));
            Schema s = Schema.SchemaFromGTree(Path.Combine(Sample, "gtree.xml"));
            // Only this channel and schema pair is used by McServer and AppData in the tests
            // below, so SampleChannel must run first in each.
            ch.PoseTransactionWithEmptyProvider(s.Transaction);
            McServer.sch = s;
            McServer.Init("", Db.Host, Db.Database, "root", "root", ch);
            return ch;
        }

        [Fact]
        public void McServerAnswersAsXmlAndAsSql()
        {
            SampleChannel();
            XDocument query = XDocument.Load(Path.Combine(Sample, "query.xml"));
            XDocument rows = McServer.queryDB(query);
            Assert.Equal(new[] { "Oslo", "Rome" }, rows.Root.Elements().Select(e => e.Element("city").Value).OrderBy(v => v));
            string sql = McServer.queryString(query);
            // The SQL reads Demographics' columns from the Patient table under the alias
            // Demographics_1, so the channel's mapping is applied before the query text is built.
            Assert.StartsWith("SELECT Demographics_1.id AS id, Demographics_1.city AS city, Demographics_1.age AS age FROM Patient AS Demographics_1 WHERE Demographics_1.city IS NOT NULL OR Demographics_1.age IS NOT NULL", sql);
        }

        [Fact]
        public void AppDataServesTheChannelsTables()
        {
            Channel ch = SampleChannel();
            Assert.Equal(new[] { "Patient", "Demographics", "Visit" }, AppData.ds.Tables.Cast<DataTable>().Select(t => t.TableName));
            Assert.IsType<UniqueIdentifier>(AppData.ds.Tables["Visit"].Columns["fk"].ExtendedProperties["GDomain"]);
            DataTable visits = AppData.FetchAllRows("Visit");
            // Fetched columns are renamed as table name, underscore, column name.
            Assert.Equal(new[] { "Visit_id", "Visit_fk", "Visit_reason" }, visits.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // The Lookup view "<firstname> <lastname>" fills each placeholder from the row; each
            // item is an AnnotatedGuid whose Object is that row's id.
            List<object> list = new Lookup("Patient", "<firstname> <lastname>").ListOutput();
            Assert.Equal(new[] { "Ann Lee", "Bob Ray", "Cy Fox" }, list.Select(o => o.ToString()).OrderBy(v => v));
            Assert.Equal(new Guid("11111111-1111-1111-1111-111111111111"), ((AnnotatedGuid)list.First(o => o.ToString() == "Ann Lee")).Object);
            ch.PreseedQueries(AppData.ds);
            // A second PreseedQueries on the same DataSet throws ArgumentException.
            Assert.Throws<ArgumentException>(() => ch.PreseedQueries(AppData.ds));
        }

        [Fact]
        public void SchemaLogStoresVersionsInTheDatabase()
        {
            Db.MySql();
            Db.Exec("DROP TABLE IF EXISTS DBVersion");
            Schema s = Schema.SchemaFromGTree(Path.Combine(Sample, "gtree.xml"));
            string log = Path.GetTempFileName();
            // With a null channel the controller writes the schema's tables, foreign keys and a
            // version element to log + ".new"; each later TransactionToXml appends to that file.
            SchemaController seeded = new SchemaController(null, log + ".new", s, null);
            XDocument doc = XDocument.Load(log + ".new");
            Assert.Equal(new[] { "table", "table", "fk", "table", "fk", "version" }, doc.Root.Elements().Select(e => e.Name.LocalName));
            seeded.TransactionToXml(new Transaction(new DropElement("Visit", "reason", "flu")));
            seeded.TransactionToXml(new Transaction(new AddColumn("Visit", "cost", new Integer())));
            doc = XDocument.Load(log + ".new");
            Assert.Equal("cost", (string)doc.Root.Elements().Last().Attribute("name"));
            // Adding version 1 and saving under the plain log path gives the second controller a
            // log in which the two transactions follow version 0.
            doc.Root.Add(new XElement("version", "1"));
            doc.Save(log);

            Channel ch = new Channel();
            ch.Add(new VMerge("Patient", "Demographics"));
            SchemaController controller = new SchemaController(null, log, s, ch);
            controller.RetriveDBSchema(s);
            // RetriveDBSchema records version 0 in DBVersion and stores the channel, which
            // ChannelFromDB reads back with its VMerge root.
            Assert.Equal(0, Convert.ToInt32(Db.Query("SELECT version FROM DBVersion").Rows[0][0]));
            Assert.IsType<VMerge>(DBConnection.ChannelFromDB().root);
            // The pending transaction ends with the two logged entries in order, drop then add,
            // and applying it records version 1.
            Transaction pending = controller.CreateSchemaUpdateTransaction();
            Assert.Equal("cost", ((AddColumn)pending.Contents.Last().root).Column);
            Assert.Equal("flu", ((DropElement)pending.Contents[pending.Contents.Count - 2].root).Element);
            Assert.Equal(new[] { 0, 1 }, Db.Query("SELECT version FROM DBVersion ORDER BY version").Rows.Cast<DataRow>().Select(r => (int)r[0]));
        }

        [Fact]
        public void MoreTestsWritesItsFile()
        {
            Db.MySql();
            Db.Exec("DROP TABLE IF EXISTS COL", "CREATE TABLE COL (id int)");
            Channel ch = new Channel();
            // Record.Exception returns the thrown exception or null; MoreTests is expected to fail
            // with a message mentioning NEWID, after writing tests.csv and adding 100 data_test
            // columns to COL.
            Exception e = Record.Exception(() => ch.MoreTests());
            Assert.IsNotType<NullReferenceException>(e);
            Assert.Contains("NEWID", e.Message);
            Assert.True(File.Exists("tests.csv"));
            Assert.Equal(100, Convert.ToInt32(Db.Query("SELECT COUNT(*) FROM information_schema.columns WHERE table_schema = DATABASE() AND table_name = 'col' AND column_name LIKE 'data_test%'").Rows[0][0]));
        }
    }
}
