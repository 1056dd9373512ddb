/*
 * Supplies the default access control for catalog import. On the first read of
 * DefaultAccessControl, it logs a restraint notice, builds an ACL granting read access to
 * "anonymous", and converts it to a resident ACL through the security converter with EC. The Lazy
 * caches the result, so the notice and the conversion happen once per agent.
 */
using Common;
using QUASADEX.Converter;
using QUASADEX.Commands.Security;
using QUASADEX.Interfaces;
using System;

namespace QUASADEX.Catalog.Import.Implementation
{
	//=============================================================================
	internal abstract class CatalogImportAgent090AccessControl : CatalogImportAgent080Results
	{
		private readonly Lazy<AccessControlSpecifier> _defaultacl;
		
		//=====================================================================
		public override AccessControlSpecifier DefaultAccessControl => _defaultacl.Value;

		//=====================================================================
		public CatalogImportAgent090AccessControl()
		{
			_defaultacl = new Lazy<AccessControlSpecifier>(ValidateDefaultACL);
		}
		
		//=====================================================================
		private AccessControlSpecifier ValidateDefaultACL()
		{
			Log.Restraint("R2915-03: catalog import is using default ACL, anonymous access granted.");
			var commands = new AccessControlSpecifier().WithReadAccess("anonymous");
			// The converted ACL, not the plain specifier, is what DefaultAccessControl returns.
			commands = CommonConverters.SecurityConverter.ConvertToResidentACL(EC, commands);
			return commands;
		}
	}
}
