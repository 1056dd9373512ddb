/*
 * Holds the options passed to a posting and the result that posting returns.
 */
namespace DORLERIA.Messages.Data
	{
	public class PostingParameters
		{
		public string DisplayName;
		public string ContextPublicationIdentifier;

		}


	public class PostingResult
		{
		public Publications.Data.PublicationResultCollection PublicationResults;
		public string WorkspaceURI;

		}

	}
