/*
 * Holds one value and pushes each change to its subscribed observers. Subscribe, Unsubscribe and
 * every notification share observerLock, so the observer list changes only under that lock. Each
 * new subscriber gets the current value at once. Subclasses set Value, raise errors or completion,
 * and can react when the observer list becomes empty or non-empty.
 */
using System;
using System.Collections.Generic;

namespace BradaVan;

public class ObservableValue<T> : IObservableValue<T>
{
	private T value;

	/// <summary>
	/// Holds one wrapper per subscription, which Subscribe returns and Unsubscribe removes.
	/// Subscribing the same observer twice adds two entries.
	/// </summary>
	private readonly List<ObserverReference<T>> observers;

	protected readonly object observerLock = new object();

	protected T Value
	{
		get
		{
			return value;
		}
		set
		{
			// Observers are notified only when the value changes per object.Equals, under
			// observerLock so that no subscription changes the list meanwhile.
			lock (observerLock)
			{
				if (!object.Equals(this.value, value))
				{
					this.value = value;
					foreach (ObserverReference<T> observer in observers)
					{
						observer.Observer.OnNext(value);
					}
				}
			}
		}
	}

	/// <summary>
	/// Read without taking the lock.
	/// </summary>
	public bool HasObservers => observers.Count > 0;

	public ObservableValue(T value)
	{
		this.value = value;
		observers = new List<ObserverReference<T>>();
	}

	public IDisposable Subscribe(IObserver<T> observer)
	{
		lock (observerLock)
		{
			bool hasObservers = HasObservers;
			ObserverReference<T> observerReference = new ObserverReference<T>(this, observer);
			observers.Add(observerReference);
			// Fires only when the count goes from zero to one.
			if (HasObservers != hasObservers)
			{
				OnHasObserversChanged();
			}
			// Sends the current value right away, even when it is the default, so a new observer
			// never waits for a change.
			observer.OnNext(Value);
			return observerReference;
		}
	}

	public void Unsubscribe(ObserverReference<T> observer)
	{
		lock (observerLock)
		{
			bool hasObservers = HasObservers;
			observers.Remove(observer);
			// Fires only when the last observer is removed.
			if (HasObservers != hasObservers)
			{
				OnHasObserversChanged();
			}
		}
	}

	protected void NotifyError(Exception exception)
	{
		lock (observerLock)
		{
			foreach (ObserverReference<T> observer in observers)
			{
				observer.Observer.OnError(exception);
			}
		}
	}

	protected void NotifyCompleted()
	{
		lock (observerLock)
		{
			foreach (ObserverReference<T> observer in observers)
			{
				observer.Observer.OnCompleted();
			}
		}
	}

	/// <summary>
	/// Runs while observerLock is held, so overrides execute inside the lock.
	/// </summary>
	protected virtual void OnHasObserversChanged()
	{
	}
}
