using System;
using Common;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Results;
using QUASADEX.Identity.Manager;
using QUASADEX.Interfaces.Factory;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Exceptions;
using QUASADEX.Identity.Operations;
using QUASADEX.Identity.Abstract;

namespace QUASADEX.Identity
{
	/// <summary>
	/// activation controller.
	/// </summary>
	internal class ActivationController : IActivationController, IExecutionController
	{
		private Lazy<HostActivationManager> _manager;

		/// <summary>
		/// initializes the activation controller.
		/// </summary>
		/// <param name="et">the parent target.</param>
		/// <returns>the set of controllers.</returns>
		public object Initialize(IExecutionTarget et)
		{
			// The manager is created on first use, so Initialize must run before any command that
			// reaches Manager.
			_manager = new Lazy<HostActivationManager>(() => new HostActivationManager(et));
			return null;
		}

		/// <summary>
		/// gets the manager.
		/// </summary>
		private HostActivationManager Manager { get { return _manager.Value; } }

		/// <summary>
		/// executes the activation manager get command.
		/// </summary>
		/// <param name="ec">the execution context.</param>
		/// <param name="node">the command.</param>
		/// <returns>the manager.</returns>
		protected virtual IHostActivationManager ExecuteActivationManagerGet(IExecutionContext ec, ActivationManagerGetCommand node)
		{
			// A child target hands the command to its parent, so only the root target answers it
			// with its own manager.
			if (ec.Target.TryGetParentTarget(out IExecutionTarget p))
			{
				return p.ExecuteExtract<IHostActivationManager>(node);
			}
			else
			{
				return Manager;
			}
		}

		/// <summary>
		/// executes the given node to send a new activation code.
		/// </summary>
		/// <param name="ec">the execution context.</param>
		/// <param name="node">the node.</param>
		/// <returns>the command.</returns>
		protected virtual ActivationSendResult ExecuteActivationSend(IExecutionContext ec, ActivationSendCommand node)
		{
			if (ec.Target.TryGetParentTarget(out IExecutionTarget p))
			{
				return p.ExecuteExtract<ActivationSendResult>(node);
			}
			else
			{
				return new ActivationSendOperation(ec, node.Context)
					.WithActivationManager(Manager)
					.WithNode(node)
					.Execute();
			}
		}

		/// <summary>
		/// executes the given node.
		/// </summary>
		/// <param name="ec">the execution context.</param>
		/// <param name="node">the node.</param>
		/// <returns>the validation result.</returns>
		protected virtual ActivationValidateResult ExecuteActivationValidate(IExecutionContext ec, ActivationValidateCommand node)
		{
			var result = new ActivationValidateResult();
			try
			{
				// Validation always uses the local manager and is never delegated to a parent,
				// unlike the get and send commands.
				result.Success = Manager.ValidateActivationCode(node.Context, node.ActivationCode);
			}
			catch (ActivationException exception)
			{
				// Only activation errors are logged and turned into an unsuccessful result; any
				// other exception reaches the caller.
				Log.CreateWarning()
					.WithEventCode(this, nameof(ExecuteActivationValidate))
					.WithHeader("Activation code validation failed:\n{0}", exception.ToSummaryString())
					.WithExceptionData(exception)
					.Submit();
			}
			return result;
		}
	}

}
