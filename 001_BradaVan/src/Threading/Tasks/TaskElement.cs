using BradaVan.Extensions;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace BradaVan.Threading.Tasks
{
    /// <summary>
    /// An task element that will be ran by a <see cref="TaskManager"/>.
    /// </summary>
    public abstract class TaskElement
    {
        private ProgressManager? progressManager;
        private long currentProgress;
        private long totalProgress;

        /// <summary>
        /// When implemented by a derived class, performs the operation
        /// of the task element on the current thread.
        /// </summary>
        public abstract void Perform();

        /// <summary>
        /// Gets or sets the task element cancellation token.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected internal CancellationToken Token { get; internal set; }

        /// <summary>
        /// Gets whether the cancellation of the task has been requested or not.
        /// </summary>
        protected bool IsCancellationRequested => Token.IsCancellationRequested;

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskElement"/> class
        /// with the default cancellation token <see cref="CancellationToken.None"/>.
        /// </summary>
        public TaskElement() : this(CancellationToken.None) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskElement"/> class
        /// with the specified cancellation token.
        /// </summary>
        /// <param name="token"><see cref="CancellationToken"/> to observe.</param>
        public TaskElement(CancellationToken token)
        {
            Token = token;
        }

        /// <summary>
        /// Initializes the progress tracking.
        /// </summary>
        /// <param name="manager">The progress manager used to track progress.</param>
        internal virtual long InitProgress(ProgressManager manager)
        {
            progressManager = manager;
            currentProgress = 0;
            // The total is computed when the task is started by a manager, not when it is built.
            totalProgress = CalculateTotalProgress();
            return totalProgress;
        }

        internal void FinalizeProgress()
        {
            if (progressManager is not null)
                Progress(totalProgress - currentProgress);
        }

        /// <summary>
        /// Creates a task that will run the current task element.
        /// </summary>
        /// <returns>The started task.</returns>
        public Task Run()
        {
            return NewTask.Run(Perform, Token);
        }

        /// <summary>
        /// Returns the value of the total progress of this task.
        /// </summary>
        /// <returns>The value of the total progress of this task.</returns>
        protected virtual long CalculateTotalProgress()
        {
            return 0;
        }

        /// <summary>
        /// Increases the progress of this task by the specified value.
        /// </summary>
        /// <param name="value">The value by which to increase the progress.</param>
        protected void Progress(long value = 1)
        {
            if (progressManager is not null)
            {
                // Each report is kept within 0 and what is left, so a task can never push the
                // manager past its own share.
                value = Math.Clamp(value, 0, totalProgress - currentProgress);
                currentProgress += value;
                progressManager.Progress += value;
            }
        }

        /// <summary>
        /// Sends the specified message to all <see cref="ProgressManager"/> objects registered.
        /// </summary>
        /// <param name="message">The message to send.</param>
        protected void SendMessage(string message)
        {
            // Sending a message is also a cancel check: it throws if cancellation was requested.
            EnsureNotCanceled();
            progressManager?.SendMessage(message);
        }

        /// <summary>
        /// Throws an exception if cancellation has been requested; otherwise, no action is performed.
        /// </summary>
        protected void EnsureNotCanceled()
        {
            Token.EnsureNotCanceled();
        }
    }
}
