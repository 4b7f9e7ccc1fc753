/*
 * Chains two disposables into one that disposes second and then first, skipping either one when it
 * is null.
 */
using System;

internal static class DisposableCombiner
{
	public static IDisposable Combine(this IDisposable first, IDisposable second)
	{
		return new CombinedDisposable(first, second);
	}

	private sealed class CombinedDisposable : IDisposable
	{
		private readonly IDisposable first;

		private readonly IDisposable second;

		public CombinedDisposable(IDisposable first, IDisposable second)
		{
			this.first = first;
			this.second = second;
		}

		public void Dispose()
		{
			// Reverse order releases the later-added resource before the earlier one.
			second?.Dispose();
			first?.Dispose();
		}
	}
}
