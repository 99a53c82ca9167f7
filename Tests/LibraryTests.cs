/*
 * Exercises GuavaData pieces directly, outside any channel: the rule classifier, the frame seed,
 * SQL-writing functions, table schemes, a CodeDom component serializer, domain converters and an
 * XQuery runner. Two command-line programs are also started under mono. Each test builds its
 * inputs in memory and compares outputs by exact equality. Process-based tests find binaries and
 * sample files under ConnectorTests.Root and read standard output. The classifier test runs a
 * Windows Forms timer that closes and counts any forms opened while ApplyClassifiers runs. The
 * nested Manager stubs the serialization manager so that every component is named "gComponent1".
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GuavaData;
using GuavaData.Domain;
using MultiClassDBA.ChannelBuilder;
using Xunit;
using GString = GuavaData.Domain.String;

namespace BackEnd.Tests
{
    /// <summary>
    /// The library jobs of GuavaData that no channel runs, the XQuery proxy and the channel
    /// graph window.
    /// </summary>
    public class LibraryTests
    {
        [Fact]
        public void ClassifierBuildsAndAppliesItsRules()
        {
            Column age = new Column("age", new Integer());
            Column name = new Column("name", new GString());
            // Each rule sits on its own line. Going by the assertions below, the first line gives
            // "old" when age is over 60 and name is not "x", and the bare "==> \"young\"" line
            // gives "young" to the other rows.
            ClassifierWrapper cw = new ClassifierWrapper(new[] { age, name }, new Column("group", new GString()),
                "[[age]] > 60 AND [[name]] <> \"x\" ==> \"old\"\n==> \"young\"", "");
            DataSet ds = new DataSet();
            DataTable t = ds.Tables.Add("people");
            t.Columns.Add("age", typeof(int));
            t.Columns.Add("name", typeof(string));
            t.Rows.Add(70, "a");
            t.Rows.Add(20, "b");
            // A null age gives DBNull rather than "young", so a row with a missing input gets no
            // value even though a fallback rule exists.
            t.Rows.Add(DBNull.Value, "c");
            int boxes = 0;
            // A Windows Forms timer only ticks while a message loop runs, so forms are closed only
            // while something inside ApplyClassifiers, such as a modal box, is pumping messages.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // The open forms are copied with ToList first because closing a form removes it
                // from Application.OpenForms during the loop.
                foreach (Form box in Application.OpenForms.Cast<Form>().ToList()) { boxes++; box.Close(); }
            };
            timer.Start();
            DataSet result = Classifier.ApplyClassifiers(new List<ClassifierWrapper> { cw }, ds);
            timer.Stop();
            // Exactly two forms must have appeared during the first ApplyClassifiers call.
            Assert.Equal(2, boxes);
            // The rows come back in input order: (70, "a") gives "old", (20, "b") gives "young",
            // and the null age gives DBNull.
            Assert.Equal(new object[] { "old", "young", DBNull.Value }, result.Tables[0].Rows.Cast<DataRow>().Select(r => r["group"]));

            // A rule that does not compile leaves its column empty; a name holding AND, OR or NOT
            // stays whole.
            DataSet notes = new DataSet();
            notes.Tables.Add("notes").Columns.Add("NOTES", typeof(string));
            notes.Tables[0].Rows.Add("ok");
            Column note = new Column("NOTES", new GString());
            // The timer runs again so that any form raised by the broken rule is closed; the count
            // is not checked this time.
            timer.Start();
            result = Classifier.ApplyClassifiers(new List<ClassifierWrapper> {
                new ClassifierWrapper(new[] { note }, new Column("broken", new GString()), "==> nothing here", ""),
                new ClassifierWrapper(new[] { note }, new Column("seen", new GString()), "[[NOTES]] == \"ok\" ==> \"yes\"", "") }, notes);
            timer.Stop();
            // The result row holds only the output columns, in classifier order, without the NOTES
            // input: broken stays DBNull and seen is "yes" because NOTES equals "ok".
            Assert.Equal(new object[] { DBNull.Value, "yes" }, result.Tables[0].Rows[0].ItemArray);
        }

        [Fact]
        public void GSeedWalksAndRoundTripsItsFrames()
        {
            // The seed takes a form name followed by two more strings, and it gains frames through
            // Add.
            GSeed seed = new GSeed("Patient", "srv", "db");
            Guid g1 = Guid.NewGuid(), g2 = Guid.NewGuid();
            GSeedFrame f1 = new GSeedFrame(g1, "PatientForm");
            f1.controls.AddRange(new[] { "a", "b" });
            seed.Add(f1);
            seed.Add(new GSeedFrame(g2, "VisitForm"));
            // Writing the seed to a string and parsing it back must give a seed that writes the
            // same string.
            GSeed back = GSeed.FromString(seed.ToString());
            Assert.Equal(seed.ToString(), back.ToString());
            // formPath joins the frames' form names, each preceded by a slash.
            Assert.Equal("/PatientForm/VisitForm", back.formPath);
            // ToList gives each frame's form followed by its controls. VisitForm has no controls,
            // yet it contributes one empty string after its name.
            Assert.Equal(new[] { "PatientForm", "a", "b", "VisitForm", "" }, back.ToList());
            // Before any advance, NextId is the first frame's id.
            Assert.Equal(g1, back.NextId);
            // PeekAdvance returns the current frame and moves on, so the first call yields frame
            // 0, the second VisitForm, and the third null past the end.
            Assert.Same(back[0], back.PeekAdvance());
            Assert.Equal("VisitForm", back.PeekAdvance().form);
            Assert.Null(back.PeekAdvance());
            Assert.False(back.NeedToAdvance);
            // After Push, Peek returns the pushed frame while PeekAdvance still yields null.
            back.Push(new GSeedFrame(g1, "Third"));
            Assert.Equal("Third", back.Peek().form);
            Assert.Null(back.PeekAdvance());
        }

        [Fact]
        public void FunctionsApplyAndWriteSql()
        {
            BitMask bm = new BitMask(3);
            // Input i carries weight 2^i, so (true, false, true) packs to 1 + 4 = 5.
            Assert.Equal(5, bm.apply(true, false, true)[0]);
            // SqlString for output 0 writes the same weighted sum over the three column names.
            Assert.Equal("(a * 1) +(b * 2) +(c * 4)", bm.SqlString(0, "a", "b", "c"));
            // One input where three are required throws FunctionException.
            Assert.Throws<FunctionException>(() => bm.apply(true));
            ReverseBitMask rbm = (ReverseBitMask)bm.Inverse;
            // The reverse mask unpacks 5 into bits 1, 2 and 4, giving true, false, true.
            Assert.Equal(new object[] { true, false, true }, rbm.apply(5));
            // Output index 2 reads bit 4: masking with 4 and dividing by 4 gives 0 or 1.
            Assert.Equal("(x & 4)/4", rbm.SqlString(2, "x"));
            ColumnConcatenation cc = new ColumnConcatenation(new List<string> { "2", "%s-%s" });
            // The inner STUFF replaces the second %s (position 4, length 2) with b. The outer
            // STUFF then replaces the first (position 1, length 2) with a. Going from the
            // rightmost slot first keeps the earlier positions valid.
            Assert.Equal("STUFF(STUFF('%s-%s', 4, 2, b), 1, 2, a)", cc.SqlString(2, "a", "b"));
            // Output 0 passes the first column through unchanged.
            Assert.Equal("a", cc.SqlString(0, "a", "b"));
            Function inverse = cc.Inverse;
            Assert.Equal(3, inverse.inputs.Count);
            Assert.Equal(2, inverse.outputs.Count);
            // The inverse has three inputs and two outputs, and output 1 is the second input
            // written as-is.
            Assert.Equal("b", ((SqlFunctionDefintion)inverse).SqlString(1, "a", "b", "c"));
            // Inverting twice gives a ColumnConcatenation again.
            Assert.IsType<ColumnConcatenation>(inverse.Inverse);
            // The property is named by type and member name; System.DateTime.Today is read when
            // apply runs and has no inputs.
            FunctionFromProperty now = new FunctionFromProperty("System.DateTime", "Today");
            Assert.Equal(System.DateTime.Today, now.apply()[0]);
            Assert.IsType<GuavaData.Domain.DateTime>(now.outputs[0]);
            // String.Length is an instance property, so this constructor throws.
            // Assert.Throws<Exception> requires that exact type, not a subclass.
            Assert.Throws<Exception>(() => new FunctionFromProperty("System.String", "Length"));
        }

        [Fact]
        public void SchemeWritesItsTableAndDetails()
        {
            Scheme parent = new Scheme("P", null);
            // Going by the expected SQL, the first flag marks id as the primary key and the second
            // marks pid as the foreign key.
            parent.newColumn("id", new Integer(), true, false);
            parent.children.Add("K");
            Scheme kid = new Scheme("K", parent);
            kid.newColumn("id", new Integer(), true, false);
            kid.newColumn("pid", new Integer(), false, true);
            kid.newColumn("kind", new Enumerated(new[] { "a", "b" }), false, false);
            new Schema(new[] { parent, kid });
            // The enumerated column is stored as nvarchar(255), and the foreign key refers to the
            // parent's key column with cascading delete and update.
            Assert.Equal("CREATE TABLE K (id int, pid int, kind nvarchar(255), CONSTRAINT pk_K PRIMARY KEY CLUSTERED (id), CONSTRAINT fk_K FOREIGN KEY (pid) REFERENCES P (id) ON DELETE CASCADE ON UPDATE CASCADE)", kid.ToString());
            TreeNode node = kid.getDetailsTreeNode();
            // The details tree has five groups in this fixed order.
            Assert.Equal(new[] { "Primary Key", "Foreign Keys", "Columns", "Parent Table", "Child Tables" }, node.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal("id", node.Nodes[0].Nodes[0].Text);
            // Under Columns, the third entry (kind) has a child that lists the enumeration's
            // values.
            Assert.Equal(new[] { "a", "b" }, node.Nodes[2].Nodes[2].Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal("P", node.Nodes[3].Nodes[0].Text);
            // A scheme with no columns throws when asked for its CREATE TABLE text.
            Assert.Throws<Exception>(() => new Scheme("E", null).ToString());
        }

        /// <summary>
        /// A serialization manager that names components and serializes them as one statement.
        /// </summary>
        class Manager : IDesignerSerializationManager
        {
            class ComponentSerializer : CodeDomSerializer
            {
                public override object Serialize(IDesignerSerializationManager manager, object value)
                {
                    // Records this.gComponent1 as the expression for the value, then returns a
                    // single comment statement in place of real serialization.
                    SetExpression(manager, value, new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), manager.GetName(value)));
                    return new CodeStatementCollection { new CodeCommentStatement("component") };
                }
            }

            public ContextStack Context { get; } = new ContextStack();
            public PropertyDescriptorCollection Properties { get { return PropertyDescriptorCollection.Empty; } }
            public event ResolveNameEventHandler ResolveName { add { } remove { } }
            public event EventHandler SerializationComplete { add { } remove { } }
            public void AddSerializationProvider(IDesignerSerializationProvider provider) { }
            public object CreateInstance(Type type, System.Collections.ICollection arguments, string name, bool addToContainer) { return null; }
            public object GetInstance(string name) { return null; }
            public string GetName(object value) { return "gComponent1"; }
            /// <summary>
            /// Every serializer request, for any type, receives a ComponentSerializer.
            /// </summary>
            public object GetSerializer(Type objectType, Type serializerType) { return new ComponentSerializer(); }
            public Type GetType(string typeName) { return Type.GetType(typeName); }
            public void RemoveSerializationProvider(IDesignerSerializationProvider provider) { }
            public void ReportError(object errorInformation) { }
            public void SetName(object instance, string name) { }
            public object GetService(Type serviceType) { return null; }
        }

        [Fact]
        public void ComponentSerializerAppendsAttachComponent()
        {
            CodeStatementCollection statements = (CodeStatementCollection)new GComponentBaseSerializer().Serialize(new Manager(), new Component());
            // Two statements are expected; the second must call AttachComponent with this as its
            // first argument.
            Assert.Equal(2, statements.Count);
            CodeMethodInvokeExpression call = (CodeMethodInvokeExpression)((CodeExpressionStatement)statements[1]).Expression;
            Assert.Equal("AttachComponent", call.Method.MethodName);
            Assert.IsType<CodeThisReferenceExpression>(call.Parameters[0]);
        }

        [Fact]
        public void GEmptyAndDomainConverter()
        {
            GEmpty g = new GEmpty("age", new Integer());
            Assert.Equal(LaunchType.Both, g.LType);
            Assert.Equal(ControlType.Basic, g.CType);
            Assert.Null(g["x"]);
            Assert.Empty(g.GComponents);
            Domain[] kinds = { new GString(), new GString(8), new GuavaData.Domain.Boolean(), new GuavaData.Domain.DateTime(), new UniqueIdentifier(),
                new Lookup("T", "<v>"), new TinyInteger(), new TinyInteger(1, 2), new SmallInteger(1, 2), new Integer(1, 2), new BigInteger(1, 2),
                new GuavaData.Domain.Single(1, 2), new GuavaData.Domain.Double(1, 2), new GuavaData.Domain.Decimal(1, 2), new Enumerated(new[] { "a" }) };
            // Each domain, bounded and unbounded, is turned into an InstanceDescriptor and rebuilt
            // by invoking it. The rebuilt domain must give the same XML as the original.
            foreach (Domain d in kinds)
            {
                InstanceDescriptor id = (InstanceDescriptor)TypeDescriptor.GetConverter(d).ConvertTo(d, typeof(InstanceDescriptor));
                Assert.Equal(d.ToXElement().ToString(), ((Domain)id.Invoke()).ToXElement().ToString());
            }
        }

        [Fact]
        public void XQueryProxyRunsAQueryOverItsFile()
        {
            string books = Path.Combine(ConnectorTests.Root, "XQueryProxy", "example", "books.xml");
            XQueryProxy.Query q = new XQueryProxy.Query();
            // The name "bib" is bound both as doc("bib") and as the variable $bib, as the next
            // queries show. Only one book is priced under 50.
            Assert.Equal("<title>Data on the Web</title>", q.Execute(books, "bib", "for $b in doc(\"bib\")/books/book[price < 50] return $b/title"));
            Assert.Equal("3", q.Execute(books, "bib", "count($bib//book)"));
            // Adjacent atomic strings are separated by a space, as in "1994 2000", while an
            // element next to a string gets no separator.
            Assert.Equal("1994 2000<title>The Economics of Technology</title>1999", q.Execute(books, "bib", "for $b in $bib//book return if ($b/price > 100) then ($b/title, string($b/@year)) else string($b/@year)"));
            // A malformed query returns its error as text instead of throwing.
            Assert.Contains("syntax error", q.Execute(books, "bib", "for $b in"));
        }

        /// <summary>
        /// Starts the program under mono from ConnectorTests.Root and reads all of its standard
        /// output; ReadToEnd waits until the process closes the stream.
        /// </summary>
        static string Run(string exe, string args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", Path.Combine(ConnectorTests.Root, exe) + " " + args) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = ConnectorTests.Root };
            using (Process p = Process.Start(psi))
                return p.StandardOutput.ReadToEnd();
        }

        [Fact]
        public void ReadmeExamplesRun()
        {
            string exe = Path.Combine("examples", "bin", "Debug", "net48", "Examples.exe");
            Assert.Equal("<title>TCP/IP Illustrated</title><title>The Economics of Technology</title>",
                Run(exe, "xquery XQueryProxy/example/books.xml bib \"for $b in $bib/books/book[price > 50] return $b/title\"").Trim());
            // In sql mode the example reads a channel file, a tree file and a query file, and
            // prints the DDL and the query SQL.
            string sql = Run(exe, "sql ChannelConnector/sample/channel.xml ChannelConnector/sample/gtree.xml ChannelConnector/sample/query.xml");
            Assert.Contains("CREATE TABLE Patient (id uniqueidentifier NOT NULL", sql);
            Assert.Contains("ALTER TABLE Patient ADD city nvarchar(50) NULL", sql);
            Assert.Contains("FROM Patient AS Demographics_1 WHERE", sql);
        }

        [Fact]
        public void ChannelBuilderDrawsNodesAtTheirDepths()
        {
            string exe = Path.Combine(ConnectorTests.Root, "MultiClassDBAChannelBuilder", "bin", "Debug", "net48", "MultiClassDBAChannelBuilder.exe");
            // Each argument is name:inputs:outputs. load has no input, clean reads raw, and report
            // reads clean and raw, so report's depth is one more than clean's.
            ProcessStartInfo psi = new ProcessStartInfo("mono", exe + " load::raw clean:raw:clean report:clean,raw:report") { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process p = Process.Start(psi))
            {
                List<string> lines = new List<string>();
                // Only the first three lines are read; the process is then killed rather than
                // waited for.
                for (int i = 0; i < 3; i++) lines.Add(p.StandardOutput.ReadLine());
                p.Kill();
                Assert.Equal(new[] { "load: 0", "clean: 1", "report: 2" }, lines);
            }
            // Two nodes at one depth: the second's outputs go below all of the first's.
            ChannelGraphNode a = new ChannelGraphNode("a"), b = new ChannelGraphNode("b");
            a.inTables.Add("x");
            a.outTables.AddRange(new[] { "p", "q", "r" });
            b.inTables.Add("y");
            b.outTables.Add("s");
            // ChannelViewPanel is not public, so it is created by reflection from the node list.
            Panel panel = (Panel)Activator.CreateInstance(typeof(ChannelGraphNode).Assembly.GetType("MultiClassDBA.ChannelBuilder.ChannelViewPanel"), new List<ChannelGraphNode> { a, b });
            using (Bitmap bmp = new Bitmap(100, 100))
            using (Graphics g = Graphics.FromImage(bmp))
                panel.GetType().GetMethod("channel_paint", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, new object[] { null, new PaintEventArgs(g, Rectangle.Empty) });
            string[,] grid = (string[,])panel.GetType().GetField("dispGrid", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(panel);
            // Column 2 of the grid lists a's three outputs in rows 0 to 2 and b's single output in
            // row 3.
            Assert.Equal(new[] { "p", "q", "r", "s" }, Enumerable.Range(0, 4).Select(row => grid[2, row]));
        }
    }
}
