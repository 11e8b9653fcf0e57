// Stand-in for SQL Server, which can't run here. Listens on 127.0.0.1:<port>, speaks enough TDS 7.4
// for SqlClient (login, SQL batches, sp_executesql, transactions) and runs each statement on the
// SQLite file <db> after the textual T-SQL rewrites in Database.cs.
// Usage: SqlServer <port> <db file> [script.sql ...]   (scripts run first; GO separates batches)
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace SqlServer
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: SqlServer <port> <db file> [script.sql ...]");
                return 2;
            }
            string dbPath = args[1];
            using (var db = new Database(dbPath))
            {
                foreach (string script in args.Skip(2))
                    foreach (string batch in Regex.Split(File.ReadAllText(script), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                        if (batch.Trim().Length > 0)
                            db.Execute(batch, new Dictionary<string, object>());
            }
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0] + ", database " + dbPath);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new TdsSession(client, dbPath).Run()) { IsBackground = true }.Start();
            }
        }
    }
}
