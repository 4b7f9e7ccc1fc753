/*
 * Defines one static meter for software usage with seven long counters, one for each tracked
 * action, tool or settings-page event.
 */
using System.Diagnostics.Metrics;

namespace OpenMetrics.Meters;

public static class DiagnosticsSoftwareMetrics
{
	public const string ServiceName = "Software";

	/// <summary>
	/// All counters below are created from this meter, so a provider that subscribes to its name
	/// receives every one of them.
	/// </summary>
	public static readonly Meter Meter = new Meter("Diagnostics.Software");

	public static readonly Counter<long> SelectAction = Meter.CreateCounter<long>("action.select");

	public static readonly Counter<long> RecordAction = Meter.CreateCounter<long>("action.record");

	public static readonly Counter<long> AddAction = Meter.CreateCounter<long>("action.add");

	public static readonly Counter<long> Tool = Meter.CreateCounter<long>("tool");

	public static readonly Counter<long> BrowserTool = Meter.CreateCounter<long>("tool.browser");

	public static readonly Counter<long> SettingsPage = Meter.CreateCounter<long>("settings.page");

	public static readonly Counter<long> ExecuteAction = Meter.CreateCounter<long>("action.execute");
}
