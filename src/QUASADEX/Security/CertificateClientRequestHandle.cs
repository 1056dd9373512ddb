/*
 * Drives a client-side certificate request through a security protocol. Each message goes through
 * the connector and then the protocol until the protocol returns null, and the protocol's
 * disposition is then mapped onto the handle's object state. A ready outcome also takes the remote
 * and new principals from the protocol results and makes the handle depend on the new principal.
 * The activation code is passed straight to the protocol as a parameter.
 */
using Common;

using QUASADEX.Attributes;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;

using QUASADEX.Handles;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Factory;
using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Security;

using QUASADEX.Commands.Security.Credentials;
using QUASADEX.Commands.Security.Passwords;

using QUASADEX.Serialization;

using Security;

namespace QUASADEX.Security
{
	[HtmlConverter("CertificateStatusToHtmlConverter")]
	public class CertificateClientRequestHandle: Handle, ICertificateRequestHandle, IReferenceCountedObject
	{
		private ObjectState _state;

		public global::Security.Interfaces.ISecurityProtocolTerminal Protocol { get; private set; }

		public IAuthorityConnector Connector { get; set; }

		public IPrincipalHandle Remote { get; private set; }

		public IPrincipalHandle NewPrincipal { get; set; }

        public CertificateClientRequestHandle(IExecutionTarget et, global::Security.Interfaces.ISecurityProtocolTerminal protocol)
            : base(et)
		{
			// The handle starts pending; afterwards only RunProtocol changes this state.
			_state = ObjectState.pending;

			this.Protocol = protocol;
		}

		public override StereoType GetKind()
		{
			return new CertificateRequestStereoType();
		}

		public override ObjectState GetObjectState()
		{
			return _state;
		}

		protected override void Closing()
		{
			base.Closing();
		}

		/// <summary>
		/// Connector must be set before this runs. A null starting message skips the exchange
		/// entirely and only the current disposition is read.
		/// </summary>
		public void RunProtocol(object m)
		{
			while (m != null)
			{
				m = Connector.Transact(m);

				m = Protocol.Process(m);
			}

			global::Security.Interfaces.SecurityProtocolDisposition state = Protocol.Disposition;

			switch (state)
			{
			case global::Security.Interfaces.SecurityProtocolDisposition.pending:
				{
					_state = ObjectState.pending;

					break;
				}
			case global::Security.Interfaces.SecurityProtocolDisposition.ready:
                {
                    // Both results are cast to the concrete PrincipalHandle, so a result of any
                    // other IPrincipalHandle type throws InvalidCastException.
                    this.Remote = (PrincipalHandle)Protocol.GetResult("Remote");
                    this.NewPrincipal = (PrincipalHandle)Protocol.GetResult("NewPrincipal");

                    base.AddDependOn(this.NewPrincipal);

                    _state = ObjectState.running;

                    break;
                }
			// Every disposition other than pending or ready marks the handle failed.
			default:
				{
					_state = ObjectState.failed;

					break;
				}
			}
		}

		public void SetActivationCode(string ac)
		{
			Protocol.SetParameter("ActivationCode", ac);
		}

		/// <summary>
		/// Returns null until a ready run or an outside caller has set NewPrincipal.
		/// </summary>
		public IPrincipalHandle GetPrincipal(IExecutionContext ec)
		{
            var np = NewPrincipal;
            return np;
        }
	}
}
