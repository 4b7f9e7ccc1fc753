/*
 * Names the tracked UI, project and diagnostic events; values are implicit, so reordering changes
 * their underlying integers.
 */
namespace Diagnostic.DataCollectors;

public enum MetricEvent
{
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
	ExecuteAction,
	HardwareInfo,
	DeviceInfo,
	HealthCheck,
	ThreadInfo
}
