/*
 * Declares service permission management: a configuration that holds the backing database handle,
 * and a manager that sets and checks a subject's permissions for a service and scopes on behalf of
 * a requestor, and resets them for a subject.
 */
using QUASADEX.Commands;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Security;
using QUASADEX.Database;
using QUASADEX.Interfaces;
using Security;
using QUASADEX.Logging;
using QUASADEX.Operations;
using Cube;
using Common;
using System;

namespace QUASADEX.Security.Abstract
{
	interface IServicePermissionManagerConfiguration
	{
		IDatabaseHandle Database { get; set; }
	}

	internal interface IServicePermissionManager
	{
		Object Check(IPrincipalHandle requestor, String subject, String service,
			ServicePermissionCheckParameters p, params String[] scopes);
		void Reset(IPrincipalHandle requestor, String subject);
		void Set(IPrincipalHandle requestor, String subject, String service,
			params String[] scopes);
	}
}
