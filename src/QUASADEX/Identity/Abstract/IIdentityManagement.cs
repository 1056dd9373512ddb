/*
 * Declares the identity-management contracts. These cover callbacks an identity entry uses to
 * register qualifier entries, names and notifications with its manager, and entries that expose a
 * principal and its handles. They also cover membership tables that add members and roles and
 * check membership against required roles, host activation that registers contexts and validates
 * activation codes, and information entries that collect query results, record completion or
 * errors and report changes through a callback.
 */
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Elements;
using QUASADEX.Interfaces;
using QUASADEX.Identity;
using QUASADEX.Identity.Information;
using QUASADEX.Identity.Manager;
using Common;
using System;
using System.Collections.Generic;

namespace QUASADEX.Identity.Abstract
{
	internal interface IIdentityManagerToEntry : IIdentityManager
	{
		void AddQualifierEntry(String name, IIdentityEntry entry);
		void SetEntryName(String name, IdentityKeyEntry kentry, Boolean add);
		void TriggerNotification(IIdentityEntry kentry, StereoTypes.NotificationStereoType notifykind);
	}

	public interface IIdentityEntry
	{
		IPrincipalHandle Principal { get; }

		IEnumerable<IPrincipalHandle> GetHandles();
	}

	internal interface IMembershipTable
	{
		DateTime LastModified { get; }

		void AddMember(IIdentityReference argument);
		void AddMember(GroupMemberDescriptor member);
		void AddRole(IIdentityReference identifier, String role);
		GroupMemberCollection GetMembers(Object argument = null);
		Boolean IsMember(IIdentityReference argument, params String[] requirerolenames);
	}

	internal interface IHostActivationManager : global::Security.IActivationManager
	{
		Boolean IgnoreMailDeliveryFailure { get; }

		void RegisterContext(String name, String ac, Object context, Double duration);
		Boolean ValidateActivationCode(Object context, String ac);
	}

	public interface IInformationEntry
	{
		InformationKey Key { get; }
		DateTime LastCompleted { get; }
		IEnumerable<Object> Results { get; }
		ObjectState State { get; }

		Boolean AddUpdate(Object element);
		void CompleteQuery();
		void SetError(Exception ex);
	}

	internal interface IInformationManagerCallback
	{
		void NotifyInformationEntryChanged(IInformationEntry entry);
	}
}
