namespace BradaVan.Threading.Tasks;

using System;
using System.Threading;

/// <summary>
/// Task using an Action
/// </summary>
public class ActionTask : TaskElement
{
	/// <summary>
	/// Perform passes Token to this action. Cancellation only takes effect where the action itself
	/// checks the token.
	/// </summary>
	private readonly Action<CancellationToken> action; 

	/// <summary>
	/// Creates a new Action task
	/// </summary>
	/// <param name="action">Action</param>
	public ActionTask(
		Action<CancellationToken> action
	)
	{
		this.action = action;
	}

	/// <summary>
	/// Creates a new Action task
	/// </summary>
	/// <param name="action">Action</param>
	/// <param name="token">Task cancellation token</param>
	public ActionTask(
		Action<CancellationToken> action,
		CancellationToken token
	) : base(token)
	{
		this.action = action;
	}

	/// <summary>
	/// Performs the task
	/// </summary>
	public override void Perform() => action.Invoke(Token);
}
