namespace BradaVan;

/// <summary>
/// A subscription to an observable value; disposing it unsubscribes the observer.
/// </summary>
public class ObserverReference<T> : IDisposable
{
	private readonly IObservableValue<T> observable;

	public IObserver<T> Observer { get; }

	public ObserverReference(IObservableValue<T> observable, IObserver<T> observer)
	{
		this.observable = observable;
		Observer = observer;
	}

	public void Dispose()
	{
		observable.Unsubscribe(this);
		GC.SuppressFinalize(this);
	}
}
