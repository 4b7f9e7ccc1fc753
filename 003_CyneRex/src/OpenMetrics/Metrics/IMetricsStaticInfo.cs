/*
 * Exposes the user identifier attached to metrics, read-only.
 */
namespace OpenMetrics.Metrics;

public interface IMetricsStaticInfo
{
	string UserId { get; }
}
