/*
 * Holds the static hardware meter and its single long counter; providers subscribe through the
 * meter's name.
 */
using System.Diagnostics.Metrics;

namespace OpenMetrics.Meters;

public static class DiagnosticsHardwareMetrics
{
	public const string ServiceName = "Hardware";

	public static readonly Meter Meter = new Meter("Diagnostics.Hardware");

	public static readonly Counter<long> HardwareInfo = Meter.CreateCounter<long>("hardware.info");
}
