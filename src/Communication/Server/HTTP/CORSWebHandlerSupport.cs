/*
 * Sets CORS response headers when the request's Origin is an absolute URI that is not a base of
 * the request URL.
 */
using System;
using Communication.Interfaces;

namespace Communication.Server.HTTP
{
	class CORSWebHandlerSupport : ICORSWebHandlerSupport
	{
	public void SetCORSResponseHeaders( object session, object context )
		{
		var help = (System.Web.HttpContextBase)context;
		var request = help.Request;
		var response = help.Response;
		var requrl = help.Request.Url;
		bool processordomain = true;
		// A missing or non-absolute Origin, or one that is a base of the request URL, leaves the
		// response untouched. Any other Origin is echoed, with credentials allowed, GET and POST,
		// and the Content-Type header.
		if( System.Uri.TryCreate(request.Headers["origin"],
			System.UriKind.Absolute, out var requestor) )
			{
			if( requestor.IsBaseOf( requrl ) )
				{
				processordomain = false;
				}
			else
				{
				response.Headers.Add( "Access-Control-Allow-Origin", requestor.ToString() );
				}
			}
		else {
			processordomain = false;
		}

		if( processordomain )
			{
			response.Headers.Add( "Access-Control-Allow-Credentials", "true" );
			response.Headers.Add( "Access-Control-Allow-Methods", "GET, POST" );
			response.Headers.Add( "Access-Control-Allow-Headers", "Content-Type" );
			}
		}
	}
}
