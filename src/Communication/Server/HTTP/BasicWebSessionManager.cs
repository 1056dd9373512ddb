/*
 * Creates, registers, looks up and persists browser sessions, and also serves as a service
 * provider and a registry of host profiles. New sessions get a random 32-byte ID unless one is
 * given. They are made blank and then registered by queuing an add event and blocking on its
 * result. Lookup checks the in-memory table first and otherwise blocks on a queued lookup event.
 * Writes go PersistItem → OnPersistItem → CreatePersistRequest → OnPersistWrite, and reads go
 * LoadItem → OnPersistLookup, both only while IsPersistSupported holds. One lock object guards the
 * service tables, the host map and the disposed flag.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Communication.Interfaces;
using Communication.Server.HTTP.Implementation.Manager;
using Communication.Server.HTTP.Messages;
using Common;
using Security;

namespace Communication.Server.HTTP
{
	public abstract class BasicWebSessionManager : WebSessionManager0Z, IWebSessionManager, ISessionManagerSecurity
	{
	/// <summary>
	/// When true, the purge timer handler skips Purge; the constructor sets it, so expiration stays
	/// off until a caller clears it.
	/// </summary>
	public bool DisableExpiration { get; set; }

	public virtual bool IsShutdownInProgress => _disposed;

	public BasicWebSessionManager()
		{
		DisableExpiration = true;
		}

	/// <summary>
	/// The lock lets only the first call flip _disposed and force disposing to true; later calls
	/// see false, so base disposal and host clearing run once.
	/// </summary>
	protected override void Dispose( bool disposing )
		{
		lock( _syncroot )
			{
			if( ! _disposed )
				{
				_disposed = true;
				disposing = true;
				}
			else
				{
				disposing = false;
				}
			}

		if( disposing )
			{
			base.Dispose( disposing );
			_hosts.Clear();
			}
		}

	/// <summary>
	/// The order is this manager if its runtime type fits, then each provider in insertion order
	/// (first non-null wins), then the exact-type bindings; null if none match.
	/// </summary>
	public virtual object GetService( Type stype )
		{
		object o = null;

		if( stype.IsAssignableFrom( GetType() ) )
			{
			o = this;
			}
		else
			{
			lock( _syncroot )
				{
				foreach( var sp in _services2 )
					{
					o = sp.GetService( stype );
					if( o != null )
						{
						break;
						}
					}

				if( o == null )
					{
					_services1.TryGetValue( stype, out o );
					}
				}
			}

		return o;
		}

	/// <summary>
	/// Keys are exact Types, so binding a concrete class does not answer a request for its
	/// interface. Rebinding replaces the old object and logs a warning.
	/// </summary>
	public virtual void AddService( Type serviceType, object obj )
		{
		lock( _syncroot )
			{
			if( _services1.ContainsKey( serviceType ) )
				{
				Log.Warning( "[BasicWebSessionManager] overwriting service binding [{0}].", serviceType.FullName );
				}

			_services1[ serviceType ] = obj;
			}
		}

	/// <summary>
	/// Anything that is not an IWebBrowserSession, null included, throws ArgumentException.
	/// </summary>
	public void AddSession( object sessionobject )
		{
		if( sessionobject is IWebBrowserSession )
			{
			Add( (IWebBrowserSession)sessionobject );
			}
		else
			{
			throw new ArgumentException();
			}
		}

	/// <summary>
	/// Providers are asked before the direct bindings in GetService, so a provider can shadow a
	/// binding.
	/// </summary>
	public void AddService( IServiceProvider service )
		{
		lock( _syncroot )
			{
			_services2.Add( service );
			}
		}

	public IWebBrowserSession CreateAnonymous( object context )
		{
		IWebBrowserSession session = CreateNew();
		SessionManifest manifest = ConvertToManifest( context );

		session.Attach( manifest );
		Add( session );

		return session;
		}

	/// <summary>
	/// Only an IPasswordAuthenticationContext is accepted. Its Base32 Opaque text becomes the
	/// session ID, and any failure in decoding, creation or registration returns null instead of
	/// throwing.
	/// </summary>
	public virtual IWebBrowserSession
	CreateAuthenticated( object autharg )
		{
		IWebBrowserSession session;
		var context = autharg as IPasswordAuthenticationContext;

		if( context == null )
			{
			return null;
			}

		try
			{
			byte[] id = Base32Encoding.GetBytes( context.Opaque );

			session = CreateNew( id );

			Add( session );
			}
		catch( Exception )
			{
			return null;
			}

		return session;
		}

	/// <summary>
	/// This manager makes no pairing sessions; like CreateAuthenticated with an argument it does
	/// not take, it answers null.
	/// </summary>
	public virtual IWebBrowserSession CreatePairing( object pairarg )
		{
		return null;
		}

	/// <summary>
	/// Text that fails name validation or Base32 decoding yields null before any table or event is
	/// touched.
	/// </summary>
	public IWebBrowserSession Lookup( string id )
		{
		if( ! NameValidation.ValidateBase32Identifier( id ) || ! Base32Encoding.TryGetBytes( id, out var bytes ) )
			{
			return null;
			}

		if( TryGetSession( bytes ) is { } session )
			{
			return session;
			}

		return QueueEvent( new LookupEvent( bytes ) )
			.WaitAndValidate().Result;
		}

	/// <summary>
	/// A profile with no host name is ignored, a repeated name replaces the earlier profile, and
	/// isdefault makes it the fallback.
	/// </summary>
	public virtual void AddHostProfile( HostProfile profile, bool isdefault )
		{
		if( profile.HostName != null )
			{
			lock( _syncroot )
				{
				_hosts[ profile.HostName ] = profile;
				if( isdefault )
					{
					_defaulthost = profile;
					}
				}
			}
		}

	/// <summary>
	/// A null, empty or unregistered name falls back to the default; with no default it throws.
	/// </summary>
	public virtual HostProfile GetHostProfile( string hostname )
		{
		if( string.IsNullOrEmpty( hostname ) || ! _hosts.TryGetValue( hostname, out var host ) )
			{
			host = _defaulthost;
			}

		if( host == null )
			{
			throw new Exception(
				$"[XMYCEGBXY2] host profile not found for '{hostname}'; no default available." );
			}

		return host;
		}

	public IWebBrowserSession Add( IWebBrowserSession session )
		{
		return QueueEvent( new SessionAddEvent( session ) ).WaitAndValidate().Result;
		}

	public void Persist( IWebBrowserSession session )
		{
		PersistItem( session, "$manifest", session.Manifest );
		}

	public void PersistItem( IWebBrowserSession session, string key, object value )
		{
		OnPersistItem( session, key, value );
		}

	public virtual object LoadItem( IWebBrowserSession session, string key )
		{
		if( IsPersistSupported )
			{
			return OnPersistLookup( session, key );
			}

		return null;
		}

	public void SessionChanged( IWebBrowserSession session ) {}

	/// <summary>
	/// The session is not registered here; callers such as CreateAnonymous call Add afterwards.
	/// </summary>
	protected virtual IWebBrowserSession CreateNew( byte[] id = null )
		{
		id = CreateSessionID( id );

		var session = CreateSession( id );
		session.SetBlank();

		return session;
		}

	/// <summary>
	/// Returns null when persistence is unsupported, otherwise a session primed to load its stored
	/// state.
	/// </summary>
	protected override IWebBrowserSession CreateForLoad( byte[] id )
		{
		IWebBrowserSession session = null;

		if( IsPersistSupported )
			{
			session = CreateSession( id );
			( (IWebBrowserSessionToManager)session ).PrepareForLoad();
			}

		return session;
		}

	/// <summary>
	/// Any exception is logged and swallowed, so a failed lookup and a missing item both give
	/// callers null. Only a response marked successful is deserialized, using its content type.
	/// </summary>
	protected override object OnPersistLookup( IWebBrowserSession session, string key )
		{
		object result = null;

		try
			{
			var request = CreateLookupRequest( session, key );
			var response = OnPersistLookup( request );
			if( response is { Success: true } )
				{
				result = SessionDataSerializer.Deserialize( response.ContentType, response.Content );
				if( key == "$authentication" )
					{
					TraceAuthentication( "M3018-10: WEB session [" + session + "] found authentication [" +
					                     result +
					                     "]." );
					}
				}
			}
		catch( Exception x )
			{
			Log.CreateWarning()
				.WithHeader( "{0}", "E2396-02: session manager [" + this + "] " +
				                    "lookup error [" + x.GetType().Name + "] ignored:" )
				.WithExceptionData( x )
				.Submit();
			}

		return result;
		}

	/// <summary>
	/// Dropping only expires persisted state; the base PersistExpire does nothing.
	/// </summary>
	protected virtual void Drop( IWebBrowserSession session )
		{
		PersistExpire( session );
		}

	protected virtual void PersistExpire( IWebBrowserSession session ) {}

	/// <summary>
	/// The write is skipped when persistence is off or CreatePersistRequest returns null.
	/// </summary>
	protected override void OnPersistItem( IWebBrowserSession session, string key, object value )
		{
		SessionManagerWriteRequest request;

		if( IsPersistSupported && ( request = CreatePersistRequest( session, key, value ) ) != null )
			{
			OnPersistWrite( request );
			}
		}

	/// <summary>
	/// A null ID becomes 32 bytes (256 bits) from the cryptographic RNG. An ID of any other length
	/// is only warned about and kept as given.
	/// </summary>
	protected byte[] CreateSessionID( byte[] id )
		{
		if( id == null )
			{
			id = new byte[ 32 ];
			RandomNumberGenerator.Create().GetBytes( id );
			}
		else if( ! ( id.Length == 32 ) )
			{
			Log.Warning( "[BasicWebSessionManager] suspicious ID passed to [CreateSessionID]." );
			}

		return id;
		}

	void OnPurgeTimerElapsed( object sender, System.Timers.ElapsedEventArgs e )
		{
		if( ! DisableExpiration )
			{
			Trace( "session manager maintenance [{0}]." );
			Purge();
			}
		else {}
		}

	protected virtual void Purge() {}

	/// <summary>
	/// Guards _disposed, _hosts and both service tables.
	/// </summary>
	readonly object _syncroot = new();
	bool _disposed = false;
	readonly Dictionary<string, HostProfile> _hosts = new();
	readonly Dictionary<Type, object> _services1 = new();
	readonly List<IServiceProvider> _services2 = new();
	/// <summary>
	/// Fallback profile, set by the latest AddHostProfile call with isdefault true.
	/// </summary>
	HostProfile _defaulthost;
	}
}
