/*
 * Declares running work as tasks or on dedicated threads, with overloads that pass a cancellation
 * token to the work.
 */
namespace BradaVan.Threading.Tasks;

public interface ITaskRunner {
    Task Run(Action action);
    Task Run(Action<CancellationToken> action);
    Task<T> Run<T>(Func<T> func);
    Task<T> Run<T>(Func<CancellationToken, T> func);

    Thread StartThread(Action action);
    Thread StartThread(Action<CancellationToken> action);
}
