/*
 * Answers whether a user holds a permission level by caching each user's permission set, read
 * through the supervisor context's data access, for ten seconds. CheckAccess finds or creates a
 * per-user entry under the table lock, then lets that entry reload its data once expired;
 * InvalidateAccess drops entries so the next check starts from a fresh read.
 */
using System;
using System.Collections.Generic;

using Common;

namespace DRATAVEL.Security
{
	public class CubeHostAccessControl : IHostAccessControl
	{
		public CubeHostAccessControl(Network.Abstract.IFunctionCallContext supervisorfcc)
		{
			FCC = supervisorfcc;

			_usertable = new Dictionary<string, UserEntry>();
		}

		protected static bool Verbose => ClassTrace.IsTraceEnabled(typeof(CubeHostAccessControl));

		private Network.Abstract.IFunctionCallContext FCC { get; }

		#region interface IHostAccessControl

		public bool CheckAccess(IAuthorizationTicket ticket, Data.PermissionLevel level)
		{
			var username = ticket.UserName;

			UserEntry user;

			lock (_usertable)
			{   // get the user entry from the user table, creating a new one if necessary
				if (!_usertable.TryGetValue(username, out user))
				{
					user = new(this, username);
					_usertable.Add(username, user);
				}
			}

			return user.CheckAccess(level);
		}

		/// <summary>
		/// Returns true if at least one of the named users had a cached entry; names without an
		/// entry are ignored.
		/// </summary>
		public bool InvalidateAccess(IEnumerable<string> names)
		{
			bool changed = false;

			lock (_usertable)
			{   // remove the user entry from the user table
				foreach (var username in names)
					if (_usertable.Remove(username))
						changed = true;
			}

			return changed;
		}
		#endregion
		#region FIELDS

		private const double CacheInterval = 10; // seconds

		private readonly Dictionary<string, UserEntry> _usertable;

		#endregion
		#region class UserEntry

		private class UserEntry
		{
			private Lazy<Data.PermissionUserInfo> _info;
			private Lazy<HashSet<Data.PermissionLevel>> _permissions;

			public UserEntry(CubeHostAccessControl parent, string username)
			{
				this.Parent = parent;
				this.SyncRoot = new object();
				this.UserName = username;

				this.Invalidate();
			}

			private object SyncRoot { get; }
			private CubeHostAccessControl Parent { get; }

			public string UserName { get; }

			private HashSet<Data.PermissionLevel> Permissions => _permissions.Value;
			public Data.PermissionUserInfo Info => _info.Value;

			public DateTime Expires { get; private set; }

			public bool CheckAccess(Data.PermissionLevel level)
			{
				bool rv;

				DateTime now = DateTime.UtcNow;

				bool update;

				lock (SyncRoot)
				{
					// Reading Permissions forces the lazy load, which sets Expires, so a fresh
					// entry passes the expiry test; data read at 12:00:00 expires at 12:00:10, and
					// a check at 12:00:11 swaps in new lazy loaders.
					update = Permissions == null || Expires < now;
					if (update)
						Invalidate();
				}


				// This runs outside the lock, so after an invalidation the reread happens here, on
				// first access of the new lazy value.
				rv = Permissions.Contains(level);

				if (Verbose)
				{
					LogSeverity ll;

					// Severity shows whether the answer followed a reload: denials after a reload
					// log as errors, cached denials as warnings.
					if(update)
						ll = rv ? LogSeverity.Debug : LogSeverity.Error;
					else
						ll = rv ? LogSeverity.Verbose : LogSeverity.Warning;

					Log.Create(ll)
						.WithHeader("M4937-15: CUBE access " + (rv ? "granted" : "denied")
						+ " to " + UserName.Quote() + " level " + level.ToString() + ":")
						.WithFormattedData(Info)
						.Submit();
				}

				return rv;
			}

			private void Invalidate()
			{
				// Only loaders that have already produced a value are replaced, so one not yet
				// evaluated is kept; the constructor's call creates both.
				if (_info == null || _info.IsValueCreated)
					_info = new Lazy<Data.PermissionUserInfo>(ValidateUserInfo);

				if (_permissions == null || _permissions.IsValueCreated)
					_permissions = new Lazy<HashSet<Data.PermissionLevel>>(ValidatePermissions);
			}

			private Data.PermissionUserInfo ValidateUserInfo()
			{
				var info = Parent.FCC.DA.PermissionsRead(UserName);

				Expires = DateTime.UtcNow.AddSeconds(CacheInterval);

				return info;
			}

			private HashSet<Data.PermissionLevel> ValidatePermissions()
			{
				return new HashSet<Data.PermissionLevel>(Info.Permissions);
			}
		}
		#endregion
	}
}
