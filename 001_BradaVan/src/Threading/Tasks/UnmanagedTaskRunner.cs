/*
 * Task runner that starts work either through NewTask.Run or on a new Thread, using one fixed
 * CancellationToken. Actions that accept a token receive it. The task overloads also hand the
 * token to NewTask.Run, while the thread overloads never check it themselves. The cancellable
 * thread variant swallows OperationCanceledException, so a canceled action ends its thread
 * quietly.
 */
using System;
using System.Threading;

namespace BradaVan.Threading.Tasks
{
    public class UnmanagedTaskRunner : ITaskRunner
    {
        private readonly CancellationToken token;

        public UnmanagedTaskRunner(CancellationToken token)
        {
            this.token = token;
        }

        public System.Threading.Tasks.Task Run(Action action)
        {
            return NewTask.Run(action, token);
        }

        public System.Threading.Tasks.Task Run(Action<CancellationToken> action)
        {
            return NewTask.Run(() =>
            {
                action.Invoke(token);
            }, token);
        }

        public System.Threading.Tasks.Task<T> Run<T>(Func<T> func)
        {
            return NewTask.Run(func, token);
        }

        public System.Threading.Tasks.Task<T> Run<T>(Func<CancellationToken, T> func)
        {
            return NewTask.Run(() =>
            {
                return func.Invoke(token);
            }, token);
        }

        public Thread StartThread(Action start)
        {
            // New threads are foreground by default, so a running one can keep the process alive.
            Thread t = new Thread(() => start.Invoke());
            t.Start();
            return t;
        }

        public Thread StartThread(Action<CancellationToken> action)
        {
            Thread t = new Thread(GetCancellableAction(action));
            t.Start();
            return t;
        }

        /// <summary>
        /// Wraps the action so an OperationCanceledException thrown on the thread does not go
        /// unhandled. Any other exception still escapes and goes unhandled on that thread.
        /// </summary>
        private ThreadStart GetCancellableAction(Action<CancellationToken> action)
        {
            return () =>
            {
                try
                {
                    action.Invoke(token);
                }
                catch (OperationCanceledException)
                {
                    // Just ignore
                }
            };
        }

        /// <summary>
        /// Lets a CancellationToken be passed wherever an UnmanagedTaskRunner is expected.
        /// </summary>
        public static implicit operator UnmanagedTaskRunner(CancellationToken token)
        {
            return new UnmanagedTaskRunner(token);
        }
    }
}
