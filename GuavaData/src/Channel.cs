/*
 * Keeps a chain of cells in which root is the outermost Transform, each Transform's Child points
 * one step deeper, and the chain ends at a SqlProvider. Commands and transactions enter at root
 * and are handed down through Process. Add pushes a transform onto the front, AddToEnd slots one
 * in just above the provider, and the XML and inversion helpers rebuild chains in a chosen order.
 * GetSQL and PoseTransactionWithEmptyProvider swap the bottom cell for the length of one call.
 * PreseedQueries and the MapAliases overloads fill the qo, q1 and ca dictionaries. The timing
 * tests write CSV rows to a shared writer that MoreTests opens before any run method uses it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GuavaData.AntiSemiTransform;
using System.Data;
using System.Xml.Linq;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;

namespace GuavaData
{
    /// <summary>
    /// Represents a Transformation Channel, these may be strung together to achieve various results.
    /// </summary>
    public class Channel
    {

        /// <summary>
        /// Outermost cell of the chain and the entry point for every Process call. It starts as the
        /// provider itself, and each Add replaces it with the new transform.
        /// </summary>
        public Cell root;
        /// <summary>
        /// Same SqlProvider object that ends the chain at construction. The timing tests read and
        /// reset its sw and prov stopwatches to split total time from time spent in the provider.
        /// </summary>
        private SqlProvider sp;

        /// <summary>
        /// Maps a preseeded table name to the filter's Child as read after the preseed command has
        /// passed through the channel.
        /// </summary>
        private Dictionary<string, Operator> qo;
        /// <summary>
        /// Maps a preseeded table name to the Filter built for it in PreseedQueries. Dictionary.Add
        /// throws on a duplicate name, so each table can be preseeded once per channel.
        /// </summary>
        private Dictionary<string, Filter> q1;
        /// <summary>
        /// Keys are "table.column" and values are the number taken from the alias after its first
        /// underscore. The first value recorded for a key is kept and later ones are ignored.
        /// </summary>
        private Dictionary<string, int> ca;
        private List<Guid> qu;
        /// <summary>
        /// Shared random source for the random* value helpers used by the test methods.
        /// </summary>
        private Random r;
        /// <summary>
        /// CSV writer shared by the run* test methods. MoreTests must open it before they run;
        /// runDeleteTest writes to its own local writer instead.
        /// </summary>
        private StreamWriter file;

        /// <summary>
        /// Create a new Channel with a SqlProvider
        /// </summary>
        public Channel()
        {
            // The provider is created first so that root can point at it, which leaves the new
            // channel with no transforms.
            sp = new SqlProvider();
            qo = new Dictionary<string, Operator>();
            q1 = new Dictionary<string, Filter>();
            ca = new Dictionary<string, int>();
            qu = new List<Guid>();
            r = new Random();
            // With root equal to the provider, any Process call goes straight to the provider.
            root = sp;
            
        }

        /// <summary>
        /// Adds a Transform to the Channel
        /// </summary>
        /// <param name="p">A Transform to add to this Channel</param>
        public void Add(Transform p)
        {
            // Rejects null so that root can never become null and a Process call later does not
            // fail with no clear cause.
            if (p == null) 
                throw new Exception("Trying to add a null transformation");
            // The new transform wraps the whole current chain. After Add(A) then Add(B) the chain
            // is B -> A -> provider, so the last transform added sees commands first.
            p.Child = root;
            root = p;
        }

        /// <summary>
        /// Inserts p directly above the SqlProvider so that it becomes the innermost transform. The
        /// walk casts each cell to Transform, so it relies on every cell above the provider being a
        /// Transform.
        /// </summary>
        public void AddToEnd(Transform p)
        {
            // With no transforms, the front and the end of the chain are the same place, so the
            // ordinary front insert is used.
            if (root is SqlProvider){
                Add(p);
                return;
            }
            Cell prev = root;
            while(!(((Transform) prev).Child is SqlProvider)){
                prev = ((Transform) prev).Child;
            }
            // Splices p in: the last transform now points at p, and p points at the provider that
            // was below it.
            Cell child = ((Transform) prev).Child;
            ((Transform) prev).Child = p;
            p.Child = child;
        }

        /// <summary>
        /// Removes the last transform one from "out"
        /// </summary>
        public void RemoveLastTransform()
        {
            // Removes the innermost transform, the one whose Child is the provider. A channel with
            // no transforms is left as it is.
            if (root is SqlProvider){
                return;
            }
            // prev trails next by one step so that the cell above the removed transform can be
            // relinked.
            Cell prev = null;
            Cell next = root;
            while (!(((Transform)next).Child is SqlProvider))
            {
                prev = next;
                next = ((Transform)next).Child;
            }
            // prev is still null when root was the only transform; in that case root falls back to
            // the cell below it.
            if(prev == null){
                root = next.getChild();
                return;
            }
            ((Transform)prev).Child = next.getChild();
        }

        /// <summary>
        /// Takes an XDocument build a specified channel.
        /// </summary>
        public static Channel FromXDocument(XDocument xDoc)
        {
            // Rebuilds a channel from a document whose root element's children each describe one
            // Transform.
            Channel c = new Channel();
            
            // A root element with no children yields a channel that holds only a provider.
            if (!xDoc.Root.HasElements)
                return new Channel();

            if (xDoc.Root.Elements().Count() == 0) throw new Exception("no elements");
            // Elements are added back to front because Add pushes to the front. Elements A, B, C
            // are added as C, B, A, which leaves A as root and the chain A -> B -> C -> provider.
            foreach (XElement el in xDoc.Root.Elements().Reverse())
            {
                c.Add(Transform.FromXElement(el));
            }         
            
            return c;
        }

        /// <summary>
        /// Packages a Channel into an XDocument
        /// </summary>
        public XDocument ToXDocument()
        {
            // Writes the chain under a single Channel element. A channel with only a provider
            // gives an empty Channel element.
            XDocument xDoc = new XDocument();
            // create base channel element
            xDoc.Add(new XElement("Channel"));
            if (root is Transform)
            {
                Transform t = (Transform)root;
                // The list returned by root's ToXElement is reversed before it is appended,
                // mirroring the Reverse that FromXDocument applies when it reads elements back.
                List<XElement> l = t.ToXElement();
                l.Reverse();
                xDoc.Element("Channel").Add(l);
            }

            return xDoc;
        }

        /// <summary>
        /// Takes a channel and creates a new channel that is the opposite of
        /// the input. Output that we put in is now what comes out.
        /// </summary>
        public static Channel InvertChannel(Channel c)
        {
            // Walks from root toward the provider, inverts each transform and pushes each inverse
            // onto the front of a new channel, so the order flips. A -> B -> provider becomes Binv
            // -> Ainv -> provider on a fresh SqlProvider.
            Channel cNew = new Channel();
            // There are no transforms, we just have a Provider
            if (c.root is Provider)
                return cNew;

            // Iterate over the channel
            Transform t = (Transform)c.root;
            // The first inverse goes in before the loop because the loop only advances while a
            // Transform still sits below t.
            Transform tNew = t.Inverse();
            cNew.Add(tNew);
            while (!(t.Child is Provider))
            {
                t = (Transform)t.Child;
                tNew = t.Inverse();
                cNew.Add(tNew);
            }
            return cNew;
        }

        /// <summary>
        /// Pass in a SQL string and the function will return the results
        /// as a DataSet. 
        /// </summary>
        public DataSet PoseRawQuery(String s)
        {
           // Sends the SQL text straight to DBConnection and skips every transform in the chain.
           return DBConnection.ExecuteQuery(s);
        }

        /// <summary>
        /// Accepts a GQL Command which it runs through the provider to return a set of data
        /// </summary>
        public DataSet PoseQueryCommand(Command cold)
        {
            /* this is a command, so we use this method to construct a transaction */
            Transaction t = new Transaction();
            // Process accepts transactions, so the single command is wrapped in a new one-command
            // Transaction.
            t.Add(cold);
            return root.Process(t);
        }


        /// <summary>
        /// Takes a transaction and returns the results of that transaction.
        /// </summary>
        public DataSet PoseTransaction(Transaction t)
        {
            
            // The whole transaction enters at root and passes through every transform before it
            // reaches the provider.
            return root.Process(t);
        }
        /// <summary>
        /// Runs the transaction through the transforms while a new EmptyProvider temporarily
        /// replaces the bottom cell; the DataSet returned is discarded. A channel with no
        /// transforms returns at once without processing anything.
        /// </summary>
        public void PoseTransactionWithEmptyProvider(Transaction t)
        {
            if (root is SqlProvider) return;
            // The walk follows hasChild down to the last cell. prev ends as the transform directly
            // above it, whose Child is swapped.
            Cell cnew = root;
            Cell prev=null;
            while (cnew.hasChild())
            {
                prev = cnew;
                cnew = cnew.getChild();
            }
            ((Transform)prev).Child = new EmptyProvider();
            // The finally block restores the original bottom cell even when Process throws, so the
            // channel is never left on the EmptyProvider.
            try { root.Process(t); }
            finally { ((Transform)prev).Child = cnew; }
            
        }
        /// <summary>
        /// Gets the SQL text for a transaction by running it with a SqlTextProvider in place of the
        /// bottom cell and reading t.sqlTextResult afterwards.
        /// </summary>
        public string GetSQL(Transaction t)
        {
            Cell cnew = root;
            Cell prev = null;
            // With no transforms there is no parent to relink, so root itself is swapped, and
            // finally puts the original provider back.
            if (cnew is SqlProvider)
            {
                root = new SqlTextProvider();
                try { root.Process(t); }
                finally { root = cnew; }
                return t.sqlTextResult;
            }
            // Otherwise the cell above the last one has its Child swapped and then restored in
            // finally, the same way as in PoseTransactionWithEmptyProvider.
            while (cnew.hasChild())
            {
                prev = cnew;
                cnew = cnew.getChild();
            }
            ((Transform)prev).Child = new SqlTextProvider();
            try { root.Process(t); }
            finally { ((Transform)prev).Child = cnew; }
            return t.sqlTextResult;
        }

        /// <summary>
        /// Asks the outermost cell for the semantic units of the named table; no other cell is
        /// consulted here.
        /// </summary>
        public List<SemanticUnit> SpikeForSemanticChanges(string table)
        {
            return root.SemanticUnits(table);
        }

        /// <summary>
        /// This method was created to take the sql tables that are queried at the beginning
        /// of our system and run empty queries, upcasting the table headers and recording the
        /// necessary information that the transformational algorithm will need at runntime.
        /// To do this, we fill dictionaries qo and q1.
        /// 
        /// qo will stand key tableNames and Operator values
        /// 
        ///  Operator values have the generic table reference upcasting as a table filter and 
        ///  the always false conditiion, that is expected from a empty query
        /// </summary>
        /// <param name="ds"></param>
        public void PreseedQueries(DataSet ds)
        {
            // For each table in ds, builds a Filter over a TableRef that exposes every column and
            // sends it through the channel as a command. It then records the filter's child in qo,
            // its column aliases in ca, and the filter itself in q1.
            Command c;
            string tableAlias;
            string tableName;
            TableRef tr;
            Filter f;
            foreach (System.Data.DataTable dTab in ds.Tables)
            {
                c = new Command();
                // MapAliases(TableRef) later parses the text after the first underscore of this
                // alias as an integer, so the alias must contain an underscore followed by digits.
                tableAlias = c.nextTableAlias(dTab.ToString());
                tableName = dTab.ToString();
                tr = new TableRef(dTab.ToString(),tableAlias);
                // Columns and their GDomain extended properties come from AppData.ds, looked up by
                // the name of each table in ds, and not from ds itself. A missing table name there
                // fails at this point.
                foreach (DataColumn dColumn in AppData.ds.Tables[tableName].Columns)
                    tr.AddColumn(dColumn.ColumnName, dColumn.ColumnName, (GuavaData.Domain.Domain)dColumn.ExtendedProperties["GDomain"]);
                // The filter compares alias.id for equality with a fixed string constant.
                f = new Filter(tr, new string[] { tableAlias + ".id" }, new Condition[] { Condition.NewCondition(ConditionType.EQ, "-__-") });
                c.root = f;
                // The command is processed before the filter's Child is read on the next line, so
                // qo holds whatever sits under the filter after the command has passed through the
                // channel.
                PoseQueryCommand(c);

                qo.Add(tableName, f.Child);
                // Walks the filter's subtree and fills ca with "table.column" keys for the column
                // aliases found inside it.
                MapAliases(f, tableName);
                q1.Add(tableName,f);
              
            }
        }

        /// <summary>
        /// This method is to be used to run testsuites on the channel, very handy for
        /// quick iterations and for determining bottlenecks.
        /// </summary>
        /// <param name="tbox">A text box element is used to post iterations to the GUI but can be passed null and not called</param>
        public void RunTestSuite(TextBox tbox)
        {
            // sw adds up time spent in PoseTransaction only, across every transaction in the loop.
            Stopwatch sw = new Stopwatch();
            Stopwatch dw = new Stopwatch();

            // Every proc_main row built below points its fk at this single patient id.
            Guid user = Guid.NewGuid();

            //insert the patient
            RowConstant rc = new RowConstant();
            rc.AddValue("id", new GuavaData.Domain.UniqueIdentifier(), user);
            rc.AddValue("firstname", new GuavaData.Domain.String(50), "Bob");
            rc.AddValue("lastname", new GuavaData.Domain.String(50), "Thomas");

            Insert ins;
            Transaction trans;

            ins = new Insert("Patient", new string[] { "id", "firstname", "lastname" }, rc);

            trans = new Transaction(ins);

            // The patient row is inserted first, before any row that refers to it.
            PoseTransaction(trans);
            
            // The provider's stopwatches are reset after the setup insert, so their totals cover
            // only the bulk loop.
            sp.sw.Reset();
            sp.prov.Reset();

            Random ran = new Random();

            List<Guid> guidList = new List<Guid>();
            bool constraint = false;

            // Posts 10000 × 100 = 1,000,000 transactions. Each one inserts linked rows into
            // proc_main, COL, SurgicalHistory, proc_find, Diverticulosis and Polyp, plus
            // IndicationsHematochezia when constraint is set.
            for (int i = 0; i < 10000; i++)
            {
                // guidList is rebuilt for each outer pass, so it holds only the 100 ids created
                // during that pass.
                guidList = new List<Guid>();

                for (int j = 0; j < 100; j++)
                {
                    Transaction ctr = new Transaction();

                    // gd keys both the proc_main row and the matching COL and SurgicalHistory
                    // rows, which share this id.
                    Guid gd=Guid.NewGuid();
                    guidList.Add(gd);

                    RowConstant rm = new RowConstant();
                    rm.AddValue("id", new GuavaData.Domain.UniqueIdentifier(), gd);
                    rm.AddValue("fk", new GuavaData.Domain.UniqueIdentifier(), user);
                    rm.AddValue("Form", new GuavaData.Domain.String(11), "Colonoscopy");
                    rm.AddValue("Created", new GuavaData.Domain.DateTime(), System.DateTime.Now);

                    Insert insMain = new Insert("proc_main", new string[] { "id", "fk", "Form", "Created" }, rm);
                    ctr.Add(new Command(insMain));
                        
                    rc = new RowConstant();
                    // cols is built alongside rc so that the Insert's column list matches the
                    // values added, including the optional ones below.
                    List<string> cols = new List<string>();
                    rc.AddValue("id", new GuavaData.Domain.UniqueIdentifier(), gd);
                    cols.Add("id");
                    rc.AddValue("Systolic", new GuavaData.Domain.TinyInteger(), byte.Parse("120"));
                    cols.Add("Systolic");
                    rc.AddValue("tbPrepDose", new GuavaData.Domain.String(), "1.2");
                    cols.Add("tbPrepDose");
                    rc.AddValue("lmwh", new GuavaData.Domain.Enumerated(new string[] { "Yes", "No" }), "Yes");
                    cols.Add("lmwh");
                    rc.AddValue("Diastolic", new GuavaData.Domain.TinyInteger(), byte.Parse("80"));
                    cols.Add("Diastolic");
                    rc.AddValue("Height", new GuavaData.Domain.TinyInteger(), byte.Parse("77"));
                    cols.Add("Height");
                    rc.AddValue("Pulse", new GuavaData.Domain.SmallInteger(), Int16.Parse("70"));
                    cols.Add("Pulse");
                    rc.AddValue("aspirin", new GuavaData.Domain.String(), "sf");
                    cols.Add("aspirin");
                    rc.AddValue("cbASAClass", new GuavaData.Domain.String(), randomASAClass());
                    cols.Add("cbASAClass");
                    rc.AddValue("cbLevelOfSedation", new GuavaData.Domain.String(), randomLevelSed());
                    cols.Add("cbLevelOfSedation");
                    rc.AddValue("cbSedManagedBy", new GuavaData.Domain.String(), randomSedManaged());
                    cols.Add("cbSedManagedBy");

                    // ran.Next(3) returns 0, 1 or 2, so each optional column below is included
                    // about one time in three, decided independently.
                    if (ran.Next(3) == 2)
                    {
                        rc.AddValue("antiinflamCoag", new GuavaData.Domain.String(), "Yes");
                        cols.Add("antiinflamCoag");
                    }
                    if (ran.Next(3) == 1)
                    {
                        rc.AddValue("coumadin", new GuavaData.Domain.String(), "No");
                        cols.Add("coumadin");
                    }
                    if (ran.Next(3) == 2)
                    {
                        rc.AddValue("tbAntiCoagPlan", new GuavaData.Domain.String(), "other");
                        cols.Add("tbAntiCoagPlan");
                    }
                    if (ran.Next(3) == 0)
                    {
                        rc.AddValue("cfNoSedMed", new GuavaData.Domain.TinyInteger(), byte.Parse("1"));
                        cols.Add("cfNoSedMed");
                    }
                    if (ran.Next(3) == 1)
                    {
                        rc.AddValue("cfResidualSedation", new GuavaData.Domain.TinyInteger(), byte.Parse("1"));
                        cols.Add("cfResidualSedation");
                    }
                    if (ran.Next(3) == 0)
                    {
                        rc.AddValue("cbProcQualBowelPrep", new GuavaData.Domain.String(), randomQualBowelPrep());
                        cols.Add("cbProcQualBowelPrep");
                    }


                    // ProcedureDate is always set, drawn from five dates spread around now;
                    // runquery and runQM later filter on this column.
                    rc.AddValue("ProcedureDate", new GuavaData.Domain.DateTime(), randomDate());
                    cols.Add("ProcedureDate");


                    Insert ins2 = new Insert("COL", cols.ToArray(), rc);
                    Command cor2 = new Command(ins2);

                    ctr.Add(cor2);

                    if (constraint)
                    {

                        rc = new RowConstant();
                        rc.AddValue("raHematocheziaType", new GuavaData.Domain.String(), "other");

                        ins2 = new Insert("IndicationsHematochezia", new string[] { "raHematocheziaType" }, rc);
                        cor2 = new Command(ins2);
                        ctr.Add(cor2);
                        constraint = false;
                    }

                    rc = new RowConstant();
                    rc.AddValue("id", new GuavaData.Domain.UniqueIdentifier(), gd);

                    rc.AddValue("bilBypass", new GuavaData.Domain.TinyInteger(0,2), 1);
                    rc.AddValue("cystRemoval", new GuavaData.Domain.TinyInteger(0, 2), 1);
                    Insert ins3 = new Insert("SurgicalHistory", new string[] { "id", "bilBypass", "cystRemoval" }, rc);
                    Command cor3 = new Command(ins3);
                    ctr.Add(cor3);

                    // fid keys the proc_find row and the Diverticulosis and Polyp rows that
                    // follow. The proc_find row points back to gd through fk.
                    Guid fid = Guid.NewGuid();

                    rc = new RowConstant();
                    rc.AddValue("id", new GuavaData.Domain.UniqueIdentifier(), fid);
                    rc.AddValue("fk", new GuavaData.Domain.UniqueIdentifier(), gd);
                    rc.AddValue("kind", new GuavaData.Domain.TinyInteger(), byte.Parse("1"));
                    rc.AddValue("caption", new GuavaData.Domain.String(14), "Diverticulosis");
                    rc.AddValue("x", new GuavaData.Domain.SmallInteger(), Int16.Parse("106"));
                    rc.AddValue("y", new GuavaData.Domain.SmallInteger(), Int16.Parse("75"));
                    rc.AddValue("txtLeft",new GuavaData.Domain.SmallInteger(), Int16.Parse("126"));
                    rc.AddValue("txtTop", new GuavaData.Domain.SmallInteger(), Int16.Parse("63"));
                    rc.AddValue("regions", new GuavaData.Domain.Integer(), Int32.Parse("16"));
                    rc.AddValue("diff", new GuavaData.Domain.TinyInteger(), byte.Parse("0"));
                    rc.AddValue("procType", new GuavaData.Domain.String(5), "COL");

                    ins2 = new Insert("proc_find", new string[] { "id", "fk", "kind", "caption", "x", "y", "txtLeft", "txtTop", "regions", "diff", "procType" }, rc);
                    cor2 = new Command(ins2);
                    ctr.Add(cor2);

                    rc = new RowConstant();
                    rc.AddValue("id", new GuavaData.Domain.UniqueIdentifier(), fid);
                    rc.AddValue("diverticulitis", new GuavaData.Domain.TinyInteger(), byte.Parse("1"));
                    rc.AddValue("bleedRate", new GuavaData.Domain.String(), "Inactive");
                    rc.AddValue("cbStartLoc", new GuavaData.Domain.String(), "Transverse colon");
                    rc.AddValue("cbEndLoc", new GuavaData.Domain.String(), "Transverse colon");
                    rc.AddValue("cbDivertDx", new GuavaData.Domain.String(), "Diverticulitis of colon");

                    ins2 = new Insert("Diverticulosis", new string[] { "id","diverticulitis","bleedRate","cbStartLoc","cbEndLoc",
                    "cbDivertDx"}, rc);
                    cor2 = new Command(ins2);
                    ctr.Add(cor2);

                    rc = new RowConstant();
                    cols = new List<string>();

                    rc.AddValue("id", new GuavaData.Domain.UniqueIdentifier(), fid);
                    cols.Add("id");

                    // ran.Next(1, 3) returns 1 or 2, so the three polyp columns are added about
                    // half the time. Otherwise the Polyp insert carries only id.
                    if (ran.Next(1, 3) == 1)
                    {

                        rc.AddValue("nbPolypSize", new GuavaData.Domain.TinyInteger(), byte.Parse("1"));
                        cols.Add("nbPolypSize");
                        
                       
                        rc.AddValue("cbPolypLocation", new GuavaData.Domain.String(), "y");
                        cols.Add("cbPolypLocation");

                        rc.AddValue("raPolypType", new GuavaData.Domain.String(), "y");
                        cols.Add("raPolypType");

                    }


                    Insert ins10Comm = new Insert("Polyp", cols.ToArray(), rc);
                    ctr.Add(new Command(ins10Comm));
                    

                    sw.Start();
                    // Only the posting of the transaction is timed; building the rows is left
                    // outside the stopwatch.
                    PoseTransaction(ctr);
                    sw.Stop();
                }

               
                // Updates the text box every 10 outer passes, starting at pass 0. Refresh redraws
                // it right away while this loop keeps the calling thread busy.
                if(i%10==0 && tbox != null){
                    tbox.Text=i.ToString();
                    tbox.Refresh();
                }
                    
            }
            if (tbox != null)
            {
                tbox.Text = "done";
                tbox.Refresh();
            }

        }

        public void MoreTests()
        {
            // Sets how many CSV rows each test writes. Only runAddDropColumnTest is run here.
            int numTests = 1;
            // FileMode.Create truncates any existing tests.csv. The writer must be set before the
            // run methods write to the file field.
            file = new StreamWriter(new FileStream("tests.csv", FileMode.Create));
            runAddDropColumnTest(numTests);
            file.Close();
        }
        private void runquery(int numTests)
        {
            // For each test, posts 10 queries on COL for rows with ProcedureDate on or before now.
            // It writes one row of total time, provider sw time and provider prov time.
            file.WriteLine("q test");
            Stopwatch t = new Stopwatch();
            for (int i = 0; i < numTests; i++)
            {
            // All three timers are reset at the start of each test, so each row covers only that
            // test's 10 queries.
            t.Reset();
            sp.sw.Reset();
            sp.prov.Reset();
        /* Test code for determining distribution for query split */
        for (int j = 0; j < 10; j++)
        {
            
            Command c = new Command();
            string tableAlias = c.nextTableAlias("COL");
            TableRef tr = new TableRef("COL", tableAlias);
            // The TableRef exposes every COL column with its domain taken from the GDomain
            // extended property.
            foreach (DataColumn d in AppData.ds.Tables["COL"].Columns)
                tr.AddColumn(d.ColumnName, d.ColumnName, (GuavaData.Domain.Domain)d.ExtendedProperties["GDomain"]);
            Filter f = new Filter(tr, new string[] { tableAlias + ".ProcedureDate" }, new Condition[] { Condition.NewCondition(ConditionType.LE, System.DateTime.Now) });
            c.root = f;
            t.Start();
            PoseQueryCommand(c);
            t.Stop();
             }
            string runTime = t.ElapsedMilliseconds.ToString();
            string runTimeSource = sp.sw.ElapsedMilliseconds.ToString();
            string runTimeProv = sp.prov.ElapsedMilliseconds.ToString();
            file.WriteLine(string.Join(",", new string[]{runTime,runTimeSource,runTimeProv}));
            }
        }
        private void runQM(int numTests)
        {
            // Builds one transaction of four filter queries on COL for yesterday's ProcedureDate
            // and posts that same transaction 10 times per test.
            file.WriteLine("qm test");
            Stopwatch t = new Stopwatch();
         string runtime, runtimeSource, runtimeProv;
         Transaction tr = new Transaction();
            Command c = new Command();
            string tableAlias = c.nextTableAlias("COL");
            TableRef tr1 = new TableRef("COL", tableAlias);
            foreach (DataColumn d in AppData.ds.Tables["COL"].Columns)
                tr1.AddColumn(d.ColumnName, d.ColumnName, (GuavaData.Domain.Domain)d.ExtendedProperties["GDomain"]);
            Filter f = new Filter(tr1, new string[] { tableAlias + ".ProcedureDate" }, new Condition[] { Condition.NewCondition(ConditionType.EQ, System.DateTime.Now.AddDays(-1)) });

            // Each variant is built from f through the Filter(Filter) constructor and then given
            // its own extra conditions.
            Filter fV1 = new Filter(f);
            fV1.AddCondition("cbASAClass", Condition.NewCondition(ConditionType.ISNOTNULL));
            tr.Add(new Command(fV1));

            Filter fV2 = new Filter(f);
            fV2.AddCondition("antiinflamCoag", Condition.NewCondition(ConditionType.ISNOTNULL));

            Filter fV2B = new Filter(fV2);
            fV2B.AddCondition("coumadin", Condition.NewCondition(ConditionType.ISNOTNULL));

            Filter fV2C = new Filter(fV2B);
            fV2C.AddCondition("tbAntiCoagPlan", Condition.NewCondition(ConditionType.ISNOTNULL));
            // Of the chain fV2, fV2B and fV2C, only fV2C is added to the transaction; it is built
            // from fV2B, which is built from fV2.
            tr.Add(new Command(fV2C));

            Filter fV3 = new Filter(f);
            fV3.AddCondition("cfNoSedMed", Condition.NewCondition(ConditionType.ISNOTNULL));
            fV3.AddCondition("cfResidualSedation", Condition.NewCondition(ConditionType.ISNOTNULL));
            fV3.AddCondition("cbLevelOfSedation", Condition.NewCondition(ConditionType.EQ, "General anesthesia"));
            fV3.AddCondition("cbSedManagedBy", Condition.NewCondition(ConditionType.EQ, "Anesthesiologist"));
            fV3.AddCondition("cbSedManagedBy", Condition.NewCondition(ConditionType.EQ, "Nurse anesthetist"));
            tr.Add(new Command(fV3));

            Filter fV4 = new Filter(f);
            fV4.AddCondition("cbProcQualBowelPrep", Condition.NewCondition(ConditionType.EQ, "Excellent"));
            fV4.AddCondition("cbProcQualBowelPrep", Condition.NewCondition(ConditionType.EQ, "Fair"));
            fV4.AddCondition("cbProcQualBowelPrep", Condition.NewCondition(ConditionType.EQ, "Good"));
            tr.Add(new Command(fV4));

            Filter fV5 = new Filter(f);
            fV5.AddCondition("cfHematochezia", Condition.NewCondition(ConditionType.ISNOTNULL));

            string tableAlias2 = c.nextTableAlias("IndicationsHematochezia");
            TableRef tr2 = new TableRef("IndicationsHematochezia", tableAlias);
            foreach (DataColumn d in AppData.ds.Tables["IndicationsHematochezia"].Columns)
                tr2.AddColumn(d.ColumnName, d.ColumnName, (GuavaData.Domain.Domain)d.ExtendedProperties["GDomain"]);
            Filter f2 = new Filter(tr2, new string[] { tableAlias + ".raHematocheziaType" }, new Condition[] { Condition.NewCondition(ConditionType.ISNOTNULL) });

            for (int i = 0; i < numTests; i++)
            {
                for (int j = 0; j < 10; j++)
                {
                    

                    t.Start();
                    PoseTransaction(tr);
                    t.Stop();
                }
                // Timings are read before the resets below, so each CSV row reflects only its own
                // 10 runs.
                runtime = t.ElapsedMilliseconds.ToString();
                runtimeSource = sp.sw.ElapsedMilliseconds.ToString();
                runtimeProv = sp.prov.ElapsedMilliseconds.ToString();
                t.Reset();
                sp.sw.Reset();
                sp.prov.Reset();
                file.WriteLine(string.Join(",", new string[]{runtime,runtimeSource,runtimeProv}));
            }
        }

        private void runAddDropColumnTest(int numTests)
        {
            // For each test: 100 timed AddColumn transactions on COL, an untimed pass of updates
            // on 100 random rows, then 100 timed DropColumn transactions. It writes six figures
            // per row.
            file.WriteLine("add column test");
            Stopwatch t1 = new Stopwatch();
            Stopwatch t2 = new Stopwatch();
            string runtime1, runtimeSource1, runtimeProv1;
            string runtime2, runtimeSource2, runtimeProv2;
            for (int i = 0; i < numTests; i++)
            {
            t1.Reset();
            t2.Reset();
            sp.sw.Reset();
            sp.prov.Reset();
                // Adds columns data_test0 to data_test99, each in its own transaction, timed on
                // t1.
                for(int j=0;j<100;j++){
                    
                    Transaction addTrans = new Transaction();
                    addTrans.Add(new Command(new AddColumn("COL",
                        "data_test"+j.ToString(),new GuavaData.Domain.TinyInteger())));
                    t1.Start();
                    PoseTransaction(addTrans);
                    t1.Stop();
                }
                // The add-phase figures are captured here, before the update pass runs further
                // work through the provider.
                runtime1 = t1.ElapsedMilliseconds.ToString();
                runtimeSource1 = sp.sw.ElapsedMilliseconds.ToString();
                runtimeProv1 = sp.prov.ElapsedMilliseconds.ToString();
                // Ids are drawn from proc_main. RunTestSuite gives COL rows the same id as their
                // proc_main row, so the updates below match COL rows.
                List<Guid> ids = getGuids(100);
                foreach(Guid d in ids){
                    RowConstant r = new RowConstant();
                    List<string> cols = new List<string>();
                    // Only data_test0 to data_test9 are set to 1 in each update.
                    for(int j=0;j<10;j++){
                        r.AddValue("data_test"+j.ToString(), new GuavaData.Domain.TinyInteger(), byte.Parse("1"));
                    cols.Add("data_test"+j.ToString());
                    }
                    Update u = new Update("COL",cols.ToArray(),r);
                    u.AddCondition("id",Condition.NewCondition(ConditionType.EQ,d));
                    PoseQueryCommand(new Command(u));
                }
                // The provider timers are reset here so that the drop figures leave out the update
                // pass.
                sp.sw.Reset();
                sp.prov.Reset();
                for (int j = 0; j < 100; j++)
                {

                    Transaction dropTrans = new Transaction();
                    dropTrans.Add(new Command(new DropColumn("COL",
                        "data_test" + j.ToString())));
                    t2.Start();
                    PoseTransaction(dropTrans);
                    t2.Stop();
                }
                // Times for the 100 DropColumn transactions, read from t2 and the provider's
                // stopwatches since the last reset.
                runtime2 = t2.ElapsedMilliseconds.ToString();
                runtimeSource2 = sp.sw.ElapsedMilliseconds.ToString();
                runtimeProv2 = sp.prov.ElapsedMilliseconds.ToString();
                file.WriteLine(string.Join(",",new string[]{runtime1,runtimeSource1,runtimeProv1,runtime2,runtimeSource2,runtimeProv2}));
            }
            
        }
    private void runUpdateTest(int numTests)
        {
            // For each test, updates four columns on 10 randomly chosen COL rows. Only the
            // PoseQueryCommand calls are timed on t.
            file.WriteLine("update test");
            Stopwatch t = new Stopwatch();
            for (int i = 0; i < numTests; i++)
            {                
                List<Guid> ids = getGuids(10);
                 t.Reset();
                 sp.sw.Reset();
                sp.prov.Reset();
                foreach(Guid d in ids){
                    RowConstant r = new RowConstant();
                    r.AddValue("Height", new GuavaData.Domain.TinyInteger(), byte.Parse("60"));
                    r.AddValue("Pulse", new GuavaData.Domain.SmallInteger(), Int16.Parse("45"));
                    r.AddValue("aspirin", new GuavaData.Domain.String(), "sf");
                    r.AddValue("cbSedManagedBy", new GuavaData.Domain.String(), randomSedManaged());
                    Update u = new Update("COL", new string[]{"Height","Pulse","aspirin","cbSedManagedBy"},r);
                    u.AddCondition("id",Condition.NewCondition(ConditionType.EQ,d));
                    t.Start();
                    PoseQueryCommand(new Command(u));
                    t.Stop();
                }
                // Timings are taken after all 10 updates, so each row sums the time of 10
                // commands.
                string runTime = t.ElapsedMilliseconds.ToString();
                string runTimeSource = sp.sw.ElapsedMilliseconds.ToString();
                string  runTimeProv = sp.prov.ElapsedMilliseconds.ToString();
                file.WriteLine(string.Join(",",new string[]{runTime,runTimeSource,runTimeProv}));
            }
        }
        private void runDeleteTest(int numTests)
        {
            // The local writer hides the file field, so this test writes to delete.csv and does
            // not need MoreTests to open a file first.
            TextWriter file = new StreamWriter(new FileStream("delete.csv",FileMode.Create));
            file.WriteLine("delete test");
            Stopwatch t = new Stopwatch();
            // For each test, deletes 10 random COL rows by id, one command per row, timing only
            // the posting.
            for (int i = 0; i < numTests; i++)
            {
                
                List<Guid> ids = getGuids(10);
                t.Reset();
                sp.sw.Reset();
                sp.prov.Reset();
                foreach (Guid d in ids)
                {
                    Delete u = new Delete("COL");
                    u.AddCondition("id", Condition.NewCondition(ConditionType.EQ, d));
                    t.Start();
                    PoseQueryCommand(new Command(u));
                    t.Stop();
                }
                string runTime = t.ElapsedMilliseconds.ToString();
                string runTimeSource = sp.sw.ElapsedMilliseconds.ToString();
                string  runTimeProv = sp.prov.ElapsedMilliseconds.ToString();
                file.WriteLine(string.Join(",", new string[] { runTime, runTimeSource, runTimeProv }));
            }
            // Closes the local delete.csv writer; the shared file field is left untouched.
            file.Close();
        }
        /// <summary>
        /// Returns up to num random proc_main ids. ORDER BY NEWID() shuffles the rows in SQL
        /// Server, and TOP keeps the first num, so fewer rows come back when the table is smaller
        /// than num.
        /// </summary>
        private List<Guid> getGuids(int num)
        {
            List<Guid> ids = new List<Guid>();
            DataSet ds = PoseRawQuery("SELECT TOP "+num+" id FROM proc_main ORDER BY NEWID()");
            // Anything other than exactly one result table throws.
            if (ds.Tables.Count != 1) throw new Exception("getGuid did not pull one table");
            // Each id is converted to text and parsed back into a Guid.
            foreach (DataRow dr in ds.Tables[0].Rows) ids.Add(new Guid(dr["id"].ToString()));
            return ids;
        }
        private string randomASAClass()
        {
            // r.Next(1, 6) yields 1 to 5 with equal odds, and each value maps to one class label.
            switch (r.Next(1, 6))
            {
                case 1:
                    return "I   - Normal healthy patient";

                case 2:
                    return "II  - Mild systemic disease";

                case 3:
                    return "III - Severe systemic disease";

                case 4:
                    return "IV  - Severe systemic disease; life-threatening";

                case 5:
                    return "V   - Moribund; not expected to survive";

                default:
                    return "";
                    
            }
        }
        private string randomLevelSed()
        {
            // r.Next(1, 3) yields 1 or 2, so about half the results are "General anesthesia" and
            // the rest are empty strings.
            if (r.Next(1, 3) == 1)
                return "General anesthesia";
            else
                return "";
        }
        private string randomSedManaged()
        {
            // r.Next(1, 3) yields 1 or 2, choosing between the two named managers with equal odds.
            switch (r.Next(1, 3))
            {
                case 1:
                    return "Anesthesiologist";
                    

                case 2:
                    return "Nurse anesthetist";

                default:
                    return "Other";
                    
            }
        }
        private string randomQualBowelPrep()
        {
            // r.Next(1, 4) yields 1 to 3, choosing among Excellent, Good and Fair with equal odds.
            switch (r.Next(1, 4))
            {
                case 1:
                    return "Excellent";

                case 2:
                    return "Good";
                    

                case 3:
                    return "Fair";
                    

                default:
                    return "Poor";
                    
            }
        }
        private System.DateTime randomDate()
        {
            // r.Next(1, 5) yields 1 to 4: now, 10 days back, 10 days ahead or 20 days back.
            switch (r.Next(1, 5))
            {
                case 1:
                    return System.DateTime.Now;
                  

                case 2:
                    return System.DateTime.Now.AddDays(-10);
                    

                case 3:
                    return System.DateTime.Now.AddDays(10);
                   

                case 4:
                    return System.DateTime.Now.AddDays(-20);
                   

                case 5:
                    return System.DateTime.Now.AddDays(20);
                    

                default:
                    return System.DateTime.Now;
                    
            }
        }


        /// <summary>
        /// anti semi join
        /// </summary>
        /// <param name="asj"></param>
        public void MapAliases(AntiSemiJoin asj, string table)
        {
            // Visits both inputs, left then right, passing on this channel and the same table name
            // so that the alias walk continues below each one.
            asj.Child1.Visit(this, table);
            asj.Child2.Visit(this, table);
            return;
        }

        /// <summary>
        /// apply op
        /// </summary>
        /// <param name="ap"></param>
        public void MapAliases(ApplyOp ap, string table)
        {
            // Single-input operator: the walk continues into its child unchanged.
            ap.Child.Visit(this, table);
            return;
        }

        /// <summary>
        /// cross join
        /// </summary>
        /// <param name="cj"></param>
        public void MapAliases(CrossJoin cj, string table)
        {
            // Visits both sides of the cross join, Child1 then Child2.
            cj.Child1.Visit(this, table);
            cj.Child2.Visit(this, table);
            return;
        }

        /// <summary>
        /// except operator
        /// </summary>
        /// <param name="e"></param>
        public void MapAliases(Except e, string table)
        {
            // Visits both operands of the except, Child1 then Child2.
            e.Child1.Visit(this, table);
            e.Child2.Visit(this, table);
            return;
        }

        /// <summary>
        /// filter operator
        /// </summary>
        /// <param name="f"></param>
        public void MapAliases(Filter f, string table)
        {
            // Filters add nothing to ca; the walk continues into the filtered input.
            f.Child.Visit(this, table);    
            return;
        }

        /// <summary>
        /// insert
        /// </summary>
        /// <param name="i"></param>
        public void MapAliases(Insert i, string table)
        {
            // Insert adds nothing to ca; the walk continues into its child.
            i.Child.Visit(this, table);        
            return;
        }

        /// <summary>
        /// intersect
        /// </summary>
        /// <param name="i"></param>
        public void MapAliases(Intersect i, string table)
        {
            // Visits every child in list order; an empty Children list records nothing.
            for (int j = 0; j < i.Children.Count; j++)
                i.Children[j].Visit(this, table);
            return;
        }



        public void MapAliases(Join j, string table)
        {
            // Visits both sides of the join, Child1 then Child2.
            j.Child1.Visit(this, table);
            j.Child2.Visit(this, table);
            return;
        }

        /// <summary>
        /// operator default
        /// </summary>
        /// <param name="o"></param>
        public void MapAliases(Operator o, string table)
        {
            // Fallback overload: records nothing and does not descend, so the walk ends at this
            // operator.
            return;
        }

        public void MapAliases(PivotOp po, string table)
        {
            // Takes the number after the first underscore of NewAlias, so "p_3" gives 3. No
            // underscore makes index 1 out of range, and a non-numeric part makes Convert.ToInt32
            // throw. The walk does not go below the pivot.
            int amount = Convert.ToInt32(po.NewAlias.Split('_')[1]);
            foreach (string s in po.exposedColumns)
            {
                // Keys already in ca keep their first value; a later pivot or table ref cannot
                // overwrite them.
                if (!ca.ContainsKey(table + "." + s))
                    ca.Add(table + "." + s, amount);
            }


            return;
        }

        public void MapAliases(Project p, string table)
        {
            // Project adds nothing to ca; the walk continues into its child.
            p.Child.Visit(this,table);
            return;
        }

        /// <summary>
        /// table ref, needs to add to channels columnqliases
        /// </summary>
        /// <param name="tr"></param>
        public void MapAliases(TableRef tr, string table)
        {
           
            // Leaf of the walk. With table "COL" and alias "t_4", columns id and Pulse become keys
            // "COL.id" and "COL.Pulse" with value 4. For "a_4_1" the split gives a, 4, 1, and 4 is
            // used.
            int amount = Convert.ToInt32(tr.Alias.Split('_')[1]);
            foreach (string s in tr.Columns)
            {
                if (!ca.ContainsKey(table + "." + s))
                    ca.Add(table+"."+s, amount);
            }

     
            return;
        }

        /// <summary>
        /// union
        /// </summary>
        /// <param name="u"></param>
        public void MapAliases(Union u, string table)
        {

            // Visits every branch of the union in list order.
            for (int i = 0; i < u.Children.Count; i++)
                u.Children[i].Visit(this, table);
            return;
        }

        /// <summary>
        /// unpivot op
        /// </summary>
        /// <param name="uo"></param>
        public void MapAliases(UnpivotOp uo, string table)
        {
            // Unpivot adds nothing to ca; the walk continues into its child.
            uo.Child.Visit(this, table);
            return;
        }

        /// <summary>
        /// udpate
        /// </summary>
        /// <param name="up"></param>
        public void MapAliases(Update up, string table)
        {
            // Update adds nothing to ca; the walk continues into its child.
            up.Child.Visit(this, table);
            return;
        }
    }
}
