/*
 * Stores DIGID state in a database. Pairing preferences for each acceptor and inviter go into
 * DIGID_ACCEPTOR_INVITER_PREFERENCES, and access tokens are written through a stored procedure.
 * Service endpoints are read back through another stored procedure. Each call opens its own
 * command context on a connection from the database handle and disposes it before returning.
 * Statement tracing is tied to this class's trace switch.
 */
namespace Communication.Server.DIGID.Preferences
{
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;

using QUASADEX;
using QUASADEX.Interfaces;
using QUASADEX.Language;
using QUASADEX.Security;

using Common;
using Common.Data;
using Communication.Server.DIGID.Messages;
using Communication.Server.DIGID.Exceptions;
using Security.OAuth;

using Communication.Server.DIGID.Abstract;
using Communication.Server.DIGID.Commands;
using Communication.Server.DIGID.CA;

internal class DatabasePreferenceRepository : PreferenceRepository
{
	private const string KeyCondition = "Acceptor = @Acceptor and Inviter = @Inviter and PreferenceKey = @Key";

	public IDatabaseHandle Database { get; }
    
	public DatabasePreferenceRepository(IDatabaseHandle database)
		: base(database . Target)
	{
		Database = database;
	}

	/* -- Factory interface -- */

	protected bool ShowSQL
	{
		get
		{
			return ClassTrace.IsTraceEnabled(typeof(DatabasePreferenceRepository));
		}
	}

	/// <summary>
	/// Logs only when class tracing is on. The log is verbose for normal statements and a warning
	/// when an error is passed; it includes the command text, the context's debug form and any
	/// extra data.
	/// </summary>
	protected void TraceSQL(DbCommandContext db, Exception error = null, params object[] data)
	{
		if(ShowSQL)
		{
			var log = Log.Create(error == null ? LogSeverity.Verbose : LogSeverity.Warning);
			log	. WithHeader("M4652-05: DIGID repository ["+db.Command.CommandText+"]:")
				. WithData(db.ToDebugString())
				. WithExceptionData(error)
				. WithData(data)
				. Submit();
		}
	}

	public override StereoType GetKind()
	{
		return new DigidDatabasePreferenceRepositoryStereoType();
	}

    /// <summary>
    /// Setting for each acceptor-inviter pair. 
    /// Key should be prefixed by the inviting package name + ":" when key is managed by that package only.
    /// </summary>
    /// <returns>preference container or null</returns>
    public override AcceptorInviterPreference GetAcceptorInviterPreference(string acceptor, string inviter)
	{ 
		AcceptorInviterPreference ret = null;

		if(ReadPreferenceValue(acceptor, inviter, "skip-pairing-confirmation") != null)
		{
			ret = new AcceptorInviterPreference { SkipPairingConfirmation = true };
		}

		return ret;
	}

	/// <summary>
	/// Only acceptor-inviter preferences are supported. True writes "1" and false passes null,
	/// which deletes the row, so the read side sees no preference again.
	/// </summary>
	public override void SetPreference(string acceptor, string inviter, AcceptorPreference preference)
	{
		if(preference is AcceptorInviterPreference acceptorInviterPreference)
		{
			WritePreferenceValue(acceptor, inviter, "skip-pairing-confirmation", acceptorInviterPreference.SkipPairingConfirmation ? "1" : null);
		}
		else
		{
			throw new NotImplementedException($"E2984-27: preference [{preference}] was not supported.");
		}
	}

    /// <param name="requestedname">the qualified name of a party that has issued this access token.</param>
    public override AccessToken CreateAccessToken(byte[] sessionkey, string requestedname, params string[] services)
	{
		string accesstoken = null;
		Exception error = null;
		DbCommandContext db = null;
		var stamp = UniqueTimeSource.GetUniqueTime();
		var ttl = 3600;

		if(!services.Any())
		{
			throw new ArgumentException("E4652-06: DIGID access-token request requires a service-name.");
		}
		if(!NameValidation.IsQualifiedName(requestedname))
		{
			throw new ArgumentException("E4652-07: DIGID requested name is malformed.");
		}
		var entropy = new byte[32];
		RandomNumberGenerator.Create().GetBytes(entropy);
		accesstoken = new[] { sessionkey.ToBase32(), requestedname, services.ToSeparatorList(":"), stamp.ToString("O"), entropy.ToBase32() }
			. ToSeparatorList(":") . ToSHA256() . To20String();

		db = OpenDatabase();
		try
		{
			foreach(var servicename in services)
			{
				db . PrepareProcedure("DIGID_P_WriteAccessToken");
				db . AddParameter("AccessToken", accesstoken);
				db . AddParameter("NameGranted", requestedname);
				db . AddParameter("ServiceName", servicename);
				db . AddDateTimeParameter("Timestamp", stamp);
				db . AddParameter("SessionKey", sessionkey);
				db . AddParameter("TTL", ttl);
				TraceSQL(db);
				db . Command.ExecuteNonQuery();
			}
		}
		catch(Exception x)
		{
			error = x;
			// The error is rethrown with its stack trace kept; the finally block still disposes
			// the context.
			throw x.PreserveStackTrace();
		}
		finally
		{
			db.Dispose();
		}
		return new AccessToken
		{
			access_token = accesstoken,
			expires_in = ttl
		};
	}

	/// <summary>
	/// Reads every result set the procedure returns. Rows are keyed by the service name in column
	/// 1, and only the first endpoint seen for a name is kept. So if two rows name "mail", the
	/// later one is ignored. Column 0 is not read.
	/// </summary>
	public override List<HandshakeServiceBinding> GetServiceEndPoints(string domain, string service)
	{
		var ret = new Dictionary<string, HandshakeServiceBinding>();
		List<HandshakeServiceBinding> list;

		using (var db = OpenDatabase())
		{
            db.PrepareProcedure("DIGID_P_ServiceEndpointsRead");
            db.AddParameter("DomainName", domain);
            db.AddParameter("ServiceName", service);
			using(var rs = db.Command.ExecuteReader())
			{
				do
				{
					while (rs.Read())
					{
						var name = rs.ReadString(1);

						if(!ret.ContainsKey(name))
						{
							var pkg = new HandshakeServiceBinding();
							pkg.service = name;
							pkg.endpoint = rs.ReadString(2);

							ret.Add(name, pkg);
						}
					}
				}
				while (rs.NextResult());
			}
			list = ret.Values.ToList();
			TraceSQL(db, null, ObjectDebugFormatter.ToDebugString(list));
		}
		return list;
	}

	/* -- implementation -- */

	DbCommandContext OpenDatabase()
	{
		return new DbCommandContext(Database.GetConnection(), true);
	}

	/// <summary>
	/// A non-null value runs one T-SQL batch that inserts the row, or updates it when it exists,
	/// setting T0 and T1 to the same tick value on insert and only T1 on update. A null value
	/// deletes the row instead.
	/// </summary>
	void WritePreferenceValue(string acceptor, string inviter, string key, string value)
	{
		using(var db = new DbCommandContext(Database.GetConnection(), true))
		{
			var sql = (value != null)
				? "declare @id int select @id = ID from DIGID_ACCEPTOR_INVITER_PREFERENCES where Acceptor = @Acceptor and Inviter = @Inviter and PreferenceKey = @Key " +
				  "if @id is null " +
				  "  insert DIGID_ACCEPTOR_INVITER_PREFERENCES(Acceptor, Inviter, PreferenceKey, PreferenceData, T0, T1)   values (@Acceptor, @Inviter, @Key, @Value, @T, @T) " +
				  "else " +
				  "  update DIGID_ACCEPTOR_INVITER_PREFERENCES    set PreferenceData = @Value, T1 = @T   where Acceptor = @Acceptor and Inviter = @Inviter and PreferenceKey = @Key"
				: "delete DIGID_ACCEPTOR_INVITER_PREFERENCES where Acceptor = @Acceptor and Inviter = @Inviter and PreferenceKey = @Key";
			db.PrepareSQL(sql);
			db.AddParameter("Acceptor", acceptor);
			db.AddParameter("Inviter", inviter);
			db.AddParameter("Key", key);
			db.AddParameter("T", UniqueTimeSource.GetUniqueTime().Ticks);
			db.AddParameter("Value", value);

			db.Command.ExecuteNonQuery();
		}
	}

	/// <summary>
	/// Returns null when no row matches; if several rows match, the last one read wins.
	/// </summary>
	string ReadPreferenceValue(string acceptor, string inviter, string key)
	{
		string ret = null;
		using (var db = new DbCommandContext(Database.GetConnection(), true))
		{
			db.PrepareSQL("select PreferenceData from DIGID_ACCEPTOR_INVITER_PREFERENCES where Acceptor = @Acceptor and Inviter = @Inviter and PreferenceKey = @Key");
			db.AddParameter("Acceptor", acceptor);
			db.AddParameter("Inviter", inviter);
			db.AddParameter("Key", key);

			using(var rs = db.Command.ExecuteReader())
			{
				while (rs.Read())
				{
					ret = rs.GetString(0);
				}
			}
		}
		return ret;
	}

	/// <summary>
	/// Returns 16 bytes from a fresh random number generator.
	/// </summary>
	byte[] CreateNonce()
	{
		var ret = new byte[16];
		RandomNumberGenerator.Create() . GetBytes(ret);
		return ret;
	}

}
}
