/*
 * Connects to an authority in the same process. Each Transact passes the message straight to a
 * security protocol terminal, which is created on first use by opening a session on the authority
 * handle. Initialize should run before the first Transact, because the session options take the
 * requesting context that Initialize stores.
 */
using System;
using QUASADEX.Commands;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using Common;
using Security;
using QUASADEX.Extensions;

namespace QUASADEX.Security.Connectors
{
	public class DirectAuthorityConnector : QUASADEX.Security.Abstract.AuthorityConnector
	{
		public DirectAuthorityConnector(IAuthorityHandle authority, ISecurityPrincipal host, AuthorityConnectorParameters p) : base(authority.Target,p)
		{
			_host        = host;
			_authority   = authority ?? throw new System.ArgumentNullException();
			// The session is opened lazily, on the first read of Protocol, so it picks up whatever
			// requesting context Initialize has stored by then.
			_protocol    = new System.Lazy<global::Security.Interfaces.ISecurityProtocolTerminal>(CreateTerminal);

			// Registers the authority's identity with the base connector as soon as the connector
			// is built.
			AddAuthority(_authority.Identity);
		}

		public override string ACHint
		{
			get
			{
				return null;
			}
		}
		public override string URI
		{
			get
			{
				return $"quasadex:direct:[{_authority}]";
			}
		}

		protected global::Security.Interfaces.ISecurityProtocolTerminal Protocol
		{
			get
			{
				return _protocol.Value;
			}
		}

		private readonly global::Security.ISecurityPrincipal    _host;
		private readonly IAuthorityHandle                     _authority;
		private readonly System.Lazy<global::Security.Interfaces.ISecurityProtocolTerminal>  _protocol;
		private IExecutionContext _ecrequesting;

		public override void Initialize(IKeyStoreHandle store, object options, IExecutionContext ecrequesting)
		{
			base.Initialize(store,options,ecrequesting);

			_ecrequesting = ecrequesting;
		}

		public override object Transact(object m)
		{
			return Protocol.Process(m);
		}

		private global::Security.Interfaces.ISecurityProtocolTerminal CreateTerminal()
		{
			var protocol = (global::Security.Interfaces.ISecurityProtocolTerminal)null;
			var options  = new AuthoritySessionOptions()
			{
				RequestingContext = _ecrequesting,
			};

			// The handle must be an ILocalAuthorityHandle. Any other handle type makes this cast
			// throw InvalidCastException on the first Transact, not at construction.
			protocol = ((ILocalAuthorityHandle)_authority).CreateSession(_host,options);

			return protocol;
		}
	}
}
