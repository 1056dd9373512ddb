/*
 * Wraps an authentication session factory so that it runs once, on first access to Value.
 */
using System;
using Security.Interfaces.Authentication;

namespace Communication.Server.HTTP
{
	public class WebAuthenticationProcedure : Lazy<IAuthenticationSession>
	{
	public WebAuthenticationProcedure( Func<IAuthenticationSession> factory ) : base( factory ){}
	}
}
