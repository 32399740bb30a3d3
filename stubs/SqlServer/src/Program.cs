// Stand-in for SQL Server for this project (not Microsoft's code): a small TDS server on 127.0.0.1
// that answers the statements MsSqlHandler sends, keeping its databases as files in a data folder.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{

    /// <summary>
    /// Entry point: SqlServer.exe &lt;port&gt; &lt;data folder&gt;.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Listens on 127.0.0.1 and serves each connection on its own thread until killed.
        /// </summary>
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 2 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: SqlServer.exe <port> <data folder>");
                return 2;
            }
            string folder = Path.GetFullPath(args[1]);
            Engine engine = new Engine(new Catalog(folder));
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SqlServer stand-in listening on 127.0.0.1:{0}, data in {1}", port, folder);
            Console.Out.Flush();
            int spid = 51;
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                TdsSession session = new TdsSession(client, engine, spid++);
                Thread thread = new Thread(session.Run);
                thread.IsBackground = true;
                thread.Start();
            }
        }
    }
}
