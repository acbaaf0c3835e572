using System.Collections.Generic;

namespace BradaVan.Threading.Tasks
{
    /// <summary>
    /// Represents a task manager that handles progress tasks.
    /// </summary>
    public class ProgressManager : TaskManager
    {
        private ProgressState progressState;
        private long progress;
        private long totalProgress;
        private readonly List<IProgressMonitor> monitors;

        /// <summary>
        /// Gets the manager's current state.
        /// </summary>
        public ProgressState ProgressState
        {
            get => progressState;
            private set
            {
                // Monitors are only told when the state really changes.
                if (progressState != value)
                {
                    progressState = value;
                    foreach (var monitor in monitors)
                        monitor.ProgressState = value;
                }
            }
        }

        /// <summary>
        /// Gets the current progress.
        /// </summary>
        /// <remarks>This property returns the number of bytes downloaded, or a task arbitrary number,
        /// and is supposed to be used in relation with the <see cref="TotalProgress"/> property to
        /// determine the completion percentage.</remarks>
        public long Progress
        {
            get => progress;
            internal set
            {
                progress = value;
                foreach (var monitor in monitors)
                    monitor.Progress = TotalProgress > 0 ? (double)value / TotalProgress : 0;
            }
        }

        /// <summary>
        /// Gets the progress of all tasks added to the manager.
        /// </summary>
        /// <remarks>This property returns the total number of bytes to download, or an
        /// arbitrary number given by the task element, and is supposed to be used in relation with
        /// the <see cref="Progress"/> property to determine the completion percentage.
        /// This property is set when a task is started based on its <see cref="TaskElement.InitProgress(ProgressManager)"/>
        /// method. If the value is not zero, the <see cref="ProgressState"/> will be set to
        /// <see cref="Tasks.ProgressState.Normal"/>; otherwise it will be
        /// <see cref="Tasks.ProgressState.Indeterminate"/>.</remarks>
        public long TotalProgress
        {
            get => totalProgress;
            private set
            {
                // A change in total also updates the fraction, e.g. 50 of 100 drops to 0.25 when
                // the total grows to 200.
                if (totalProgress != value)
                {
                    totalProgress = value;
                    foreach (var monitor in monitors)
                        monitor.Progress = value > 0 ? (double)Progress / value : 0;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressManager"/> class.
        /// </summary>
        public ProgressManager()
        {
            monitors = new();
            InitEvents();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressManager"/> class with its parent manager.
        /// </summary>
        /// <param name="parent">The parent manager. Used if the manager has to be shut down earlier than
        /// the parent manager.</param>
        public ProgressManager(TaskManager parent) : base(parent)
        {
            monitors = new();
            InitEvents();
        }

        private void InitEvents()
        {
            TaskStarting += OnTaskStarting;
            TaskCompleted += OnTaskCompleted;
            TasksCanceled += OnTasksCanceled;
            TasksCompleted += OnTasksCompleted;
        }

        /// <summary>
        /// Adds a monitor to the <see cref="ProgressManager"/>.
        /// </summary>
        /// <param name="monitor">The monitor to add.</param>
        public void AddMonitor(IProgressMonitor monitor)
        {
            // A monitor is added once, and first gets the current state and fraction so it starts
            // in line with the manager.
            if (!monitors.Contains(monitor))
            {
                monitor.ProgressState = ProgressState;
                monitor.Progress = TotalProgress > 0 ? (double)Progress / TotalProgress : 0;
                monitors.Add(monitor);
            }
        }

        /// <summary>
        /// Removes a monitor from the <see cref="ProgressManager"/>.
        /// </summary>
        /// <param name="monitor">The monitor to remove.</param>
        public void RemoveMonitor(IProgressMonitor monitor)
        {
            if (monitors.Contains(monitor))
            {
                // A removed monitor is put back to idle so it does not keep showing a stale state.
                monitor.ProgressState = Tasks.ProgressState.Idle;
                monitors.Remove(monitor);
            }
        }

        /// <summary>
        /// Sends a message to all <see cref="ITaskMonitor"/> objects added to the <see cref="ProgressManager"/>.
        /// </summary>
        /// <param name="message">The message to send.</param>
        public void SendMessage(string message)
        {
            foreach (var monitor in monitors)
            {
                // Only monitors that are also task monitors receive messages.
                if (monitor is ITaskMonitor taskMonitor)
                    taskMonitor.OnMessageSent(message);
            }
        }

        private void OnTaskStarting(TaskElement task)
        {
            // Totals of all running tasks add up, so a second task joins the same bar instead of
            // starting a new one.
            TotalProgress += task.InitProgress(this);
            if (TotalProgress > 0 && ProgressState != Tasks.ProgressState.Normal)
            {
                // Progress is reset to 0 when switching to normal, not on every start, so work
                // already done is kept while other tasks run.
                ProgressState = Tasks.ProgressState.Normal;
                Progress = 0;
            }
            else if (TotalProgress == 0 && ProgressState != Tasks.ProgressState.Indeterminate)
            {
                ProgressState = Tasks.ProgressState.Indeterminate;
            }
        }

        private void OnTaskCompleted(TaskElement task)
        {
            // Fills any gap between reported and total progress, so a task that reported less
            // still ends at its full share.
            task.FinalizeProgress();
        }

        private void OnTasksCanceled()
        {
            ProgressState = Tasks.ProgressState.Indeterminate;
        }

        private void OnTasksCompleted()
        {
            ProgressState = Tasks.ProgressState.Idle;
            TotalProgress = 0;
            // The total is reset before progress, so the fraction sent to monitors is 0 at each
            // step.
            Progress = 0;
        }
    }
}
