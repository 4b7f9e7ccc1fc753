/*
 * Shares names with MetricEvent but puts HardwareInfo first and lacks three members, so the
 * integer values differ.
 */
namespace OpenMetrics.Metrics;

public enum MetricEventOtlp
{
	HardwareInfo,
	CreateComponent,
	AddActionFromMenu,
	RecordAction,
	OpenTool,
	BrowserToolClick,
	OpenBlock,
	OpenProject,
	DebugProject,
	SelectActionOption,
	OpenSettingsPage,
	KeepAlive,
	OpenTaskSettings,
	StartDebugProject,
	ExecuteAction
}
