namespace QUASADEX.Commands.Publication
	{
	/// <summary>
	/// Base for interchange commands; it adds nothing beyond ICommandBase.
	/// </summary>
	public abstract class InterchangeCommand : QUASADEX.Commands.ICommandBase
		{
		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		protected InterchangeCommand()
			{
			}
		}
	}
