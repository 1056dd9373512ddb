/*
 * Turns a security principal into name claims. A null principal yields the anonymous claim. A
 * trusted principal also yields its full name and a chain of group memberships peeled from its
 * domain.
 */
using Common;
using Security.Tickets;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Security
{
	public static class AuthenticatedNameFactory
	{
		public static AuthenticatedName GetFirstName(ISecurityPrincipal principal = null)
		{
			if (principal == null) return CreateAnonymous();

			if (principal.IsTrustedName)
				return new AuthenticatedTrustedName { Name = principal.Name };
			else
				return new AuthenticatedAnonymousName { Name = principal.Name };
		}

		public static IEnumerable<AuthenticatedName> GetNames(ISecurityPrincipal principal)
		{
			yield return GetFirstName(principal);
			if ((principal != null) && (principal.IsTrustedName))
			{
				yield return new AuthenticatedAnonymousName { Name = principal.GetFullName() };

				var remains = principal.Name;

				while (true)
				{
					if (NameValidation.ValidateEmailName(remains))
					{
						var parts = remains.Split('@');
						remains = parts[1];
						yield return new GroupMembership { Name = remains };
						continue;
					}
					if (NameValidation.ValidateHostName(remains))
					{
						var parts = remains.Split('.');
						if (parts.Length > 2)
						{
							remains = parts.Skip(1).ToSeparatorList(".");
							yield return new GroupMembership { Name = remains };
							continue;
						}
					}
					break;
				}
			}
		}

		public static AuthenticatedName CreateAnonymous()
		{
			return new AnonymousName { Name = "anonymous" };
		}
	}
}
