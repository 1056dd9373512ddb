/*
 * Host side of the P4759 handshake, driven by two Transact calls. The first treats the input as
 * the client's nonce and returns a Challenge signed with the host certificate. The second decrypts
 * and checks the client's Response and acquires an access ticket through the provider. It verifies
 * the ticket's signatures, registers it for a token and returns a Ticket enveloped to the client
 * certificate. The host's new secret travels inside that Ticket.
 */
#define TRACE

using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using Common;
using Common.Logging;
using BRIVOTEC;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Exceptions;
using BRIVOTEC.Security;
using BRIVOTEC.Security.Data;
using BRIVOTEC.Security.Abstract;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Exceptions;
using BRIVOTEC.Network.Logical.Data;
using Serialization.BER;
using static Serialization.BER.BERExtensions;

namespace BRIVOTEC.Security.P4759
{
  public class P4759AuthServer : P4759AuthBase
  {
    #region -- fields --

    public X509Certificate2 HostCertificate { get; }
    private IContingentAccessTicket ExistingTicket { get; set; }

    #endregion
    #region + construction and destruction +

    public P4759AuthServer(IAuthenticationProtocolHost host, X509Certificate2 cert)
      : base(host)
    {
      HostCertificate = cert ?? throw new ArgumentNullException("cert");
    }

    /// <summary>
    /// The state changes only after a step returns; any input once the protocol is Completed
    /// throws.
    /// </summary>
    public override byte[] Transact(byte[] input)
    {
      byte[] result;
      if (State is Initial)
      {
        result = ValidateCommitment(input);
        SetState(new WaitForResponse());
      }
      else if (State is WaitForResponse)
      {
        result = ValidateResponse(input);
        SetState(new Completed());
      }
      else
        throw new NotSupportedException("E4761-03: unexpected authentication input in state [" + State + "].");

      return result;
    }

    #endregion
    #region + states +

    private class WaitForResponse : StateBase
    {
    }

    private byte[] ValidateCommitment(byte[] input)
    {
      // The first input is taken as the client nonce exactly as received.
      _nonceC = input;

      byte[] result = CreateChallenge();
      return result;
    }

    private byte[] CreateChallenge()
    {
      Challenge challenge = new Challenge();
      challenge.Version = 1;
      challenge.Timestamp = GetTimestamp();
      challenge.Nonce = _nonceH = CreateNonce();
      // Digest of "server", then the host nonce, then the client nonce; it mirrors the client's
      // digest with a different label and order.
      challenge.Verify =
        "server".ToUTF8().Concat(_nonceH, _nonceC).ToSHA256();

      var mincert = Encode(challenge);
      // No recipient is given, so the Challenge is signed but not encrypted; the client
      // certificate only arrives with the Response.
      var result = WrapCms(mincert, HostCertificate);
      return result;
    }

    private byte[] ValidateResponse(byte[] input)
    {
      byte[] result;
      IContingentAccessTicket cat = null;
      X509Certificate2 clientcert = null;

      // When the host object does not provide tickets itself, a default AccessTicketProvider is
      // used.
      var provider = Host as IContingentTicketProvider;
      if (provider == null)
      {
        this.Trace(false, LogSeverity.Warning, "R5241-08: using default CAT provider.");
        provider = new AccessTicketProvider();
      }

      // Only the first signer's certificate is checked. The host certificate decrypts the
      // envelope.
      result = UnWrapCms(input, s =>
      {
        if (Host.Validate(s[0].Certificate, "contingent-client"))
        {
          clientcert = s[0].Certificate;
        }
      }, HostCertificate);

      // If the host rejected the signer, clientcert stays null and the step fails here.
      Check(clientcert != null, "E4760-24: client certificate unavailable.");

      AccessTokenInfo acctoken;
      this.Decode<Response>(result, out var response);
      _secretC = response.Secret;

      Trace(ShowIO, "W4760-22: CUBE authentication P4759 ----> response:",
        ObjectDebugFormatter.ToDebugString(response),
        result.ToPrettyString());

      Ticket ticket = new Ticket();
      ticket.Version = 1;
      ticket.Timestamp = GetTimestamp();
      ticket.Secret = _secretH = CreateNonce();

      cat = provider.AcquireTicket(response.AccessTicket, Host, HostCertificate, clientcert);
      ticket.AccessTicket = AccessTicketSerializer.EncodeTicket(cat);

      DebugVerifier.Assert(cat.ClientCertificate != null, "E4771-07: client certificate required in ticket.");
      // Signature keys are resolved through the host's lookup; a failed check aborts before any
      // token is registered.
      if (!cat.ValidateSignatures(k => Host.Lookup(k)))
        throw new ApplicationException("E4764-08: access-ticket signature invalid.");

      acctoken = Host.Register(cat, null, 1);
      ticket.AccessToken = acctoken.AccessToken;
      ticket.TokenTTL = acctoken.TTL;

      Trace(ShowIO, "W4760-22: CUBE authentication P4759 <---- ticket:",
        ObjectDebugFormatter.ToDebugString(cat));

      // Enveloped to the validated client certificate, so only that client can read the host
      // secret.
      result =
        WrapCms(Encode(ticket), HostCertificate, clientcert);

      return result;
    }

    #endregion
  }
}
