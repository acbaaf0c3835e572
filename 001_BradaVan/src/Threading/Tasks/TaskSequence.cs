using System;
using System.Collections.Generic;

namespace BradaVan.Threading.Tasks
{
    /// <summary>
    /// A list of task elements executed sequentially.
    /// </summary>
    public class TaskSequence : TaskElement
    {
        private readonly List<TaskElement> sequence;
        /// <summary>
        /// Marked volatile because it is set when a manager starts the sequence, which may be on
        /// another thread than AddTask.
        /// </summary>
        private volatile bool started;

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskSequence"/> class.
        /// </summary>
        public TaskSequence()
        {
            sequence = new();
        }

        /// <summary>
        /// Adds a <see cref="TaskElement"/> to the sequence.
        /// </summary>
        /// <param name="task">The task element to add.</param>
        /// <exception cref="InvalidOperationException">The task had already started.</exception>
        public void AddTask(TaskElement task)
        {
            // The check and the add are one step under the lock that InitProgress takes too.
            lock (sequence)
            {
                if (!started)
                    sequence.Add(task);
                else
                    throw new InvalidOperationException("Cannot add a task to an already started sequence.");
            }
        }

        /// <inheritdoc/>
        internal override long InitProgress(ProgressManager manager)
        {
            // After start, the list is fixed so the total given to the manager matches the tasks
            // that run.
            lock (sequence)
            {
                started = true;
                long progress = 0;
                foreach (var task in sequence)
                    progress += task.InitProgress(manager);
                return progress;
            }
        }

        /// <inheritdoc/>
        public override void Perform()
        {
            foreach (var task in sequence)
            {
                // Cancellation is checked between children, so a cancel stops the sequence before
                // the next child starts.
                EnsureNotCanceled();
                task.Perform();
            }
        }
    }
}
