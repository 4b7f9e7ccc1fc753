/*
 * Exposes read-only user, product, app-version, platform, OS and language strings, with no members
 * that change them.
 */
namespace CyneRex.OpenMetrics.Amplitude;

public interface IAmplitudeStaticInfo
{
	string UserId { get; }

	string ProductId { get; }

	string ProductName { get; }

	string ProductLocale { get; }

	string AppVersion { get; }

	string Platform { get; }

	string OsName { get; }

	string OsVersion { get; }

	string Language { get; }
}
