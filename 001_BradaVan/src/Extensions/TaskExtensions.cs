/*
 * Adds Then continuations to tasks and a cancellation check to tokens. Each continuation runs
 * whatever the outcome of the task; for a Task<T> that faulted or was canceled, reading Result
 * inside it throws, so the returned task faults.
 */
namespace BradaVan.Extensions;

public static class TaskExtensions {
    public static Task Then(this Task task, Action action) {
        return task.ContinueWith(_ => action());
    }

    public static Task Then<T>(this Task<T> task, Action<T> action) {
        return task.ContinueWith(t => action(t.Result));
    }

    public static Task<R> Then<R>(this Task task, Func<R> func) {
        return task.ContinueWith(_ => func());
    }

    public static Task<R> Then<T, R>(this Task<T> task, Func<T, R> func) {
        return task.ContinueWith(t => func(t.Result));
    }
}

public static class CancellationTokenExtensions {
    public static void EnsureNotCanceled(this CancellationToken token) => token.ThrowIfCancellationRequested();
}
