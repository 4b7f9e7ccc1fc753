/*
 * Reads UserId from the registry once, in the constructor; if that lookup returns false, UserId
 * stays null.
 */
namespace OpenMetrics.Metrics;

public class MetricsStaticInfo
	: IMetricsStaticInfo
{
	private readonly string userId;

	public MetricsStaticInfo()
	{
		if (InstGlobal.UserAuthInfo.GetAuthInfoFromRegistry("UserId", out var id, out var _))
			userId = id;
	}

	public string UserId => userId;
}
