using System;
using System.Configuration;
using System.Threading;

using Microsoft.Owin.Hosting;

namespace CyneRex.AI.Chat.Api
{
    /// <summary>
    /// Self-hosts the service on the URL of the setting "ServiceUrl" until Ctrl+C.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var url = ConfigurationManager.AppSettings["ServiceUrl"];
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };

            using (WebApp.Start<Startup>(url))
            {
                Console.WriteLine($"AI chat API listening on {url}; Ctrl+C stops it.");
                stop.Wait();
            }
        }
    }
}
