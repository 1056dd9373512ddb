/*
 * Holds group members in a case-insensitive dictionary keyed by a derived string. Each entry keeps
 * the identity, its reference kind and a set of role names. Every public method wraps its work in
 * a LockHolder. The holder enters a monitor on the dictionary, and on dispose it stamps
 * LastModified if the change flag was raised. Key derivation is shared by storing and by lookup: a
 * stored member lives under its first derived key, while IsMember tries every derived key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using QUASADEX.Commands.Identity.Elements;

using QUASADEX.Identity.Abstract;
using QUASADEX.Interfaces;

using Common;

namespace QUASADEX.Identity.Groups
{
	/// <remarks>
	/// Identities encoded as Fingerprint-Key and #QualifiedNames must match exactly.
	/// </remarks>
	internal class MembershipTable : IMembershipTable
	{
		#region Properties
		public DateTime LastModified { get; private set; }
		#endregion
		#region Constructors
		public MembershipTable()
		{
			_members = new Dictionary<string, MemberEntry>(StringComparer.InvariantCultureIgnoreCase);
		}
		#endregion
		#region Methods
		/// <summary>
		/// Readers and writers enter the same exclusive monitor, whatever the flag passed in.
		/// </summary>
		private void AcquireLock(Boolean writing)
		{
			Monitor.Enter(_members);
		}

		private void ReleaseLock(Boolean writing)
		{
			try
			{
				// fix (as of UniqueTime v3.1.4069.18) UniqueTime may return same value twice
				// when clock is lagging, as workaround track modification via boolean flag.
				if (_modified)
				{
					// LastModified advances at most once per lock hold, and only if something was
					// actually added.
					LastModified = UniqueTimeSource.GetUniqueTime();
					_modified = false;
				}
			}
			finally
			{
				// The monitor is released in finally, so a failure in the time source cannot leave
				// the table locked.
				Monitor.Exit(_members);
			}
		}

		public void AddMember(IIdentityReference argument)
		{
			using (new LockHolder(this, true))
				GetMemberEntry(argument, true);
		}

		public void AddMember(GroupMemberDescriptor member)
		{
			using (new LockHolder(this, true))
			{
				var entry = GetMemberEntry(member.Identity, true);
				// The OR keeps the flag raised if any single role was new.
				foreach (var role in member.Roles.Select(r => r.RoleName))
					_modified |= entry.Roles.Add(role);
			}
		}

		public void AddRole(IIdentityReference identifier, String role)
		{
			using (new LockHolder(this, true))
				_modified = GetMemberEntry(identifier, true).Roles.Add(role);
		}

		public GroupMemberCollection GetMembers(Object argument)
		{
			var ri = new GroupMemberCollection();

			using (new LockHolder(this, false))
				ri.Members = _members.Values.Select(ConvertToMemberInfo).ToList();

			return ri;
		}

		public Boolean IsMember(IIdentityReference argument, params string[] rolenames)
		{
			MemberEntry entry;

			bool result = false;
			// A null role list counts as empty, which means membership alone is enough.
			rolenames = rolenames ?? new string[0];

			// Keys are derived before the lock is taken. An identity with neither a qualified name
			// nor a key id throws ArgumentException here.
			String[] keys = DeriveKeys(argument).ToArray();

			using (new LockHolder(this, false))
			{
				foreach (var key in keys)
				{
					if (_members.TryGetValue(key, out entry))
					{
						// When roles are requested, one shared role is enough. For example, asking
						// for "admin" or "editor" matches an entry holding only "editor".
						result = 0 == rolenames.Length || rolenames.Any(r => entry.Roles.Contains(r));
						if (result)
							break;
					}
				}
			}

			return result;
		}

		private GroupMemberDescriptor ConvertToMemberInfo(MemberEntry entry)
		{
			return new GroupMemberDescriptor
			{
				Identity = entry.Identity,
				Roles = entry.Roles.Select(r => new GroupMemberRole(r)).ToList(),
				Kind = entry.Kind
			};
		}

		/// <remarks>
		/// Produces fully and partially (key-id) qualified identity references.
		/// </remarks>
		IEnumerable<String> DeriveKeys(IIdentityReference argument)
		{
			// A qualified name takes precedence over a key id when both are set.
			if (null != argument.QualifiedName)
			{
				// The split happens at the first '/' only. For example, "org/ABC/x" yields
				// "$keyid:ABC/x" and then the full name.
				string[] parts = argument.QualifiedName.Split(new[] { '/' }, 2);

				if (1 < parts.Length)
				{
					yield return DeriveKeyFromKeyIdentifier(parts[1]);
				}

				yield return argument.QualifiedName;
			}
			else if (null != argument.KeyID)
			{
				yield return DeriveKeyFromKeyIdentifier(argument.KeyID);
			}
			else
			{
				throw new ArgumentException(@"E3184-21: identity reference is missing required elements.");
			}
		}

		string DeriveKeyFromKeyIdentifier(String argument)
		{
			return "$keyid" + ':' + argument;
		}

		MemberEntry GetMemberEntry(IIdentityReference argument, bool createif)
		{
			// Only the first key is used for storage, so "org/ABC" is stored under "$keyid:ABC"
			// with kind KeyIdentifier. A later IsMember call with key id ABC finds that entry.
			String key = DeriveKeys(argument).First();

			if (!_members.TryGetValue(key, out MemberEntry result) && createif)
			{
				result = new MemberEntry(argument, key.StartsWith("$keyid:") ? GroupMemberReferenceKind.KeyIdentifier : GroupMemberReferenceKind.QualifiedName);
				_members.Add(key, result);
				_modified = true;
			}

			return result;
		}
		#endregion
		#region Fields
		bool _modified;
		readonly Dictionary<String, MemberEntry> _members;
		#endregion
		#region Types
		private class MemberEntry
		{
			#region Properties
			public IIdentityReference Identity { get; }
			public GroupMemberReferenceKind Kind { get; }
			public HashSet<String> Roles { get; }
			#endregion

			#region Constructors
			public MemberEntry(IIdentityReference identity, GroupMemberReferenceKind kind)
			{
				this.Kind = kind;
				this.Identity = identity;
				// The role set uses the default ordinal comparer, so role names are case-sensitive
				// even though member keys are not.
				this.Roles = new HashSet<string>();
			}
			#endregion
		}

		/// <summary>
		/// Ties lock acquisition to a using block, so the monitor is released and LastModified is
		/// updated even when the body throws.
		/// </summary>
		private class LockHolder : IDisposable
		{
			#region Properties
			public MembershipTable Parent { get; }

			public bool Writing { get; }
			#endregion

			#region Constructors
			public LockHolder(MembershipTable parent, bool writing)
			{
				Parent = parent;
				Writing = writing;
				Parent.AcquireLock(Writing);
			}
			#endregion

			#region Methods
			public void Dispose() { Parent.ReleaseLock(Writing); }
			#endregion
		}
		#endregion
	}
}
