// STAND-IN for hidgen.exe, the hardware-id tool the installer runs before it asks for a licence.
// It writes a description of this computer, read from the machine, into the file it is given.
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: hidgen <output file>");
            return 2;
        }
        var addresses = NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .Select(n => n.GetPhysicalAddress().ToString())
            .Where(a => a.Length > 0)
            .OrderBy(a => a);
        File.WriteAllLines(args[0], new[]
        {
            "Machine=" + Environment.MachineName,
            "OS=" + Environment.OSVersion,
            "Processors=" + Environment.ProcessorCount,
            "Is64Bit=" + Environment.Is64BitOperatingSystem,
            "Network=" + string.Join(",", addresses)
        });
        return 0;
    }
}
