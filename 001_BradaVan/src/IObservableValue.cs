/*
 * Declares an observable that can also drop a subscriber by its ObserverReference.
 */
namespace BradaVan;


public interface IObservableValue<T> : IObservable<T> {
    void Unsubscribe(ObserverReference<T> observer);
}
