/*
 * A SQL-backed session manager that persists session items and keeps a web-server registry through
 * stored procedures, on connections from GetConnection. Item writes call WEB_SESSION_SET. When the
 * request carries identity data with a key ID, they also call WEB_SESSION_IDENTITY_SET with the
 * row ID returned by the first call. Lookups read the first row of WEB_SESSION_LOOKUP. Server
 * enlistment hashes the serialized manifest into an identifier, which the enlist, state-change and
 * select procedures then use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Security.Interfaces.Authentication;
using Communication.Interfaces;
using Communication.Server.HTTP.Messages;
using Common;
using Common.Data;

namespace Communication.Server.HTTP
{
	[IncludeType(typeof(IDbCommandExtensions))]
	[IncludeType(typeof(IDbDataReaderExtensions))]
	public abstract class SqlWebSessionManager : BasicWebSessionManager, IWebServerManager
	{
	const string _preamble = "quasadex:WebServer:";

	public abstract IDbConnection GetConnection();

	/// <summary>
	/// Persistence is always on here, so the base read and write paths reach these overrides.
	/// </summary>
	protected override bool IsPersistSupported => true;

	protected SqlWebSessionManager() {}

	/// <summary>
	/// Logs the command text and arguments only when ShowDatabase is set.
	/// </summary>
	protected void TraceDB( DbCommandContext db, params object[] arguments )
		{
		if( ShowDatabase )
			{
			Log.Debug( "[{0,-30}] {1,-36} {2}", this, db.Command.CommandText, arguments.ToSeparatorList( ", " ) );
			}
		}

	/// <summary>
	/// Both procedures share one command context. Failures are logged and rethrown wrapped in
	/// ApplicationException, so a write error reaches the caller, unlike the lookup path in the
	/// base class.
	/// </summary>
	protected override SessionManagerWriteResponse OnPersistWrite( SessionManagerWriteRequest request )
		{
		SessionManagerWriteResponse response;

		try
			{
			response = new SessionManagerWriteResponse();
			string key = request.ItemKey;
			DateTime t = request.Timestamp;

			var sid = request.SessionIdentifier;
			var sad = request.SAD;
			int aid;

			using( DbCommandContext db = new DbCommandContext( GetConnection(), true ) )
				{
				db.PrepareProcedure( "WEB_SESSION_SET" );
				db.AddParameter( "T", t.Ticks );
				db.AddParameter( "SessionKey", request.SessionIdentifier );
				db.AddParameter( "ItemKey", key );
				db.AddParameter( "ContentType", request.ContentType );
				db.AddParameter( "Content", request.Content );
				db.AddParameter( "SessionTag", request.SessionIdentifier.To20String() );
				// This integer is the session row ID that keys the identity row. A null or non-int
				// scalar makes the cast throw, and the catch below wraps it.
				aid = (int)db.Command.ExecuteScalar();
				TraceDB( db, request.SessionIdentifier.To7String(), key, request.Content?.Length ?? 0, aid );
				Trace( "persisted ({0}, {1})", sid.To20String(), key );

				// The identity row is written only when identity data exists with a non-null
				// KeyID.
				if( sad is { KeyID: not null } )
					{
					db.PrepareProcedure( "WEB_SESSION_IDENTITY_SET" );
					db.AddParameter( "T", t.Ticks );
					db.AddParameter( "SessionID", aid );
					db.AddParameter( "KeyID", sad.KeyID );
					db.AddParameter( "AName", sad.UPN );
					db.AddParameter( "Realm", sad.Realm );
					db.Command.ExecuteNonQuery();

					TraceDB( db );
					}
				}

			if( Verbose )
				{
				// Null content is traced as a deletion of the item.
				if( request.Content != null )
					{
					Trace( "{0}", "session " + sid.To20String() + " persisted item " +
					              key.SQLIDQuote() + " type " + request.ContentType.Quote() + "." );
					}
				else
					{
					Trace( "session {0} deleted {1}.", sid.To20String(), key );
					}
				}

			response.Success = true;
			}
		catch( Exception x )
			{
			string why = "E2496-04: session manager [" + this + "] failed to process write-request";
			Warning( why + ":\n" + x.ToSummaryString() );
			throw new ApplicationException( why + ".", x );
			}

		return response;
		}

	/// <summary>
	/// Column 0 is the content type and column 1 the binary content. With no row, Success stays
	/// false and the base turns that into null. Exceptions propagate to the base OnPersistLookup,
	/// which logs them.
	/// </summary>
	protected override SessionManagerLookupResponse OnPersistLookup( SessionManagerLookupRequest request )
		{
		SessionManagerLookupResponse response = new SessionManagerLookupResponse();

		using( DbCommandContext db = new DbCommandContext( GetConnection(), true ) )
			{
			db.PrepareProcedure( "WEB_SESSION_LOOKUP" );
			db.AddParameter( "SessionKey", request.SessionIdentifier );
			db.AddParameter( "ItemKey", request.ItemKey );

			using( IDataReader rs = db.Command.ExecuteReader() )
				{
				if( rs.Read() )
					{
					response.ContentType = rs.GetString( 0 );
					response.Content = rs.ReadBinary( 1, false );
					response.Success = true;
					}
				}

			TraceDB( db, request.SessionIdentifier.To7String(), request.ItemKey, response.Success ? "ok" : "no-result" );
			}

		return response;
		}

	/// <summary>
	/// Sends the session key and expiration time. SQL errors are logged and ignored, and the base
	/// call still runs.
	/// </summary>
	protected override void PersistExpire( IWebBrowserSession session )
		{
		try
			{
			using( IDbConnection conn = GetConnection() )
				{
				using( IDbCommand cmd = conn.CreateCommand() )
					{
					TimeSpan ts = DateTime.UtcNow - session.ExpirationTime;
					cmd.CommandType = System.Data.CommandType.StoredProcedure;
					cmd.CommandText = "WEB_SESSION_EXPIRE";
					cmd.AddParameter( "SessionKey", session.SessionIdentifier );
					cmd.AddParameter( "ExpirationTime", session.ExpirationTime );
					cmd.ExecuteNonQuery();
					}
				}
			}
		catch( Exception x )
			{
			Log.Warning( "[PersistExpire] SQL error, ignored:\n{0}", x.ToSummaryString() );
			}

		base.PersistExpire( session );
		}

	/// <summary>
	/// The session-support text is validated before any database work. The identifier is the
	/// SHA-256 of the serialized manifest, so identical manifests enlist under the same identifier.
	/// Database failures are wrapped in ApplicationException.
	/// </summary>
	public virtual byte[] Enlist( ServerManifest manifest, WebServerState state )
		{
		byte[] mb;
		string x;
		WebSessionSupport ws = ValidateSessionSupport( manifest.SessionSupport );

		SessionDataSerializer.Serialize( manifest, out x, out mb );
		var serveridentifier = mb.ToSHA256();
		DateTime t = UniqueTimeSource.GetUniqueTime();

		try
			{
			int server;

			using( DbCommandContext db = new DbCommandContext( GetConnection(), true ) )
				{
				db.PrepareProcedure( "WEB_SERVER_ENLIST" );
				db.AddParameter( "T", t.Ticks );
				db.AddParameter( "ServerIdentifier", serveridentifier );
				db.AddParameter( "LogicalName", manifest.LogicalName );
				db.AddParameter( "PhysicalAddress", manifest.PhysicalAddress );
				db.AddParameter( "Instance", manifest.Instance );
				db.AddParameter( "ServerState", (int)state );
				db.AddParameter( "SessionSupport", (int)ws );
				server = (int)db.Command.ExecuteScalar();
				TraceDB( db, manifest.LogicalName, manifest.PhysicalAddress, serveridentifier.To7String() );
				}
			}
		catch( Exception x2 )
			{
			throw new ApplicationException( "E2196-15: procedure WEB_SERVER_ENLIST failed.", x2 );
			}

		return serveridentifier;
		}

	/// <summary>
	/// Sets the server's state to Neutral rather than deleting it. Exceptions here propagate
	/// unwrapped.
	/// </summary>
	public virtual void UnEnlist( byte[] serveridentifier )
		{
		using( var db = new DbCommandContext( GetConnection(), true ) )
			{
			db.PrepareProcedure( "WEB_SERVER_CHANGE" );
			db.AddParameter( "T", UniqueTimeSource.GetUniqueTime().Ticks );
			db.AddParameter( "ServerIdentifier", serveridentifier );
			db.AddParameter( "ServerState", (int)WebServerState.Neutral );
			db.Command.ExecuteNonQuery();
			TraceDB( db, serveridentifier.To20String() );
			}
		}

	/// <summary>
	/// Each row maps to URL, server identifier and session-support value. A null identifier is
	/// traced as "(any)", and database failures are wrapped.
	/// </summary>
	public virtual IEnumerable<WebServerMapping> Select( string logicalname, byte[] serveridentifier )
		{
		var result = new List<WebServerMapping>();

		try
			{
			using( var db = new DbCommandContext( GetConnection(), true ) )
				{
				db.PrepareProcedure( "WEB_SERVER_SELECT" );
				db.AddParameter( "LogicalName", logicalname );
				db.AddParameter( "ServerIdentifier", serveridentifier );

				using( var rs = db.Command.ExecuteReader() )
					{
					while( rs.Read() )
						{
						result.Add( new WebServerMapping()
							{
							URL = rs.GetString( 0 ),
							ServerIdentifier = rs.ReadBinary( 1, false ),
							SessionSupport = (WebSessionSupport)rs.GetInt32( 2 )
							} );
						}
					}

				TraceDB( db, logicalname, serveridentifier != null ? serveridentifier.To20String() : "(any)",
					result.Count );
				}
			}
		catch( Exception x )
			{
			throw new ApplicationException( "E2196-18: procedure WEB_SERVER_SELECT failed.", x );
			}

		return result;
		}

	WebSessionSupport ValidateSessionSupport( string argument )
		{
		// The parse ignores case, and Enum.TryParse also accepts numeric text, even for values
		// with no named member.
		if( !Enum.TryParse<WebSessionSupport>( argument, true, out var value ) )
			{
			throw new ArgumentException( "E2196-14: session support argument " + argument.Quote() + " was not valid.");
			}

		return value;
		}
	}
}
