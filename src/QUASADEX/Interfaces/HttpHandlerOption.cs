/*
 * Abstract option base with a protected constructor; HttpHandlerOptionRequireDirectoryRoot derives
 * from it and adds no members.
 */
namespace QUASADEX.Interfaces
{
  public abstract class HttpHandlerOption
	{
		protected HttpHandlerOption (){}
	}

	public class HttpHandlerOptionRequireDirectoryRoot : HttpHandlerOption
	{
	}
}
