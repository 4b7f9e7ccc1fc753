// STAND-IN start for part 002's outside servers: AgentHost, the AI orchestrator host (AgentHostStandIn.cs),
// and the AI vendor's images endpoint (VendorImagesStandIn.cs), each on its own loopback URL.
// Usage: mono AgentHost.exe [agentHostUrl=http://localhost:30506/] [vendorUrl=http://127.0.0.1:30507/]
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace StandIns
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var agentHostUrl = args.Length > 0 ? args[0] : "http://localhost:30506/";
            var vendorUrl = args.Length > 1 ? args[1] : "http://127.0.0.1:30507/";
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };

            using (new StubServer(agentHostUrl, AgentHostStandIn.HandleAsync))
            using (new StubServer(vendorUrl, VendorImagesStandIn.HandleAsync))
            {
                Console.WriteLine($"AgentHost stand-in on {agentHostUrl}, vendor images stand-in on {vendorUrl}; Ctrl+C stops them.");
                stop.Wait();
            }
        }
    }

    /// <summary>A small HttpListener server: each request goes to the handler on a task of its own.</summary>
    public sealed class StubServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public StubServer(string prefix, Func<HttpListenerContext, Task> handler)
        {
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await _listener.GetContextAsync().ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                        return; // the listener was closed
                    }

                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            context.Response.KeepAlive = false; // a stopped and restarted stand-in leaves no stale connection
                            await handler(context).ConfigureAwait(false);
                            context.Response.Close();
                        }
                        catch (Exception ex)
                        {
                            Console.Error.WriteLine($"{context.Request.Url}: {ex.Message}");
                            context.Response.Abort();
                        }
                    });
                }
            });
        }

        public void Dispose() => _listener.Close();
    }
}
