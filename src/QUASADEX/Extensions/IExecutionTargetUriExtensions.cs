/*
 * Converts between namespace arguments, URL strings and session URLs by executing one command for
 * each conversion.
 */
using QUASADEX.Commands.Namespace;
using QUASADEX.Commands;
using QUASADEX.Commands.Parser;
using QUASADEX.Commands.Session;

using QUASADEX.Interfaces;
using System;
using Common;

namespace QUASADEX.Extensions
{
  public static class IExecutionTargetUriExtensions
  {
    public static string ConvertToURL(
      this IExecutionTarget et, object argument, StereoTypes.UriScope scope = null)
    {
      return et.ExecuteExtract <string>(new NamespaceToUriCommand { Argument = argument, Scope = scope});
    }
    public static object ParseUri( this IExecutionTarget et, string uri )
    {
      // The string overload passes the text on without checks and returns the raw execution
      // result.
      return et.Execute( new ParseUriCommand { URL = uri }, null );
    }
    public static object ParseUri( this IExecutionTarget et, Uri uri )
    {
      // The Uri overload rejects null and relative URIs before building the command, so only
      // absolute URIs reach ParseUriCommand.
      uri = uri ?? throw new ArgumentNullException();
      if( ! uri.IsAbsoluteUri )
        throw new ArgumentException( "The ParseURI command requires an absolute URI." );  
      return et.Execute( new ParseUriCommand { URL = uri.ToString() }, null );
    }

    public static string TranslateSessionURL( this IExecutionTarget et, string cfsuri, bool fromsession )
    {
      return et.ExecuteExtract <string>(new SessionUrlTranslateCommand { URL = cfsuri, FromSession = fromsession});
    }

  }
}
