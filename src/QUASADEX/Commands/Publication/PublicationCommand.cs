using QUASADEX.Attributes;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Publication
	{
	/// <summary>
	/// Represents the base class for publication command classes.
	/// </summary>
	[HelpGroup("General")]
	public abstract class  PublicationCommand : ICommandBase
		{
		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		protected PublicationCommand()
			{
			}
		}
	}
