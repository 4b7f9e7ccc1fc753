/*
 * An IClock implementation that returns the system's current UTC time.
 */
using System;

internal sealed class UtcClock : IClock
{
	public DateTimeOffset GetUtcNow()
	{
		return DateTimeOffset.UtcNow;
	}
}
