/*
 * Wraps a key store manager handed in by the caller as a key store database container. The owner
 * and the URI are fixed once, in the constructor. The owner is the execution target's default
 * identity, and the URI is built from the manager's string form. The AcquireKeyStoreManager
 * override gives the base collection that same wrapped manager.
 */
using System;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Converter;
using QUASADEX.Interfaces.Factory;
using QUASADEX.Security.Implementation.KeyStoreCollection;
using QUASADEX.StereoTypes.Managers;
using Common;
using Security;
using Security.Interfaces;

namespace QUASADEX.Security.Containers
{
	/// <summary>
	/// A container that is derived from an underlying local key store manager.
	/// </summary>
	internal class LocalKeyStoreContainer : KeyStoreCollection0Z, IKeyStoreDatabaseContainer
	{
		private readonly IKeyStoreManager _collection;
		private readonly IPrincipalHandle _owner;
		private readonly string _uri;

		/// <summary>
		/// Resolved from ObjectFactory each time it is read, not cached. SecurityConverter below
		/// works the same way.
		/// </summary>
		protected IIdentityConverter IdentityConverter
		{
			get { return ObjectFactory.GetService<IIdentityConverter>(); }
		}

		protected ISecurityConverter SecurityConverter
		{
			get { return ObjectFactory.GetService<ISecurityConverter>(); }
		}

		protected override ISecurityPrincipal Owner
		{
			get { return _owner; }
		}

		public override string URI
		{
			get { return _uri; }
		}

		public LocalKeyStoreContainer(IExecutionTarget et,
			IKeyStoreManager collection) : base(et)
		{
			_collection = collection ?? throw new ArgumentNullException();

			_owner = et.GetDefaultIdentity();

			// The string concatenation calls the manager's ToString. The URI is therefore only as
			// distinct as that text.
			_uri = "quasadex:security:LocalKeyStoreContainer:" + collection;
		}

		public override StereoType GetKind()
		{
			return new LocalKeyStoreManagerStereoType();
		}

		/// <summary>
		/// Always returns the instance passed to the constructor. It is never null, because the
		/// constructor rejects null.
		/// </summary>
		protected override IKeyStoreManager AcquireKeyStoreManager() => _collection;
	}
}
