/*
 * Contract for sending one named event together with its property map.
 */
using System.Collections.Generic;

namespace CyneRex.OpenMetrics.Amplitude;

public interface IAmplitudeProducer
{
	void SendMessage(string eventType, IReadOnlyDictionary<string, object> eventProperties);
}
