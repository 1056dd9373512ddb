using System;
using System.Data;
using System.Collections.Generic;

using Security;

using Common;
using Common.Data;

using QUASADEX.Commands;
using QUASADEX.Extensions;
using QUASADEX.Exceptions;
using QUASADEX.Operations;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes.Managers;
using QUASADEX.Interfaces.Factory;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Security.Report;


namespace QUASADEX.Security.Authority
{
	/// <summary>
	/// Writes authority reports to database procedures and reads them back, keeping one cached
	/// certificate id for each authority handle.
	/// </summary>
	class AuthorityLogDatabaseHandle : AuthorityLogHandle, IAuthorityLogDatabaseHandle, IAuthorityLogQuery
	{
		private readonly IDatabaseHandle _db;
		/// <summary>
		/// Lazy values let the registration run outside the lock, and it runs at most once for each
		/// authority until it succeeds.
		/// </summary>
		private readonly Dictionary<IAuthorityHandle, Lazy<Int32>> _idmap;

		public AuthorityLogDatabaseHandle (IDatabaseHandle db) : base (db.Target) 
		{
			_db = db;
			_idmap = new Dictionary<IAuthorityHandle, Lazy<Int32>>();
		}

		public override StereoType GetKind()
		{
			return new DatabaseAuthorityLogStereoType();
		}

		/// <summary>
		/// Create a log record that corresponds to this report.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="argument"></param>
		public override void Report (IAuthorityHandle sender, AuthorityReport argument)
		{
			Object publishcert = null;
			// The authority is resolved before the database context is opened, because the lazy
			// registration opens its own context.
			Int32 authoritycert = ValidateAuthority (sender);

			using (var dbc = CreateDatabaseContext())
			{
				// Only publish reports register a client certificate (kind 2); for other reports
				// the Client parameter stays null.
				if (argument is AuthorityPublishReport)
				{
					publishcert = 
						CaptureCertificate (dbc, 2, ((AuthorityPublishReport)argument).Principal);
				}
				dbc.PrepareProcedure ("AUTHORITY_E_LOG_WRITE");
				dbc.AddParameter ("T", UniqueTimeSource.GetUniqueTime().Ticks);
				dbc.AddParameter ("Authority", authoritycert);
				dbc.AddParameter ("Client", publishcert);
				dbc.AddParameter ("RC", argument.GetType().Name);
				// The fields that are specific to a report type are passed as null when the
				// argument is not that type.
				dbc.AddParameter ("Severity", (int)argument.Severity);

				var ac = argument as AuthorityCertificateReport;
				dbc.AddParameter ("Subject", ac?.AuthenticatedName);
				dbc.AddParameter ("Context", ac?.ContextIdentifier);
				dbc.AddParameter ("KeyIdentifier", (argument as AuthorityPublishReport)?.KeyIdentifier);
				dbc.AddParameter ("Report", null);
				dbc.Command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Query the log connection.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="searchargument"></param>
		/// <returns></returns>
		public IEnumerable<Object> Query (IAuthorityHandle sender, Object searchargument)
		{
			List<Object> r;
			Int32 authoritycert = ValidateAuthority (sender);

			r = new List<Object>();
			using (var dbc = CreateDatabaseContext())
			{
				dbc.PrepareProcedure ("AUTHORITY_E_LOG_READ");
				dbc.AddParameter ("Authority", authoritycert);
				using (var dbr =dbc.Command.ExecuteReader ())
				{
					while (dbr.Read())
					{
						// Only column 1 of each row is returned, so an empty log gives an empty
						// list rather than null.
						r.Add (dbr.ReadBinary (1, false));
					}
				}
			}
			return r;
		}

		#region implementation

		/// <summary>
		/// Return the authority certificate key that corresponds to the sender.
		/// </summary>
		/// <param name="authority"></param>
		/// <returns></returns>
		private Int32 ValidateAuthority (IAuthorityHandle authority)
		{
			Lazy<Int32> r;

			// The lock covers only the map lookup and insert, so concurrent callers share one Lazy
			// for each authority.
			lock (_idmap)
			{
				if (!_idmap.TryGetValue (authority, out r))
				{
					r = new Lazy<Int32> (() => 
					{
						using (var dbc = CreateDatabaseContext())
						{
							return CaptureCertificate (dbc, 0, authority.Identity);
						}
					});
					_idmap.Add (authority, r);
				}
			}
			// If the registration throws, the entry is removed so that a later call for the same
			// authority runs the registration again.
			try
			{
				return r.Value;
			}
			catch
			{
				lock (_idmap)
				{
					Lazy<Int32> current;
					if (_idmap.TryGetValue (authority, out current) && current == r)
						_idmap.Remove (authority);
				}
				throw;
			}
		}

		/// <summary>
		/// Capture the certificate of the principal and return the certificate id.
		/// </summary>
		/// <param name="c"></param>
		/// <param name="kind"></param>
		/// <param name="p"></param>
		/// <returns></returns>
		private Int32 CaptureCertificate (DbCommandContext c, Int32 kind, ISecurityPrincipal p)
		{
			// Authorities are registered with kind 0 and publish clients with kind 2; the cast
			// expects the procedure to return an Int32 id.
			c.PrepareProcedure ("AUTHORITY_E_REGISTER");
			c.AddParameter ("T", UniqueTimeSource.GetUniqueTime().Ticks);
			c.AddParameter ("KeyIdentifier", p.KeyID);
			c.AddParameter ("PrimaryName", p.Certificate.UPN);
			c.AddParameter ("CertData", p.Certificate.GetBytes());
			c.AddParameter ("Kind", kind);
			return (Int32)c.Command.ExecuteScalar();
		}

		/// <summary>
		/// Every call opens a fresh connection from the database handle.
		/// </summary>
		private DbCommandContext CreateDatabaseContext() => new DbCommandContext (_db.GetConnection(), true);

		#endregion
	}
}
