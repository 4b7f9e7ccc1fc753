// STAND-IN servers for part 003's outside services (Amplitude's HTTP API, the identity provider's
// token endpoint, an OTLP/HTTP collector), all on one loopback port. Not the real services.
using System;
using System.Collections.Generic;

namespace CyneRexStandIns;

internal static class Program
{
    /// <summary>
    /// Usage: CyneRexStandIns.exe [--port 5100] [--user login:passwordHash:userId]... [--client id:secret]...
    /// </summary>
    private static void Main(string[] args)
    {
        int port = 5100;
        var users = new List<string>();
        var clients = new List<string>();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--port": port = int.Parse(args[i + 1]); break;
                case "--user": users.Add(args[i + 1]); break;
                case "--client": clients.Add(args[i + 1]); break;
                default: throw new ArgumentException("unknown option " + args[i]);
            }
        }
        using (var server = new StandInServer(port, Console.Out))
        {
            foreach (string user in users)
            {
                string[] parts = user.Split(':');
                server.Identity.AddUser(parts[0], parts[1], parts[2]);
            }
            foreach (string client in clients)
            {
                string[] parts = client.Split(':');
                server.Identity.AddClient(parts[0], parts[1]);
            }
            server.Start();
            Console.WriteLine("stand-ins listening on " + server.BaseAddress + " (Amplitude: 2/, identity provider: connect/token, OTLP: v1/metrics); Ctrl+C stops");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
