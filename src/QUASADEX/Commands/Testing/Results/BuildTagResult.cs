/*
 * Result wrapper holding a single build tag string, null until set.
 */
namespace QUASADEX.Commands.Testing.Results
	{

	public class BuildTagResult
		{
		public string BuildTag;
		}
	}
