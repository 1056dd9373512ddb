/*
 * Fetches the web cookie manager through a session command, forwarding an optional argument that
 * defaults to null.
 */
using QUASADEX.Commands.Session;
using QUASADEX.Interfaces;

namespace QUASADEX.Extensions
{
  public static class IExecutionTargetWebExtensions
  {
    public static IWebCookieManager GetWebCookieManager( 
      this IExecutionTarget target, object argument = null )
    {
      return target.ExecuteExtract<IWebCookieManager>( 
        new SessionWebCookieManagerGetCommand
        {
          Argument = argument
        } );
    }
  }
}
