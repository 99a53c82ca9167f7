/*
 * Reads connection and channel settings from command-line flags, optionally loads a schema and a
 * channel description, initialises McServer with them, and then serves database queries over TCP.
 * A listener thread accepts connections and gives each one its own thread, which reads a single
 * request. A loopback "QUIT" ends the process, and an XML request is run against McServer under a
 * shared lock. The results go back as plain text: for each table, a row count, a line of column
 * names, and one CSV line per row. Main returns once the listener starts, and that foreground
 * thread keeps the process running.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.IO;
using GuavaData;
using System.Xml.Linq;

namespace ChannelConnector
{
    class Program
    {
        static String server;
        static String catalog;
        static String port;
        static String user;
        static String password;
        static String channelPath;

        static string provider;

        static string gtreepath;

        static int portNum;


        static Boolean running = false;

        static Thread listener;

        static TcpListener tcpListener;

        static List<Thread> clients;

        static FileStream logFile;
        static StreamWriter logWriter;

        static Channel channel;

        // Client threads share the one database connection, so they query it one at a time.
        static Object queryLock = new Object();

        /// <summary>
        /// Each flag takes the next argument as its value, and unrecognised arguments are skipped;
        /// for example "-p 9000 -s dbhost" sets port to "9000" and server to "dbhost".
        /// </summary>
        static void Main(string[] args)
        {

            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "-p":
                        port = args[i + 1];
                        i++;
                        break;
                    case "-s":
                        server = args[i + 1];
                        i++;
                        break;
                    case "-u":
                        user = args[i + 1];
                        i++;
                        break;
                    case "-P":
                        password = args[i + 1];
                        i++;
                        break;
                    case "-d":
                        catalog = args[i + 1];
                        i++;
                        break;
                    case "-c":
                        channelPath = args[i + 1];
                        i++;
                        break;
                    case "-sp":
                        provider = args[++i];
                        break;
                    case "-g":
                        gtreepath = args[++i];
                        break;
                }
            }
            GTree gtree = null;
            Schema s = null;
            if (gtreepath != null)
            {
                // A schema exists only when -g was given, so McServer.sch below may be null.
                s = Schema.SchemaFromGTree(gtreepath);
            }
            
            clients = new List<Thread>();
            channel = getChannelFromFile(channelPath);
            // Both provider statics get the same string, and both are set before McServer.Init
            // runs below.
            DBConnection.Provider = provider;
            SqlProvider.Provider = provider;

            // The schema's transaction is posed on the channel only when both a schema and a
            // channel file were supplied.
            if (s != null && channel != null)
                channel.PoseTransactionWithEmptyProvider(s.Transaction);

            try
            {
                // A missing or non-numeric -p value makes int.Parse throw, so the program stops
                // before touching the database.
                portNum = int.Parse(port);
            }
            catch
            {
                Console.WriteLine("invalid port");
                return;
            }

            try
            {
                McServer.sch = s;
                McServer.Init("", server, catalog, user, password, channel);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);

                Console.WriteLine("db connection failed");
                Console.WriteLine("User: " + user);
                // Only whether a password was given is shown, never its value.
                Console.WriteLine("Password: " + (password == null ? "" : "****"));
                Console.WriteLine("Port: " + port);
                Console.WriteLine("Server: " + server);
                Console.WriteLine("Catalog: " + catalog);
                Console.WriteLine("Provider: " + provider);

                // Main waits five seconds after printing the settings, then returns without
                // creating a listener.
                Thread.Sleep(5000);
                return;
            }

            try
            {
                // The constructor rejects port numbers outside the TCP range, while binding the
                // port happens later, in GetClients.
                tcpListener = new TcpListener(IPAddress.Any, portNum);
            }
            catch
            {
                Console.WriteLine("invalid port");
                return;
            }

            listener = new Thread(new ThreadStart(GetClients));
            listener.Start();

            running = true;
        }

        /// <summary>
        /// If the port cannot be bound, this thread ends, and with Main already returned the
        /// process then exits. Otherwise it accepts clients until AcceptTcpClient throws, which
        /// ends the loop and the listener.
        /// </summary>
        private static void GetClients()
        {
            try
            {
                tcpListener.Start();
            }
            catch
            {
                Console.WriteLine("port in use");
                return;
            }
            try
            {
                while (true)
                {

                    //blocks until a client has connected to the server

                    TcpClient client = tcpListener.AcceptTcpClient();
                    Console.WriteLine("thread started");


                    //create a thread to handle communication
                    //with connected client

                    Thread clientThread = new Thread(new ParameterizedThreadStart(HandleClientComm));
                    // Only this thread touches the clients list.
                    clients.Add(clientThread);
                    clientThread.Start(client);

                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
                Console.WriteLine("Socket Closed\r\n");
            }
        }

        /// <summary>
        /// Serves exactly one request per connection and closes the connection when done; anything
        /// other than QUIT or an XML request is closed with no reply.
        /// </summary>
        private static void HandleClientComm(object client)
        {

            TcpClient tcpClient = (TcpClient)client;
            NetworkStream clientStream = tcpClient.GetStream();

            string clientip = ((System.Net.IPEndPoint)tcpClient.Client.RemoteEndPoint).Address.ToString();

            StreamWriter writer = new StreamWriter(clientStream);
            StreamReader reader = new StreamReader(clientStream);

            try
            {
                //receive the text message
                String message = reader.ReadLine();

                if (message == null)
                {
                }
                else if (message.Equals("QUIT") && IPAddress.IsLoopback(IPAddress.Parse(clientip)))
                {
                    Console.WriteLine("quit recieved");
                    Environment.Exit(0);
                }
                else if (message.StartsWith("<?xml")) //query
                {
                    // The first line is already in message, so the loop appends later lines
                    // without newlines until a "_END_" line or end of stream. For example, "<?xml
                    // version='1.0'?>", "<q/>", "_END_" yields "<?xml version='1.0'?><q/>".
                    String nextMessage = "";
                    while (nextMessage != null && !nextMessage.Equals("_END_"))
                    {
                        message += nextMessage;
                        nextMessage = reader.ReadLine();
                    }

                    System.Data.DataSet ds;
                    // The request is parsed twice: once to print the query text McServer builds,
                    // and once to run it.
                    lock (queryLock)
                    {
                        String x = McServer.queryString(XDocument.Parse(message));
                        Console.WriteLine(x);

                        ds = McServer.tcpQueryDB(XDocument.Parse(message));
                    }

                    //send query results to client
                    for (int t = 0; t < ds.Tables.Count; t++)
                    {
                        // Each table is sent as its row count, then its column names, then its
                        // rows, with no separator between tables.
                        writer.WriteLine(ds.Tables[t].Rows.Count.ToString());

                        String colList = "";
                        foreach (System.Data.DataColumn c in ds.Tables[t].Columns)
                            colList += "," + c.ColumnName;
                        // Substring(1) drops the leading comma that every name was prefixed with.
                        writer.WriteLine(colList.Substring(1));

                        String dataRow = "";
                        for (int i = 0; i < ds.Tables[t].Rows.Count; i++)
                        {
                            dataRow = "";
                            foreach (var item in ds.Tables[t].Rows[i].ItemArray)
                            {
                                // NULL marks DBNull; values containing a comma, quote, CR or LF
                                // are quoted with quotes doubled, so He said "hi", ok becomes "He
                                // said ""hi"", ok".
                                if (item is DBNull)
                                {
                                    dataRow += ",NULL";
                                }
                                else if (item.ToString().IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
                                    dataRow += "," + item.ToString();
                                else
                                    dataRow += ",\"" + item.ToString().Replace("\"", "\"\"") + "\"";
                            }

                            writer.WriteLine(dataRow.Substring(1));
                            // Flushing after each row sends data out while later rows are still
                            // being formatted.
                            writer.Flush();
                        }
                    }
                    // Closing the writer also closes the network stream beneath it.
                    writer.Close();
                }

                clientStream.Close();
            }
            catch (Exception e)
            {
                // A client that has gone can no longer be told; the server carries on.
                try
                {
                    // The error text is sent to the client if it can still be reached; an
                    // IOException from a dropped connection is ignored.
                    writer.WriteLine("DB error: " + e.Message);
                    writer.Close();
                }
                catch (IOException) { }
                clientStream.Close();
                tcpClient.Close();
                Console.WriteLine("DB error: " + e.Message);
                Console.WriteLine(e.StackTrace);
            }
            // The client is closed on both the success path and the error path.
            tcpClient.Close();
        }

        /// <summary>
        /// With no -c path there is no channel. Otherwise the file is loaded, any initialSchema
        /// child of the root Channel element is removed, and the rest is turned into a Channel.
        /// </summary>
        static Channel getChannelFromFile(String path)
        {
            if (path == null)
                return null;
            XDocument c = XDocument.Load(path);
            foreach (XElement x in c.Element("Channel").Elements())
            {
                if (x.Name.LocalName == "initialSchema")
                {
                    x.Remove();
                }
            }
            return Channel.FromXDocument(c);
        }
    }
}
