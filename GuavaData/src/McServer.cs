using System;
using System.Windows.Forms;
using System.Data;
using System.Xml;
using System.Xml.Linq;

namespace GuavaData
{
   public class McServer
    {
        public static bool useDB = true;
        public static bool testForEnum=false;
        public static DataSet ds;
        public static GTree gt;
        public static Schema sch;
        public static Channel ch;
        public static string dbsource = null;
        public static string dbcatalog = null;
        public static string assemblyPath = null;
       /// <summary>
       /// Initializes the db connection
       /// </summary>
     public static void Init(string path, string source, string catalog, string user, string pass, Channel c)
        {
            DBConnection.Initialize(source, catalog, user, pass);
            if (c == null) c = new Channel();
            AppData.SetForServerData(path, source, catalog, c);
            assemblyPath = path;
            ch = c;
            dbsource = source;
            dbcatalog = catalog;
        }
  /// <summary>
  ///  This method called if MC in TCP server mode.  A database connection must be available (via the Init() method). 
  ///  The database query received is wrapped up, executed in the database and the
  ///  resulting data is rewrapped as an Xdocument that is then converted to text
  ///  and written back to the original TCP client.
  /// </summary>
       public static XDocument queryDB(XDocument query)
        {
            XmlDocument document = new XmlDocument();
            Command c = new Command();
            c.root =Operator.FromXElement(query.Root);
            DataSet ds = new DataSet();
            if (c != null)
                ds = ch.PoseQueryCommand(c);
            String result = ds.GetXml();
            return XDocument.Parse(result);
        }
       public static DataSet tcpQueryDB(XDocument query)
       {
           Command c = new Command();
           c.root = Operator.FromXElement(query.Root);
           DataSet ds = new DataSet();
           if (c != null)
               ds = ch.PoseQueryCommand(c);
           return ds;
       }
       /// <summary>
       /// just returns the underlying sql query, without execution the query.  
       /// Designed to support client-side merging.
       /// </summary>
       public static string queryString(XDocument query)
       {
           Command c = new Command();
           c.root = Operator.FromXElement(query.Root);
           Transaction t = new Transaction();
           t.Add(c);
           ch.GetSQL(t);
           return t.sqlTextResult==null?"":t.sqlTextResult;
       }
    } 
}
