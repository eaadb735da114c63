// Stand-in for Unity's master server: keeps the list of registered game servers on 127.0.0.1.
// Lines: "REGISTER\ttype\tname\tcomment\tport\tplayers\tlimit" (again to update), "UNREGISTER" (or closing the
// connection), "LIST\ttype", answered by "type\tname\tcomment\tip\tport\tplayers\tlimit" lines, then "END".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

// Serves each loopback TCP connection on its own background thread and keeps at most one host row
// per connection in a shared, locked dictionary, which is removed when the connection ends.
int port = args.Length > 0 ? int.Parse(args[0]) : 23466;
var hosts = new Dictionary<TcpClient, string[]>();
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("Master server listening on 127.0.0.1:" + port);
while (true)
{
    TcpClient c = listener.AcceptTcpClient();
    new Thread(() => Serve(c)) { IsBackground = true }.Start();
}

void Serve(TcpClient c)
{
    string ip = ((IPEndPoint)c.Client.RemoteEndPoint).Address.ToString();
    try
    {
        var r = new StreamReader(c.GetStream());
        var w = new StreamWriter(c.GetStream()) { AutoFlush = true };
        for (string line; (line = r.ReadLine()) != null;)
        {
            string[] f = line.Split('\t');
            lock (hosts)
            {
                if (f[0] == "REGISTER" && f.Length == 7) hosts[c] = new[] { f[1], f[2], f[3], ip, f[4], f[5], f[6] };
                else if (f[0] == "UNREGISTER") hosts.Remove(c);
                else if (f[0] == "LIST")
                    w.Write(string.Concat(hosts.Values.Where(h => h[0] == f[1]).Select(h => string.Join("\t", h) + "\n")) + "END\n");
            }
        }
    }
    catch (Exception) { }
    lock (hosts) hosts.Remove(c);
    c.Close();
}
