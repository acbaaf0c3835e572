/*
 * Task that runs a list of child tasks in order and returns, as an array, the results of the
 * children that produce T. Tasks may be added only until InitProgress marks the sequence as
 * started. The progress total is the sum of the children's totals. Execute checks for cancellation
 * before each child and runs untyped children only for their effect.
 */
using System;
using System.Collections.Generic;

namespace BradaVan.Threading.Tasks
{
    public class TaskSequence<T> : TaskElement<T[]>
    {
        private readonly List<TaskElement> sequence;
        /// <summary>
        /// Set under the list lock by InitProgress; once it is true, AddTask throws.
        /// </summary>
        private volatile bool started;

        public TaskSequence()
        {
            sequence = new List<TaskElement>();
        }

        public void AddTask(TaskElement task)
        {
            lock (sequence)
            {
                if (started)
                {
                    throw new InvalidOperationException("Cannot add a task to an already started sequence.");
                }
                sequence.Add(task);
            }
        }

        internal override long InitProgress(ProgressManager manager)
        {
            lock (sequence)
            {
                started = true;
                long count = 0;
                foreach(TaskElement task in sequence)
                {
                    // Each child registers its own progress with the same manager, and its count
                    // is added to the total.
                    count += task.InitProgress(manager);
                }
                return count;
            }
        }

        public override T[] Execute()
        {
            List<T> list = new List<T>();
            foreach (TaskElement task in sequence)
            {
                // A cancellation stops the sequence before the next child starts; children that
                // already ran are not undone.
                EnsureNotCanceled();
                // Children that are not TaskElement<T> run through Perform and add nothing to the
                // result. For example, three children of which two return T give a two-element
                // array.
                if (task is TaskElement<T> typedTask)
                {
                    list.Add(typedTask.Execute());
                }
                else
                {
                    task.Perform();
                }
            }
            return list.ToArray();
        }
    }
}
