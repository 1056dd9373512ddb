/*
 * Checks and translates key-store requests. A location becomes a text label, a key-store
 * identifier becomes KeyStoreParameters whose configuration and path depend on the qualifier type,
 * and a caller is checked for general-impersonation trust. Directories come from a namespace
 * handle's URI or from the target's platform directory for user or device stores, which is created
 * if absent. Unsupported input fails with an ArgumentException, NotSupportedException or
 * NotImplementedException carrying a coded message.
 */
using System;
using QUASADEX.Commands.Platform;
using QUASADEX.Commands.Security;
using QUASADEX.Diagnostics;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Security.Configuration;
using QUASADEX.Security.Implementation.SecurityHandle;
using QUASADEX.StereoTypes.Trust;
using QUASADEX.Trust;
using Security.Configuration;
using Security.Exceptions;
using Security.Interfaces;
using Security.Interfaces.KeyStores;
using Common;

namespace QUASADEX.Security.Implementation.Supervisor
{
	internal abstract class KeyStoreSupervisor03Validation : KeyStoreSupervisor00Abstract
	{
		//=====================================================  VALIDATION

		#region Constructors
		public KeyStoreSupervisor03Validation(IExecutionTarget et) : base(et)
		{ 
		}
		#endregion

		#region Protected functions

		/// <summary>
		/// Null gives "implicit", an object with a URI gives that URI, "." gives "default", any
		/// other string comes back unchanged, and any other type throws E2142-17.
		/// </summary>
		protected string ValidateLocation(object location)
		{
			if(location == null)
				return "implicit";

			if(location is IObjectWithURI handle)
				return handle.URI;

			if(location is string str)
			{
				switch(str)
				{
					case ".":
						return "default";
					default:
						return str;
				}
			}

			throw new ArgumentException("E2142-17: key-store location must have an URI, argument [" + location + "] has not.");
		}

		/// <summary>
		/// The qualifier is tested by type, in order; only user, device and file-system stores get
		/// a path, and temporary stores get a bare configuration.
		/// </summary>
		protected KeyStoreParameters ValidateKeyStoreParameters(KeyStoreIdentifier id)
		{
			var parameters = default(KeyStoreParameters);

			if(id.Qualifier is UserKeyStoreSpecifier)
			{
				parameters = new KeyStoreParameters(new UserKeyStoreConfiguration());
				parameters.Path = GetDirectoryLocation(id);
			}

			else if(id.Qualifier is DeviceKeyStoreSpecifier)
			{
				parameters = new KeyStoreParameters(new DeviceKeyStoreConfiguration());
				// Device stores always use the platform device directory, so any explicit location
				// is refused with E2142-22.
				parameters.ProtectionFactory = KeyStoreConfigurationDefaults.CreateDeviceProtection();

				if(id.Location != null) throw new ArgumentException("E2142-22: location cannot be specified for device key-store.");
				parameters.Path = GetDirectory(id.Qualifier);
			}

			else if(id.Qualifier is TemporaryKeyStoreSpecifier)
			{
				parameters = new KeyStoreParameters(new TemporaryKeyStoreConfiguration());
			}

			else if(id.Qualifier is CollectionKeyStoreSpecifier)
			{
				throw new NotImplementedException("R3790-03: open [CollectionKeyStoreSpecifier] was not supported.");
			}

			else if(id.Qualifier is FileSystemKeyStoreSpecifier)
			{
				//  for now, all file-system key-stores are treated the same as user key-stores

				parameters = new KeyStoreParameters(new UserKeyStoreConfiguration()).Clone();
				// The location is cast to string, so a location that is not a string throws
				// InvalidCastException, and a null location leaves Path null.
				parameters.Path = (string)id.Location;
			}

			else
			{
				throw new ArgumentException("E2142-23: unsupported key store specifier [" + id.Qualifier + "].");
			}

			// Temporary stores have no path, so the path is logged only for the other kinds and
			// only when Verbose is on.
			if(!parameters.Configuration.IsTemporary && Verbose) Log.CreateStatus().WithEventCode(this, "GetCollection").WithHeader("M2142-24: key store [{0}] using path {1}.", id.Qualifier, parameters.Path.Quote()).Submit();
			return parameters;
		}

		/// <summary>
		/// Requires a calling principal, or throws E2173-15, and asks the target to qualify that
		/// principal for GeneralImpersonation; any answer that is not an AcceptStatement, null
		/// included, throws E2174-09.
		/// </summary>
		protected void ValidateCollectionAccess(IExecutionContext ec, string uri, string name)
		{
			//
			//  We use the caller principal
			//
			var caller = ec.GetCallingPrincipal() ?? throw new ArgumentException("E2173-15: caller required for key-store container access.");

			var statement = ec.Target.QualifyTrust(caller, new GeneralImpersonation());
			if(!(statement is AcceptStatement))
				throw new RemoteKeyStoreException($"E2174-09: caller {caller.Name.Quote()} key-store access denied, the caller was not given the general-impersonation trust.", null);
		}

		#endregion

		#region Privates

		/// <summary>
		/// Reached only for user stores. A null location uses the user platform directory through
		/// GetDirectory, a namespace handle supplies its URI, and anything else throws E2142-25.
		/// The chosen directory is logged at debug level every time.
		/// </summary>
		private string GetDirectoryLocation(KeyStoreIdentifier id)
		{
			string dir;

			//
			//  We are opening with an implicit location, which can only be person or machine.
			//
			if(id.Location == null)
			{
				dir = GetDirectory(id.Qualifier);
			}

			//
			//  We are given a location, which needs to be a namespace handle.
			//
			else if(id.Location is INamespaceHandle handle)
			{
				dir = handle.URI;
			}

			else throw new NotSupportedException("E2142-25: directory location [" + id.Location + "] is not supported.");

			Log.Debug("M3790-05: using security directory " + dir.Quote() + ".");
			return dir;
		}

		/// <summary>
		/// Only user and device specifiers map to a directory specifier; any other specifier throws
		/// E2577-15.
		/// </summary>
		private string GetDirectory(KeyStoreSpecifier storespec)
		{
			SecurityDirectorySpecifier dirspec;

			if(storespec is UserKeyStoreSpecifier)
			{
				dirspec = new UserSecurityDirectorySpecifier();
			}
			else if(storespec is DeviceKeyStoreSpecifier)
			{
				dirspec = new DeviceSecurityDirectorySpecifier();
			}
			else throw new ArgumentException($"E2577-15: key store directory [{storespec}] was not accepted.");

			var dir = Target.GetPlatformDirectory(dirspec);
			// Created when missing, so callers are handed a directory that exists on disk.
			if(!System.IO.Directory.Exists(dir)) System.IO.Directory.CreateDirectory(dir);
			return dir;
		}
		#endregion
	}
}
