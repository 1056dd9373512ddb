using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Routing
	{
	/// <summary>
	/// Represents the base class for commands targeting a target router instance.
	/// </summary>
	public abstract class RouterCommand : ICommandBase
		{
		#region Protected Constructors

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		protected RouterCommand()
			{
			}

		#endregion Protected Constructors
		}
	}
