// Program.cs - a stand-in for SQL Server, which cannot run here; not a database engine.
// Loads a schema file into an in-memory table store and serves it over TDS on loopback.

using System;
using System.Globalization;
using System.IO;

namespace SelsaRen.Stubs.SqlServer
{
    /// <summary>
    /// Entry point: <c>SqlServer.exe &lt;port&gt; &lt;schema.sql&gt;</c>.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Runs the schema, starts listening on 127.0.0.1:port and serves until killed.
        /// </summary>
        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 2 || !int.TryParse(args[0], NumberStyles.None, CultureInfo.InvariantCulture, out port))
            {
                Console.Error.WriteLine("Usage: SqlServer.exe <port> <schema.sql>");
                return 2;
            }

            var store = new TableStore();
            SqlErrorException error;
            store.Execute(File.ReadAllText(args[1]), null, out error);
            if (error != null)
            {
                Console.Error.WriteLine("Schema error " + error.Number + ": " + error.Message);
                return 1;
            }

            var server = new TdsServer(store, port);
            server.Start();
            Console.Out.WriteLine("Listening on 127.0.0.1:" + port.ToString(CultureInfo.InvariantCulture));
            Console.Out.Flush();
            server.Serve();
            return 0;
        }
    }
}
