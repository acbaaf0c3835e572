/*
 * Wraps Task.Run so that any exception other than cancellation thrown by the delegate is written
 * to the error log and then rethrown, leaving the returned task faulted as usual. Each public
 * overload passes its delegate through GetSafeAction or GetSafeFunc, which put a try/catch around
 * it; the overloads taking a token-accepting delegate close over the token so the same value
 * reaches both the delegate and Task.Run.
 */
using BradaVan.Extensions;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace BradaVan.Threading.Tasks
{
    /// <summary>
    /// Provides a replacement for <see cref="Task"/> methods.
    /// </summary>
    public static class NewTask
    {
        /// <inheritdoc cref="Task.Run(Action)"/>
        public static Task Run(Action action)
        {
            return Task.Run(GetSafeAction(action));
        }

        /// <inheritdoc cref="Task.Run(Action, CancellationToken)"/>
        public static Task Run(Action action, CancellationToken token)
        {
            // Giving the token to Task.Run as well means a token already canceled before the start
            // keeps the delegate from running.
            return Task.Run(GetSafeAction(action), token);
        }

        /// <inheritdoc cref="Task.Run(Action, CancellationToken)"/>
        /// <remarks>The <paramref name="token"/> must be the same as the token passed to the action.</remarks>
        public static Task Run(Action<CancellationToken> action, CancellationToken token)
        {
            Action<CancellationToken> safeAction = GetSafeAction(action);
            // The wrapped delegate is called with the same token that Task.Run observes, so a
            // cancellation it throws for that token ends the task as canceled.
            return Task.Run(() => safeAction.Invoke(token), token);
        }

        /// <inheritdoc cref="Task.Run(Func{TResult})"/>
        public static Task<T> Run<T>(Func<T> func)
        {
            return Task.Run(GetSafeFunc(func));
        }

        /// <inheritdoc cref="Task.Run(Func{TResult}, CancellationToken)"/>
        public static Task<T> Run<T>(Func<T> func, CancellationToken token)
        {
            return Task.Run(GetSafeFunc(func), token);
        }

        /// <inheritdoc cref="Task.Run(Func{TResult}, CancellationToken)"/>
        /// <remarks>The <paramref name="token"/> must be the same as the token passed to the function.</remarks>
        public static Task<T> Run<T>(Func<CancellationToken, T> func, CancellationToken token)
        {
            Func<CancellationToken, T> safeFunc = GetSafeFunc(func);
            return Task.Run(() => safeFunc.Invoke(token), token);
        }

        private static void HandleException(Exception e)
        {
            // The null-conditional call keeps a null exception from failing the logging itself.
            Log.Error("Exception in Task:\n" + e?.ToString());
        }

        private static Action GetSafeAction(Action action)
        {
            return () =>
            {
                try
                {
                    action.Invoke();
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is passed on unlogged; because the stack is kept by the bare
                    // throw, Task.Run can match the token and mark the task canceled rather than
                    // faulted.
                    throw;
                }
                catch (Exception e)
                {
                    HandleException(e);
                    // The bare throw keeps the original stack trace after logging, so callers
                    // awaiting the task see the same exception.
                    throw;
                }
            };
        }

        private static Action<CancellationToken> GetSafeAction(Action<CancellationToken> action)
        {
            return (CancellationToken token) =>
            {
                try
                {
                    action.Invoke(token);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    HandleException(e);
                    throw;
                }
            };
        }

        private static Func<T> GetSafeFunc<T>(Func<T> func)
        {
            return () =>
            {
                try
                {
                    // The result passes straight through; only the failure path differs from
                    // calling the function directly.
                    return func.Invoke();
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    HandleException(e);
                    throw;
                }
            };
        }

        private static Func<CancellationToken, T> GetSafeFunc<T>(Func<CancellationToken, T> func)
        {
            return (CancellationToken token) =>
            {
                try
                {
                    // Same wrapping as the token-free function overload, with the token forwarded
                    // to the wrapped function unchanged.
                    return func.Invoke(token);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    HandleException(e);
                    throw;
                }
            };
        }
    }
}
