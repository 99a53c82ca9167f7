using System;
using System.Xml.Linq;
using GuavaData;

namespace Examples
{
    /// <summary>
    /// The README's examples of the two libraries:
    ///   xquery FILE ALIAS QUERY          runs the query over the file through XQueryProxy;
    ///   sql CHANNEL GTREE QUERY          prints the SQL that the channel gives for the GTree's
    ///                                    schema and for the query, with no database.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            if (args.Length == 4 && args[0] == "xquery")
            {
                Console.WriteLine(new XQueryProxy.Query().Execute(args[1], args[2], args[3]));
                return;
            }
            if (args.Length == 4 && args[0] == "sql")
            {
                Channel channel = Channel.FromXDocument(XDocument.Load(args[1]));
                Console.WriteLine(channel.GetSQL(Schema.SchemaFromGTree(args[2]).Transaction));
                Transaction query = new Transaction(Operator.FromXElement(XDocument.Load(args[3]).Root));
                Console.WriteLine(channel.GetSQL(query));
                return;
            }
            Console.WriteLine("usage: Examples xquery FILE ALIAS QUERY | Examples sql CHANNEL GTREE QUERY");
        }
    }
}
