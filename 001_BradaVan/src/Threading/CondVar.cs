namespace BradaVan.Threading;

using System;
using System.Threading;

/// <summary>
/// Conditional variable
/// </summary>
public class CondVar
{
	/// <summary>
	/// Signals a condvar
	/// </summary>
	public void Signal() =>
		Monitor.Pulse(
			obj: this
		);

	/// <summary>
	/// Signals a condvar
	/// </summary>
	public void Broadcast() =>
		Monitor.PulseAll(
			obj: this
		);

	/// <summary>
	/// Waits until the condvar is signaled
	/// </summary>
	public void Wait() =>
		Monitor.Wait(
			obj: this
		);

	/// <summary>
	/// Waits until the condvar is signaled
	/// </summary>
	/// <param name="timeout">Timeout</param>
	public void Wait(TimeSpan timeout) =>
		Monitor.Wait(
			obj: this,
			timeout: timeout
		);
}
