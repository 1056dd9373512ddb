/*
 * Exposes a remote certificate authority and a remote signer through local interfaces.
 * DSASignerProxy sends signing to the remote signer but verifies against the local principal's key
 * store. RemoteAuthorityHandle wraps an authority connector that it initializes with a temporary
 * key store opened during construction, and builds per-caller connectors from it. Authority logs
 * and certificate search throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUASADEX.Commands;
using QUASADEX.Commands.Identity;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Handles;
using QUASADEX.Serialization;
using QUASADEX.StereoTypes;
using QUASADEX.Commands.Security;
using Common;
using Security;
using Security.Interfaces.KeyStores;

namespace QUASADEX.Security.Remoting
	{
	/// <summary>
	/// Only signing goes to the remote side; the local handle is used just for verification.
	/// </summary>
	internal class DSASignerProxy : IDSASigner
		{
		private readonly IRemotePrincipalHandle _local;
		private readonly IDSASigner _remote;

		public DSASignerProxy(IRemotePrincipalHandle local, IDSASigner remote)
			{
			_local = local;
			_remote = remote;
			}

		public void DSASign(byte[] m, Key key, out byte[] rout, out byte[] sout)
			{
			_remote.DSASign(m, key, out rout, out sout);
			}

		public bool DSAVerify(byte[] m, Key key, byte[] rin, byte[] sin)
			{
			// Must use keystore convert from actual.
			 return _local.KeyStore.GetService<IDSASigner>().DSAVerify(m, key, rin, sin);
			}
		}

	internal class RemoteAuthorityHandle : Handle, IRemoteAuthorityHandle
		{
		private readonly IAuthorityConnector _connector;
		private readonly IKeyStoreHandle _keystore;

		public RemoteAuthorityHandle(IExecutionTarget et, IAuthorityConnector connector) : base(et)
			{
			_connector = connector;
			// The temporary key store must be opened before the connector is initialized with it.
			_keystore = OpenTemporaryKeyStore();

			_connector.Initialize(_keystore, null, null);

			}

		IKeyStoreHandle OpenTemporaryKeyStore()
			{
			// Opened through the execution target with a TemporaryKeyStoreSpecifier under the name
			// $authority.
			return Target.ExecuteExtract<IKeyStoreHandle>(new KeyStoreOpenCommand() { Qualifier = new TemporaryKeyStoreSpecifier(), Name = "$authority" });
			}

		/// <summary>
		/// The first authority from the connector, or null if it reports none.
		/// </summary>
		public ISecurityPrincipal Identity => _connector.Authorities.FirstOrDefault();

		/// <summary>
		/// One internet domain built from the connector's realm, with a new array on each read.
		/// </summary>
		public IEnumerable<DomainSpecifier> SupportedDomains => new DomainSpecifier[] { new InternetDomainSpecifier(_connector.Realm) };

		public override StereoType GetKind() => new CertificateAuthorityStereoType();

		/// <summary>
		/// Returns this handle for any type it implements or derives from, such as
		/// IRemoteAuthorityHandle, and null otherwise.
		/// </summary>
		public object GetService(Type type) => type.IsAssignableFrom(GetType()) ? this : null;

		/// <summary>
		/// Delegates to Clone on the shared connector, passing the caller and parameters.
		/// </summary>
		public IAuthorityConnector CreateConnector(ISecurityPrincipal caller, AuthorityConnectorParameters conpar)
			{
			return _connector.Clone(caller, conpar);
			}

		public void AddAuthorityLog(IAuthorityLogHandle argument)
			{
			throw new NotSupportedException("E2177-03: remote authority does not support logs.");
			}

		public IEnumerable<object> QueryCertificates(object searchargument)
			{
			throw new NotSupportedException("E2253-25: remote authority does not support certificate search.");
			}
		}
	}
