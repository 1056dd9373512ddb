/*
 * Client side of the P4759 handshake, driven by three Transact calls. The first call, with null
 * input, returns a bare nonce. The second call unwraps the host's signed Challenge and accepts the
 * host certificate. It then returns a Response signed with the client certificate and enveloped to
 * the host. The third call decrypts the Ticket, takes the host secret and registers the access
 * ticket and token with the host object. Afterwards the protocol is complete.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Linq;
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
  public class P4759AuthClient : P4759AuthBase
  {
    #region -- fields --

    /// <summary>
    /// Set while the Challenge's signers are validated; later steps rely on it for enveloping and
    /// tracing.
    /// </summary>
    private X509Certificate2 _remotecert;
    protected X509Certificate2 ClientCertificate { get; }
    public override X509Certificate2 RemoteCertificate => _remotecert;
    protected IContingentAccessTicket ExistingTicket { get; }

    #endregion
    #region + construction and destruction +

    public P4759AuthClient(IAuthenticationProtocolHost host, X509Certificate2 certificate, IContingentAccessTicket existing = null)
      : base(host)
    {
      ClientCertificate = certificate ?? throw new ArgumentNullException();
      ExistingTicket = existing;
    }

    /// <summary>
    /// The state only advances after a step returns, so a step that throws leaves the state
    /// unchanged.
    /// </summary>
    public override byte[] Transact(byte[] input)
    {
      byte[] result;
      if (input == null)
      {
        if (State is Initial)
        {
          // The opening message is the raw nonce, neither CMS-wrapped nor BER-encoded.
          result = _nonceC = CreateNonce();
          SetState(new WaitForChallenge());
        }
        else
          throw new InvalidOperationException("E4763-07: protocol was already started.");
      }
      else if (State is WaitForChallenge)
      {
        result = ReceiveChallenge(input);
        SetState(new WaitForTicket());
      }
      else if (State is WaitForTicket)
      {
        result = ReceiveTicket(input);
        SetState(new Completed());
      }
      else
        throw new NotImplementedException("E4760-17: CUBE auth data not used in [" + State + "].");

      return result;
    }

    #endregion
    #region - states -

    private class WaitForChallenge : StateBase
    {
    }

    private byte[] ReceiveChallenge(byte[] input)
    {
      var cmsbytes = UnWrapCms(input, sinfos =>
      {
        // ValidateHostCertificate is an iterator, so its check and throw happen as this loop
        // enumerates it. With several accepted signers, the last one becomes the remote
        // certificate.
        foreach (var scert in sinfos.Cast<SignerInfo>().SelectMany(s => ValidateHostCertificate(s.Certificate)))
        {
          Host.Insert(scert);
          _remotecert = scert;
        }
      });
      Check(RemoteCertificate != null, "E4763-11: host certificate unavailable.");

      Trace(ShowIO, "M4760-20: CUBE authentication P4759 ----> challenge " + RemoteCertificate.Subject.Quote() + ":",
        cmsbytes.ToPrettyString());

      this.Decode<Challenge>(cmsbytes, out var cargu);
      // The host nonce is kept for the Verify digest that CreateResponse builds next.
      _nonceH = cargu.Nonce;

      var response = CreateResponse();
      cmsbytes = Encode(response);

      Trace(ShowIO, "M4760-20: CUBE authentication P4759 <---- response " + ClientCertificate.Subject.Quote() + ":",
        cmsbytes.ToPrettyString());

      // The Response is enveloped to the host certificate, so only the host can read the client
      // secret inside.
      var result = WrapCms(cmsbytes, ClientCertificate, RemoteCertificate);
      return result;
    }

    private Response CreateResponse()
    {
      var response = new Response();
      response.Version = 1;
      response.Timestamp = GetTimestamp();
      // Digest of "client", then the client nonce, then the host nonce. The host's Challenge uses
      // "server" and the reverse nonce order, so the two digests differ.
      response.Verify = 
        "client".ToUTF8().Concat(_nonceC, _nonceH).ToSHA256();
      response.Secret = _secretC = CreateNonce();

      var existing = ExistingTicket;
      if (existing != null)
      {
        // A ticket supplied at construction is sent so the host can take it into account.
        response.AccessTicket = AccessTicketSerializer.EncodeTicket(existing);
      }
      return response;
    }

    private byte[] ReceiveTicket(byte[] input)
    {
      // The Ticket is enveloped to the client certificate, so decryption needs its private key.
      var cmsbytes = UnWrapCms(input, null, ClientCertificate);
      
      var hostid = RemoteCertificate.GetKeyIdentifier().ToBase32();

      Trace(ShowIO, "M4760-20: CUBE authentication P4759 ----> ticket from " + RemoteCertificate.Subject.Quote() + " key identifier " + hostid.To20String() + ":",
        cmsbytes.ToPrettyString());

      this.Decode<Ticket>(cmsbytes, out var cargu);
      _secretH = cargu.Secret;

      IContingentAccessTicket hostticket;
      var cattbytes = cargu.AccessTicket;
      if (cattbytes != null)
      {
        // A decoded ticket that reports itself invalid aborts, and its error becomes the inner
        // exception.
        hostticket = AccessTicketSerializer.DecodeTicket(cargu.AccessTicket, Host.Lookup, null, Host.Insert);
        if (!hostticket.IsValid)
          throw new ApplicationException("E4763-10: contingent access-ticket invalid.", hostticket.Error);
      }
      else
        hostticket = null;

      // Registers with 0 as the last argument; the host side registers with 1.
      Host.Register(hostticket, new AccessTokenInfo {AccessToken = cargu.AccessToken, TTL = cargu.TokenTTL}, 0);

      // Null signals that the client has nothing further to send.
      return null;
    }

    private IEnumerable<X509Certificate2> ValidateHostCertificate(X509Certificate2 cert)
    {
      if (Host.Validate(cert, "consensus-member"))
        yield return cert;
      else
        throw new ApplicationException("E4763-05: host certificate was not accepted.");
    }

    private class WaitForTicket : StateBase
    {
    }

    #endregion
  }
}
