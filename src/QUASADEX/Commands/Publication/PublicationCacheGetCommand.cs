using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Publication
	{
	/// <summary>
	/// Represents the command to retrieve the publication cache.
	/// </summary>
	public class PublicationCacheGetCommand : PublicationCommand
        {
        #region Public Constructors

        /// <summary>
        /// The command takes no arguments.
        /// </summary>
        public PublicationCacheGetCommand()
            {
            }

        #endregion Public Constructors
        }
    }
