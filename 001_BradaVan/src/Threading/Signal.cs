namespace BradaVan.Threading;

using System;
using System.Threading;

/// <summary>
/// Binary semaphore
/// </summary>
public class Signal : IDisposable
{
	/// <summary>
	/// A manual-reset event stays set once set, releasing every waiter until State is set to false.
	/// </summary>
	private readonly ManualResetEventSlim handle;

	/// <summary>
	/// Get or sets the current state
	/// </summary>
	public bool State {
		get => handle.IsSet;
		set {
			if (value)
				handle.Set();
			else
				handle.Reset();
		}
	}

	/// <summary>
	/// Creates a new signal with an initial state of false (not signaled)
	/// </summary>
	public Signal() : this(false)
	{
	}

	/// <summary>
	/// Creates a new signal with an initial state
	/// </summary>
	/// <param name="initialState">Initial state</param>
	public Signal(bool initialState) =>
		handle = new(
			initialState: initialState
		);

	/// <summary>
	/// Waits for a signal
	/// </summary>
	public void Wait(CancellationToken token) =>
		Wait(
			millisecondsTimeout: -1,
			token: token
		);

	/// <summary>
	/// Waits for a signal
	/// </summary>
	/// <param name="timeout">Timeout</param>
	public void Wait(TimeSpan timeout) =>
		Wait(
			millisecondsTimeout: (int)timeout.TotalMilliseconds,
			token: CancellationToken.None
		);

	/// <summary>
	/// Waits for a signal
	/// </summary>
	/// <param name="timeout">Timeout</param>
	/// <param name="token">Cancellation token</param>
	public void Wait(
		TimeSpan timeout,
		CancellationToken token
	) =>
		Wait(
			millisecondsTimeout: (int)timeout.TotalMilliseconds,
			token: token
		);

	/// <summary>
	/// Waits for a signal
	/// </summary>
	/// <param name="millisecondsTimeout">Timeout in milliseconds</param>
	public void Wait(
		int millisecondsTimeout = -1
	) => Wait(
			millisecondsTimeout: millisecondsTimeout,
			token: CancellationToken.None
		);

	/// <summary>
	/// Waits for a signal
	/// </summary>
	/// <param name="millisecondsTimeout">Timeout in milliseconds</param>
	/// <param name="token">Cancellation token</param>
	public void Wait(
		int millisecondsTimeout,
		CancellationToken token
	)
	{
		// The bool result of the wait is dropped, so a timeout and a signal both just return.
		// Waiting on a disposed handle also returns quietly. Cancellation still throws
		// OperationCanceledException.
		try
		{
			// A timeout of -1 waits without limit. TimeSpan overloads truncate to whole
			// milliseconds, so 1.9 ms waits 1 ms.
			handle.Wait(
				millisecondsTimeout: millisecondsTimeout,
				cancellationToken: token
			);
		}

		catch (ObjectDisposedException)
		{
		}
	}

	/// <summary>
	/// Releases all resources
	/// </summary>
	public void Dispose()
	{
		handle.Dispose();

		GC.SuppressFinalize(
			obj: this
		);
	}
}
