/*
 * Contract for asynchronously getting an access token as a string.
 */
using System.Threading.Tasks;

namespace CyneRex.OpenMetrics.Autorization;

public interface ITokenGenerator
{
	Task<string> GetToken();
}
