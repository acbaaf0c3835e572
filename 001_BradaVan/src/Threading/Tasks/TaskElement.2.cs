using System.Threading;
using System.Threading.Tasks;

namespace BradaVan.Threading.Tasks
{
    /// <summary>
    /// A task element that will be ran by a <see cref="TaskManager"/>.
    /// </summary>
    public abstract class TaskElement<T> : TaskElement
    {
        /// <summary>
        /// When implemented by a derived class, performs the operation
        /// of the task element on the current thread, and returns a result.
        /// </summary>
        public abstract T Execute();

        /// <summary>
        /// Uses no cancellation token; a TaskManager sets its own token before running.
        /// </summary>
        public TaskElement() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskElement{T}"/> class
        /// with the specified cancellation token.
        /// </summary>
        /// <param name="token"><see cref="CancellationToken"/> to observe.</param>
        public TaskElement(CancellationToken token) : base(token)
        {

        }

        /// <inheritdoc/>
        public sealed override void Perform()
        {
            // The result is dropped here; callers who need it use Run or Execute.
            Execute();
        }

        /// <summary>
        /// Creates a task that will run the current task element.
        /// </summary>
        /// <returns>The started task.</returns>
        public new Task<T> Run()
        {
            // Hides the base Run so the returned task carries the result of Execute.
            return NewTask.Run(Execute, Token);
        }
    }
}
