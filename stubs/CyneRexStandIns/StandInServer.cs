// STAND-IN host for the outside services part 003 talks to: one HttpListener on 127.0.0.1 that
// hands each request to the stand-in owning its path. POST /control/fail?path=/2/&count=3 makes the
// next three requests to that path answer 503, so a client's failure paths can be run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace CyneRexStandIns;

public sealed class StandInServer : IDisposable
{
    private readonly HttpListener listener = new HttpListener();

    private readonly Dictionary<string, int> failures = new Dictionary<string, int>();

    private readonly TextWriter log;

    public StandInServer(int port, TextWriter log)
    {
        this.log = log;
        BaseAddress = "http://127.0.0.1:" + port + "/";
        listener.Prefixes.Add(BaseAddress);
        Amplitude = new AmplitudeStandIn(log);
        Identity = new IdentityProviderStandIn(log);
        Collector = new OtlpCollectorStandIn(log);
    }

    public string BaseAddress { get; }

    public AmplitudeStandIn Amplitude { get; }

    public IdentityProviderStandIn Identity { get; }

    public OtlpCollectorStandIn Collector { get; }

    public void Start()
    {
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void FailNext(string path, int count)
    {
        lock (failures)
        {
            failures[path] = count;
        }
    }

    private void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception)
            {
                return; // closed
            }
            ThreadPool.QueueUserWorkItem(_ => Handle(context));
        }
    }

    private void Handle(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        string path = request.Url.AbsolutePath;
        try
        {
            if (path == "/control/fail")
            {
                // A missing path or count throws here and so answers 400.
                FailNext(request.QueryString["path"], int.Parse(request.QueryString["count"]));
                Answer(context, 200, "text/plain", Encoding.UTF8.GetBytes("ok"));
            }
            else if (TakeFailure(path))
            {
                log.WriteLine("[stand-in] {0}: told to fail, answering 503", path);
                Answer(context, 503, "text/plain", Encoding.UTF8.GetBytes("unavailable"));
            }
            else if (path == "/2/" || path == "/2/httpapi")
            {
                Amplitude.Handle(context);
            }
            else if (path == "/connect/token")
            {
                Identity.Handle(context);
            }
            else if (path == "/v1/metrics")
            {
                Collector.Handle(context);
            }
            else
            {
                Answer(context, 404, "text/plain", Encoding.UTF8.GetBytes("no stand-in at " + path));
            }
        }
        catch (Exception ex)
        {
            log.WriteLine("[stand-in] {0}: {1}", path, ex.Message);
            Answer(context, 400, "text/plain", Encoding.UTF8.GetBytes(ex.Message));
        }
    }

    private bool TakeFailure(string path)
    {
        lock (failures)
        {
            if (!failures.TryGetValue(path, out int left) || left == 0)
            {
                return false;
            }
            failures[path] = left - 1;
            return true;
        }
    }

    internal static byte[] ReadBody(HttpListenerRequest request)
    {
        using (var buffer = new MemoryStream())
        {
            request.InputStream.CopyTo(buffer);
            return buffer.ToArray();
        }
    }

    internal static void Answer(HttpListenerContext context, int status, string contentType, byte[] body)
    {
        context.Response.StatusCode = status;
        context.Response.ContentType = contentType;
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }

    public void Dispose()
    {
        listener.Close();
    }
}
