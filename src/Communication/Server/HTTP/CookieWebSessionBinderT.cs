/*
 * Resolves the browser session for a request from a session cookie. When no valid session exists,
 * it runs a redirect round trip to prove the client keeps cookies before issuing one.
 * TryGetSession resets its state on every call, then walks BinderState objects through the cookie
 * lookup, the time-stamped query parameter and the verification cookie. The final state type
 * decides whether to return the session, allocate and redirect, redirect to test cookies, allocate
 * directly, or throw.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Web;
using Communication.Interfaces;
using Common;

namespace Communication.Server.HTTP
{
	internal class CookieWebSessionBinder : ICookieWebSessionBinder
	{
	/// <summary>
	/// Throws ArgumentException if the provider has no IWebSessionManager and ArgumentNullException
	/// for a null context. The shared counter, bumped atomically, gives each instance its own label
	/// in ToString.
	/// </summary>
	public CookieWebSessionBinder( HttpContextBase context, IServiceProvider sp )
		{
		if( sp.TryGetService<IWebSessionManager>( out var sm ) )
			{
			Manager = sm;
			}
		else
			{
			throw new ArgumentException(
				$"E2861-02: [CookieWebSessionBinder] requires a [IWebSessionManager] which was not found on the given [{sp}]." );
			}

		Context = context ?? throw new ArgumentNullException();
		_id = Interlocked.Increment( ref _seed );
		}

	public override string ToString() => GetType().Name + "(" + _id.ToString() + ")";

	[Conditional( "VERBOSE" )]
	protected void Trace( string message ) => Log.Network( "[{0,-30}] {1}", this, message );

	public bool TryGetSession( out IWebBrowserSession session )
		{
		bool result;
		HttpRequestBase request = Context.Request;
		State = new Initial();
		_qs = request.QueryString;
		session = null;

		string scookie = request.Cookies[ CookieIdentifier ]?.Value;
		// A blank cookie counts as absent. A cookie whose session is missing or inactive is
		// treated the same way and falls into the cookie-check path.
		scookie = ( string.IsNullOrWhiteSpace( scookie ) ) ? null : scookie.Trim();

		if( scookie != null )
			{
			SetState( new IdentifierPresent() );
			session = Manager.Lookup( scookie );

			if( session != null && session.IsActive )
				{
				SetState( new SessionReady() );
				}
			else
				{
				SetState( new CookieNotPresent() );
				}
			}
		else
			{
			SetState( new CookieNotPresent() );
			}

		if( State is CookieNotPresent )
			{
			string pq = request.QueryString[ VerificationParameter1 ];
			if( ! string.IsNullOrWhiteSpace( pq ) )
				{
				SetState( new Parameter1Present() );
				// The __vc time must lie within 10 seconds of now in either direction; otherwise
				// the state stays Parameter1Present.
				DateTime qt = DateTimeEncoding.DecodeBase36( pq );
				double t = Math.Abs( ( DateTime.UtcNow - qt ).TotalSeconds );
				if( t < 10 )
					{
					SetState( new Parameter1Valid() );
					VerifyCookieSupport();
					}
				else {}
				}
			else {}
			}
		else {}

		if( State is SessionReady )
			{
			result = true;
			}
		else if( State is CookieSupportVerified )
			{
			AllocateSessionAndRedirect();
			result = false;
			}
		else
			{
			// Only GET and AUTH are checked; other methods get a session and cookie at once.
			// States that are neither Create nor Validate, such as a missing verification cookie
			// or a stale __vc, throw.
			if( ShouldCheckCookieSupport( request.HttpMethod ) )
				{
				if( State is Create )
					{
					AllocateSessionAndRedirect();
					result = false;
					}
				else if( State is Validate )
					{
					RedirectToCheckCookieSupport();
					result = false;
					}
				else {
					throw new NotSupportedException($"E2282-03: client {Context.Request.UserAgent.Quote()} does not seem to support cookies.");
				}
				}
			else
				{
				session = AllocateSessionDirect();
				result = true;
				}
			}

		return result;
		}

	public bool TryGetSession( object hardstreamincoming, object agentincoming, out IWebBrowserSession session ) => TryGetSession( out session );

	public void BindCookieSession( IWebBrowserSession session, object hardstream, object agent ) => AddHeader( session, hardstream, agent );

	/// <summary>
	/// An empty cookie that expired yesterday overwrites the session cookie so the browser discards
	/// it.
	/// </summary>
	public void ReleaseCookieSession( IWebBrowserSession session, object hardstream, object agent )
		{
		HttpCookie cookie = new HttpCookie( CookieIdentifier );
		cookie.HttpOnly = true;
		cookie.Expires = DateTime.Now.AddDays( -1 );
		Context.Response.SetCookie( cookie );
		}

	public void AddHeader( IWebBrowserSession session, object hardstreamoriginstream, object agentincoming )
		{
		HttpCookie cookie = new HttpCookie( CookieIdentifier, session.ID );
		cookie.HttpOnly = true;
		Context.Response.SetCookie( cookie );
		}

	void SetState( BinderState snew )
		{
		var sold = State;
		if( sold != snew )
			{
			State = snew;
			}
		else {}
		}

	/// <summary>
	/// Subclasses of Validate lead to a cookie-test redirect and subclasses of Create lead to
	/// allocate-and-redirect. Any other final state leads to the error for GET and AUTH.
	/// </summary>
	protected abstract class BinderState
		{
		public override string ToString()
			{
		return GetType().Name;
			}
		}

	abstract class Validate : BinderState {}

	abstract class Create : BinderState {}

	class Initial : BinderState {}

	class IdentifierPresent : BinderState {}

	class SessionNotFound : Create {}

	class SessionReady : BinderState {}

	class Parameter1Present : BinderState {}
	class CookieNotPresent : Validate {}
	class Parameter1Valid : BinderState {}
	class CookieSupportVerified : Create {}
	class CookiesNotSupported : BinderState {}
	class CookieSupportExpired : Validate {}

	static bool ShouldCheckCookieSupport( string method )
		{
		switch( method )
			{
			case "GET":
			case "AUTH":
				return true;
			default:
				return false;
			}
		}

	/// <summary>
	/// Sets a Secure HttpOnly cookie holding the current unique time, then redirects to the same
	/// URL with __vc set to this instance's construction time, keeping the other query parameters.
	/// </summary>
	void RedirectToCheckCookieSupport()
		{
		HttpRequestBase request = Context.Request;
		HttpResponseBase response = Context.Response;

		var cookievalue = CreateVerificationValue2();
		var cookie = new HttpCookie( VerificationParameter2, cookievalue );
		cookie.HttpOnly = true;
		cookie.Secure = true;
		response.SetCookie( cookie );

		var query = new NameValueCollection( request.QueryString );
		query.Add( VerificationParameter1, VerificationValue1 );

		Redirect( query );
		}

	/// <summary>
	/// An absent cookie gives CookiesNotSupported, and an old or undecodable one gives
	/// CookieSupportExpired.
	/// </summary>
	private bool VerifyCookieSupport()
		{
		bool supported = false;

		HttpRequestBase request = Context.Request;
		HttpCookie cookie = request.Cookies[ VerificationParameter2 ];

		if( cookie != null )
			{
			if( ValidateVerificationValue2( cookie.Value ) )
				{
				SetState( new CookieSupportVerified() );
				supported = true;
				}
			else
				{
				SetState( new CookieSupportExpired() );
				}
			}
		else
			{
			SetState( new CookiesNotSupported() );
			}

		return supported;
		}

	IWebBrowserSession AllocateSessionDirect()
		{
		IWebBrowserSession session = Manager.CreateAnonymous( Context );
		HttpCookie cookie = new HttpCookie( CookieIdentifier, session.ID );
		cookie.HttpOnly = true;
		Context.Response.SetCookie( cookie );

		return session;
		}

	/// <summary>
	/// Expires the verification cookie, issues the session cookie and redirects without __vc, so
	/// the next request carries only the session cookie.
	/// </summary>
	void AllocateSessionAndRedirect()
		{
		HttpRequestBase request = Context.Request;
		HttpResponseBase response = Context.Response;

		HttpCookie cookie = new HttpCookie( VerificationParameter2 );
		cookie.HttpOnly = true;
		cookie.Expires = DateTime.Now.AddDays( -1 );
		cookie.Secure = true;

		response.SetCookie( cookie );

		AllocateSessionDirect();

		var query = new NameValueCollection( request.QueryString );
		query.Remove( VerificationParameter1 );

		Redirect( query );
		}

	static string CreateVerificationValue2()
		{
		return DateTimeEncoding.EncodeBase36( UniqueTimeSource.GetUniqueTime() );
		}

	bool ValidateVerificationValue2( string value )
		{
		try
			{
			DateTime then = DateTimeEncoding.DecodeBase36( value );
			// Valid only if it decodes and is under 10 seconds old; a decoding failure counts as
			// invalid.
			return then.AddSeconds( 10 ) > DateTime.UtcNow;
			}
		catch( Exception )
			{
			return false;
			}
		}

	/// <summary>
	/// Drops any existing query from the URL, appends the re-encoded collection, answers 302, and
	/// adds CORS headers when the factory supplies a handler.
	/// </summary>
	void Redirect( NameValueCollection qs )
		{
		HttpResponseBase response = Context.Response;
		string host = Context.Request.Headers[ "host" ];
		string url = Context.Request.Url.ToString().Split('?').First();

		if( qs.Count > 0 )
			{
			url += "?" + UriConverter.EncodeQueryString( qs );
			}

		response.StatusCode = 302;
		response.AddHeader( "Location", url );

		if( ObjectFactory.TryCreateInstance<ICORSWebHandlerSupport>( out var cors ) )
			{
			cors.SetCORSResponseHeaders( null, Context );
			}

		}

	public const string CookieIdentifier = "quasadex";
	public const string VerificationParameter1 = "__vc";
	public const string VerificationParameter2 = "__verifycookiesupport";

	/// <summary>
	/// Taken once when the binder is constructed, so it dates the redirect that carries it.
	/// </summary>
	public string VerificationValue1 = DateTimeEncoding.EncodeBase36( UniqueTimeSource.GetUniqueTime() );

	static int _seed;
	readonly int _id;
	NameValueCollection _qs;

	protected HttpContextBase Context { get; }
	protected IWebSessionManager Manager { get; }
	protected BinderState State { get; private set; }
	}
}
