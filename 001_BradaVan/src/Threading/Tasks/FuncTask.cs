using System;
using System.Threading;

namespace BradaVan.Threading.Tasks
{
    /// <summary>
    /// A task element that runs a method in a new task.
    /// </summary>
    /// <typeparam name="T">The method's return type.</typeparam>
    public class FuncTask<T> : TaskElement<T>
    {
        /// <summary>
        /// Takes the task token so the function can watch for cancellation itself.
        /// </summary>
        private readonly Func<CancellationToken, T> func;

        /// <summary>
        /// Initializes a new instance of the <see cref="FuncTask{T}"/> class that will
        /// running the function specified by the <paramref name="func"/> parameter.
        /// </summary>
        /// <param name="func">The function that will be run.</param>
        public FuncTask(Func<CancellationToken, T> func)
        {
            this.func = func;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FuncTask{T}"/> class that will
        /// running the function specified by the <paramref name="func"/> parameter, and
        /// with the specified cancellation token <paramref name="token"/>.
        /// </summary>
        /// <param name="func">The function that will be run.</param>
        /// <param name="token">The cancellation token.</param>
        public FuncTask(Func<CancellationToken, T> func, CancellationToken token) : base(token)
        {
            this.func = func;
        }

        /// <inheritdoc/>
        public override T Execute()
        {
            // The function gets the token set on the element, which a TaskManager replaces with
            // its own token before running.
            return func.Invoke(Token);
        }
    }
}
