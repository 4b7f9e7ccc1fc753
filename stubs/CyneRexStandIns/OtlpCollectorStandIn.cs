// STAND-IN for an OTLP/HTTP metrics collector (not a real one): takes protobuf POSTs on
// /v1/metrics, decodes the metric names and their sum or gauge values, keeps and prints them with
// the Authorization header it saw.
using System.Collections.Generic;
using System.IO;
using System.Net;
using Google.Protobuf;

namespace CyneRexStandIns;

public sealed class OtlpCollectorStandIn
{
    private readonly TextWriter log;

    private readonly List<(string Name, double Value, string Authorization)> points = new List<(string, double, string)>();

    public OtlpCollectorStandIn(TextWriter log)
    {
        this.log = log;
    }

    /// <summary>Every data point taken so far: metric name, value, and the export's Authorization header.</summary>
    public (string Name, double Value, string Authorization)[] Points
    {
        get { lock (points) { return points.ToArray(); } }
    }

    internal void Handle(HttpListenerContext context)
    {
        string authorization = context.Request.Headers["Authorization"];
        byte[] body = StandInServer.ReadBody(context.Request);
        // ExportMetricsServiceRequest.resource_metrics(1) > ResourceMetrics.scope_metrics(2) > ScopeMetrics.metrics(2)
        foreach (ByteString resource in Fields(body, 1))
        foreach (ByteString scope in Fields(resource.ToByteArray(), 2))
        foreach (ByteString metric in Fields(scope.ToByteArray(), 2))
        {
            ReadMetric(metric.ToByteArray(), authorization);
        }
        StandInServer.Answer(context, 200, "application/x-protobuf", new byte[0]);
    }

    private void ReadMetric(byte[] metric, string authorization)
    {
        string name = null;
        var input = new CodedInputStream(metric);
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            int field = WireFormat.GetTagFieldNumber(tag);
            if (field == 1)
            {
                name = input.ReadString();
            }
            else if (field == 5 || field == 7)
            {
                // Gauge(5) or Sum(7): data_points(1) are NumberDataPoints
                foreach (ByteString point in Fields(input.ReadBytes().ToByteArray(), 1))
                {
                    double value = ReadValue(point.ToByteArray());
                    lock (points)
                    {
                        points.Add((name, value, authorization));
                    }
                    log.WriteLine("[otlp] {0} = {1} (Authorization: {2})", name, value, authorization ?? "none");
                }
            }
            else
            {
                input.SkipLastField();
            }
        }
    }

    /// <summary>NumberDataPoint: as_double(4) or as_int(6).</summary>
    private static double ReadValue(byte[] point)
    {
        var input = new CodedInputStream(point);
        uint tag;
        double value = 0;
        while ((tag = input.ReadTag()) != 0)
        {
            switch (WireFormat.GetTagFieldNumber(tag))
            {
                case 4: value = input.ReadDouble(); break;
                case 6: value = input.ReadSFixed64(); break;
                default: input.SkipLastField(); break;
            }
        }
        return value;
    }

    /// <summary>The length-delimited values of one field of a message.</summary>
    private static IEnumerable<ByteString> Fields(byte[] message, int number)
    {
        var input = new CodedInputStream(message);
        var found = new List<ByteString>();
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            if (WireFormat.GetTagFieldNumber(tag) == number)
            {
                found.Add(input.ReadBytes());
            }
            else
            {
                input.SkipLastField();
            }
        }
        return found;
    }
}
