using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BradaVan.Threading.Tasks
{
    /// <summary>
    /// Represents a task manager that handles tasks.
    /// </summary>
    public class TaskManager : ITaskRunner, IDisposable
    {
        /// <summary>
        /// One token is shared by every task and thread this manager starts, so a single cancel
        /// stops them all.
        /// </summary>
        private readonly CancellationTokenSource source = new();
        private readonly List<Task> tasks = new();
        private readonly List<Thread> threads = new();
        private readonly object tasksLock = new();
        private readonly TaskManager? parent;
        private bool disposed = false;

        /// <summary>
        /// Gets a value indicating whether there are any ongoing or pending tasks or threads.
        /// </summary>
        public bool HasAnyTask
        {
            get
            {
                lock (tasksLock)
                {
                    return tasks.Count > 0 || threads.Count > 0;
                }
            }
        }

        /// <summary>
        /// Gets a signal that is set when the manager is disposed.
        /// </summary>
        public Signal Disposed { get; set; } = new();

        /// <summary>
        /// Occurs when a task is about to start executing.
        /// </summary>
        public event Action<TaskElement>? TaskStarting;

        /// <summary>
        /// Occurs when a task has ran completely or cancelled.
        /// </summary>
        public event Action<TaskElement>? TaskCompleted;

        /// <summary>
        /// Occurs when the tasks are cancelled.
        /// </summary>
        public event Action? TasksCanceled;

        /// <summary>
        /// Occurs when there are no more tasks or threads to run (the manager is idle).
        /// </summary>
        public event Action? TasksCompleted;

        /// <summary>
        /// Occurs when the manager is being disposed.
        /// </summary>
        public event Action? Disposing;

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskManager"/> class.
        /// </summary>
        public TaskManager()
        {
            TasksCompleted += OnTasksCompleted;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskManager"/> class with its parent manager.
        /// </summary>
        /// <param name="parent">The parent manager. Used if the manager has to be shut down earlier than
        /// the parent manager.</param>
        public TaskManager(TaskManager parent) : this()
        {
            this.parent = parent;
            // Disposing the parent also disposes this manager.
            this.parent.Disposing += Dispose;
        }

        /// <summary>
        /// Queues the specified task element to run.
        /// </summary>
        /// <param name="task">The task element to queue.</param>
        /// <returns>A task that represents the started task.</returns>
        public Task Run(TaskElement task)
        {
            lock (tasksLock)
            {
                if (!disposed)
                {
                    // The element's own token is replaced by the manager's token, so cancellation
                    // only comes through the manager.
                    task.Token = source.Token;

                    // Raised under the lock and before the task starts, so progress totals are set
                    // before any work reports progress.
                    TaskStarting?.Invoke(task);

                    Task resultingTask = task.Run();
                    // The continuation can run before the task is added to the list below; it then
                    // waits on the lock, so the task is added before it is removed.
                    resultingTask.ContinueWith(_ => OnTaskCompleted(task, resultingTask));

                    tasks.Add(resultingTask);
                    return resultingTask;
                }
                throw new ObjectDisposedException("TaskManager");
            }
        }

        /// <inheritdoc cref="Run(TaskElement)"/>
        public Task<T> Run<T>(TaskElement<T> task)
        {
            lock (tasksLock)
            {
                if (!disposed)
                {
                    task.Token = source.Token;

                    TaskStarting?.Invoke(task);

                    Task<T> resultingTask = task.Run();
                    resultingTask.ContinueWith(_ => OnTaskCompleted(task, resultingTask));

                    tasks.Add(resultingTask);
                    return resultingTask;
                }
                throw new ObjectDisposedException("TaskManager");
            }
        }

        /// <summary>
        /// Queues the specified task action to run.
        /// </summary>
        /// <param name="action">The action to run.</param>
        /// <returns>A task that represents the started task.</returns>
        public Task Run(Action action)
        {
            return Run(new ActionTask(_ => action()));
        }

        /// <summary>
        /// Queues the specified task action to run.
        /// </summary>
        /// <param name="action">The action to run. The parameter passed is the internal operation
        /// cancellation token.</param>
        /// <returns>A task that represents the started task.</returns>
        public Task Run(Action<CancellationToken> action)
        {
            return Run(new ActionTask(action));
        }

        /// <summary>
        /// Queues the specified task function to run.
        /// </summary>
        /// <param name="func">The function to run.</param>
        /// <returns>A task that represents the started task.</returns>
        public Task<T> Run<T>(Func<T> func)
        {
            return Run(new FuncTask<T>(_ => func()));
        }

        /// <summary>
        /// Queues the specified task function to run.
        /// </summary>
        /// <param name="func">The function to run. The parameter passed is the internal operation
        /// cancellation token.</param>
        /// <returns>A task that represents the started task.</returns>
        public Task<T> Run<T>(Func<CancellationToken, T> func)
        {
            return Run(new FuncTask<T>(func));
        }

        /// <summary>
        /// Adds an already running task to the current manager.
        /// </summary>
        /// <param name="task">The task to add.</param>
        public void Add(Task task)
        {
            lock (tasksLock)
            {
                // Tasks added this way are not elements, so no TaskCompleted event is raised for
                // them.
                task.ContinueWith(_ => OnTaskCompleted(null, task));
                tasks.Add(task);
            }
        }

        /// <summary>
        /// Starts a new thread with the specified action.
        /// </summary>
        /// <param name="action">The action to run.</param>
        /// <returns>The started thread.</returns>
        public Thread StartThread(Action action)
        {
            return StartThread(_ => action());
        }

        /// <summary>
        /// Starts a new thread with the specified action.
        /// </summary>
        /// <param name="action">The action to run. The parameter passed is the internal thread
        /// cancellation token.</param>
        /// <returns>The started thread.</returns>
        public Thread StartThread(Action<CancellationToken> action)
        {
            lock (tasksLock)
            {
                // As in Run, a disposed manager starts nothing: its token source is gone.
                if (disposed)
                    throw new ObjectDisposedException("TaskManager");
                // Threads are tracked like tasks, so the manager only becomes idle when both lists
                // are empty.
                Thread thread = new(GetThreadStart(action));
                threads.Add(thread);
                thread.Start();
                return thread;
            }
        }

        private void OnTaskCompleted(TaskElement? task, Task resultingTask)
        {
            lock (tasksLock)
            {
                if (task is not null)
                    TaskCompleted?.Invoke(task);

                tasks.Remove(resultingTask);

                // TasksCompleted is raised each time the last running task or thread ends, not
                // only once.
                if (tasks.Count == 0 && threads.Count == 0)
                    TasksCompleted?.Invoke();
            }
        }

        private void OnThreadCompleted(Thread thread)
        {
            lock (tasksLock)
            {
                threads.Remove(thread);

                if (tasks.Count == 0 && threads.Count == 0)
                    TasksCompleted?.Invoke();
            }
        }

        private void OnTasksCompleted()
        {
            // A manager disposed while work was running finishes disposing only once the last task
            // or thread ends.
            if (disposed)
                FinishDispose();
        }

        /// <summary>
        /// Releases all resources used by the <see cref="TaskManager"/> class.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                Disposing?.Invoke();
                lock (tasksLock)
                {
                    // The flag is set under the lock, so new Run calls fail from here on, and a task
                    // that ends meanwhile cannot finish the disposal before this does.
                    disposed = true;
                    if (tasks.Count > 0 || threads.Count > 0)
                    {
                        // Monitors are told before the token is cancelled, so the cancel state is
                        // shown before tasks end.
                        TasksCanceled?.Invoke();
                        source.Cancel();
                    }
                    else
                    {
                        // With nothing running, disposal finishes at once.
                        FinishDispose();
                    }
                }
            }
            GC.SuppressFinalize(this);
        }

        private void FinishDispose()
        {
            source.Dispose();
            // Sets the signal so waiting code is released once disposal is complete.
            Disposed.State = true;
            Disposed.Dispose();
            if (parent is not null)
                parent.Disposing -= Dispose;
        }

        private ThreadStart GetThreadStart(Action<CancellationToken> action)
        {
            return () =>
            {
                try
                {
                    action.Invoke(source.Token);
                }
                catch (OperationCanceledException)
                {
                }
                lock (tasksLock)
                {
                    OnThreadCompleted(Thread.CurrentThread);
                }
            };
        }
    }
}
