/*
 * Settings for a shell HTTP handler. UserInterface and ContentNamespace are delegates that start
 * null, so a consumer must check them before invoking them.
 */
using System;

using QUASADEX.Commands;
using QUASADEX.Interfaces;

using Common;
using Security;

namespace QUASADEX.Interfaces.Factory
{
	public class ShellHttpHandlerParameters
	{
		public bool IsSupervisor;

		public ISecurityPrincipal ServerIdentity;
		public ITargetSessionInstaller Installer;

		public Func<ContentSpecifier> UserInterface = null;

		public Func<INamespaceHandle> ContentNamespace = null;
	}
}
