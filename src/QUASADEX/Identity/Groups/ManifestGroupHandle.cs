/*
 * Group membership handle backed by a membership table that each subclass supplies. Writes go
 * through AddMember or AddMembers, which wrap table changes between two overridable hooks so a
 * subclass can veto or react to them. Reads query the table directly. Members resolves each stored
 * identity to a principal only as the sequence is enumerated.
 */
using System;
using System.Collections.Generic;

using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Elements;

using static QUASADEX.Converter.CommonConverters;

using QUASADEX.Extensions;
using QUASADEX.Identity.Abstract;
using QUASADEX.Interfaces;

namespace QUASADEX.Identity.Groups
{
	internal abstract class ManifestGroupHandle : GroupHandle, IGroupHandleMembers
	{
		#region Properties
		/// <summary>
		/// Read on each use, so a subclass can swap the table it returns.
		/// </summary>
		protected abstract IMembershipTable Table { get; }

		public override IEnumerable<IPrincipalHandle> Members { get { return GetPrincipalMembers(); } }
		#endregion
		#region Constructors
		public ManifestGroupHandle(IExecutionTarget et) : base(et) { }
		#endregion
		#region Methods
		public override void AddMember(IPrincipalHandle member, params string[] rolenames)
		{
			// The finally block pairs each OnBeforeTableModify with OnTableModified even when
			// adding fails; if the before-hook throws, neither runs.
			OnBeforeTableModify();

			try
			{
				var identity = member.GetIdentityReference();
				Table.AddMember(identity);

				// An empty rolenames array leaves the member with no roles, so it matches only
				// role-less IsMember queries.
				foreach (var role in rolenames)
					Table.AddRole(identity, role);
			}
			finally
			{
				OnTableModified();
			}
		}

		/// <summary>
		/// Members are added one at a time, so if one fails partway, the earlier ones stay in the
		/// table.
		/// </summary>
		public virtual void AddMembers(IEnumerable<GroupMemberDescriptor> members)
		{
			OnBeforeTableModify();

			try
			{
				foreach (var member in members)
					Table.AddMember(member);
			}
			finally
			{
				OnTableModified();
			}
		}

		public virtual GroupMemberCollection GetMembers(Object argument)
		{
			return Table.GetMembers(argument);
		}

		public override bool IsMember(Object argument, params string[] rolenames)
		{
			bool result;

			using (IExecutionContext ec = Target.CreateContext())
			{
				// Conversion happens inside a short-lived context; the table lookup itself needs
				// none.
				var arg = QUASADEX.Converter.CommonConverters.SecurityConverter.ConvertToIdentityReference(ec, argument);
				result = Table.IsMember(arg, rolenames);
			}

			return result;
		}

		/// <summary>
		/// No-op here; CatalogGroup0Z overrides it to queue a refresh and wait for it.
		/// </summary>
		public virtual void Refresh() { }

		private IEnumerable<IPrincipalHandle> GetPrincipalMembers()
		{
			// Resolution is lazy; unresolvable members are logged and left out instead of failing
			// the enumeration.
			foreach (var member in Table.GetMembers(null).Members)
			{
				IPrincipalHandle principal = null;
				try
				{
					principal = Target.ResolveIdentity(member.Identity);
				}
				catch (Exception e)
				{
					Warning(@"E3185-03: group member [" + member.Identity + @"] was not resolved [" + e.GetType().Name + @"].", e);
				}

				if (principal != null)
					yield return principal;
			}
		}

		/// <summary>
		/// Empty by default; CatalogGroup0Z throws here when modification is not allowed, which
		/// stops the write before the table is touched.
		/// </summary>
		protected virtual void OnBeforeTableModify() { }
		protected virtual void OnTableModified() { }
		#endregion
	}
}
