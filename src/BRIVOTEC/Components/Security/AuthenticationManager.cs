using System;
using System.Collections.Generic;
using System.Linq;

using Common;

using BRIVOTEC.Diagnostics;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Abstract;
using BRIVOTEC.Network.Exceptions;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Logical.Messages;
using BRIVOTEC.Security;
using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Components.Security
{
    /// <summary>
    /// 
    /// <para>Represents the authentication service.<br/></para>
    /// </summary>
    public abstract class AuthenticationManager 
    {
      private readonly Dictionary<string, AuthenticationSession> _entries;

      private int _id;

      /// <summary>
      /// 
      /// <para>Gets a reference to the security provider.<br/></para>
      /// </summary>
      protected ISecurityProvider Security => NetworkAddressManager.Security;

      /// <summary>
      /// 
      /// <para>Gets a reference to the network address manager.<br/></para>
      /// </summary>
      public IAddressManager AM => NetworkAddressManager.AM;

      /// <summary>
      /// 
      /// <para>Instantiates a new instance of this type.<br/></para>
      /// </summary>
      public AuthenticationManager()
      {
        // The id appears only in ToString, to tell instances apart in traces.
        _id = ObjectNumberFactory.GetNextID();
        _entries = new Dictionary<string, AuthenticationSession>();
      }

      /// <summary>
      /// 
      /// <para>Gets or sets a flag for verbose tracing.<br/></para>
      /// </summary>
      protected virtual bool ShowVerbose => ClassTrace.IsTraceEnabled(typeof(CubeAuthenticationVerboseTraceFlag));

      /// <summary>
      /// 
      /// <para>Returns the normal string representation.<br/></para>
      /// </summary>
      public override string ToString() => GetType().Name + "(" + _id + ")";

      /// <summary>
      /// 
      /// <para>Adds an unconditional message to the trace stream.<br/></para>
      /// </summary>
      protected void Trace(string message)
      {
        Trace(ShowVerbose, LogSeverity.Information, message);
      }

      /// <summary>
      /// 
      /// <para>Adds a message to the trace stream.<br/></para>
      /// </summary>
      protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
      {
        if (condition)
        {
          Log.Create(severity).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
        }
      }

      /// <summary>
      /// 
      /// <para>Submits a warning message.<br/></para>
      /// </summary>
      protected void Warning(string message)
      {
        Log.CreateWarning().WithHeader("[{0,-30}] {1}", this, message).Submit();
      }

      /// <summary>
      /// 
      /// <para>The public interface method with the same name.<br/></para>
      /// </summary>
      public bool IsAuthenticated(NetworkAddress origin, NetworkAddress destination)
      {
        // This looks up the session without creating one, so asking about an unknown pair never
        // leaves an empty session behind.
        var session = AcquireSession(origin, destination, false); 
        return (session != null && session.IsAuthenticated);
      }

      /// <summary>
      /// 
      /// <para>The public interface method with the same name.<br/></para>
      /// </summary>
      public AuthenticationMessage CreateRequest(INetworkNode origin, NetworkAddress destination)
      {
        // Creating here means the first request for a pair starts a fresh session.
        // BeginAuthRequest throws if the session is already Pending.
        var session = AcquireSession(origin.Address, destination, true);
        return session.BeginAuthRequest();
      }

      /// <summary>
      /// 
      /// <para>The public interface method with the same name.<br/></para>
      /// </summary>
      public AuthenticationSession ReceiveResponse(INetworkNode client, Message response)
      {
        AuthenticationSession session = null;

        var origin = client.Address;
        var destination = response.Sender;

        Exception error;
        // A response is never allowed to create a session. Without a match the response is only
        // logged, and null is returned.
        var nextsession = AcquireSession(origin, destination, false);
        if (nextsession != null)
        {
          session = nextsession;
          // Transmission and service errors change the session only while it is Pending; in any
          // other state Report ignores them.
          if (response is TransmissionStatusMessage tsmessage)
          {
            error = new TransmissionErrorException(tsmessage.StatusCode, tsmessage.ReasonText);
            nextsession.Report(error);
          }
          else if (response is ServiceStatusMessage msmessage)
          {
            error = new ServiceStatusException(msmessage.StatusCode, msmessage.ErrorMessage);
            nextsession.Report(error);
          }
          else if (response is AuthenticationMessage armessage)
          {
            nextsession.AcceptAuthResponse(armessage);
          }
        }
        else
        {
          Warning("W4074-20: TODO: response, session not found.");
        }

        return session;
      }

      /// <summary>
      /// 
      /// <para>The main server side entry into this component.<br/></para>
      /// </summary>
      public AuthenticationMessage ReceiveRequest(AuthenticationMessage request)
      {
        // 1. prelims

        var response = PrepareResponse(request);

        // get data

        switch (request.Action)
        {
          case AuthenticationAction.LNA:
            AuthenticateLNA(request, response);
            break;
          // For any other action, the prepared response goes back with its Status left unset.
          default:
            break;
        }
        return response;
      }

      /// <summary>
      /// 
      /// <para>Finds or creates an appropriate session.<br/></para>
      /// </summary>
      public AuthenticationSession AcquireSession(NetworkAddress origin, NetworkAddress destination, bool createif)
      {
        origin = origin ?? throw new ArgumentNullException(nameof(origin));
        destination = destination ?? throw new ArgumentNullException(nameof(destination));

        // 1. derive the session key from the origin/destination addresses

        var key = DeriveKey(origin, destination);

        // 2. find or create and register the session block

        AuthenticationSession session; 

        lock(_entries)
        {
          // Lookup and insert happen under one lock, so two callers racing on a new key cannot
          // both reach Add, which would throw on a duplicate key. When the key is missing and
          // createif is false, session keeps the default null and the "not found" branch runs.
          if (!_entries.TryGetValue(key, out session) && createif)
          {
            session = new AuthenticationSession(this, origin, destination);
            _entries.Add(key, session);
            Trace("M4074-10: session [" + session + "] for (" + origin + ", " + destination + ") created.");
          }
          else if (session != null)
          {
            Trace(ShowVerbose, LogSeverity.Debug, "M4074-60: session [" + session + "] for (" + origin + ", " + destination + ") acquired.");
          }
          else
          {
            Trace(ShowVerbose, LogSeverity.Warning, "W4074-61: session [" + session + "] for (" + origin + ", " + destination + ") not found.");
          }
        }

        return session;
      }

      /// <summary>
      /// 
      /// <para>Accepts the certificate.<br/></para>
      /// </summary>
      public CubeNetCertificate AcceptCertificate(CubeNetCertificate c)
      {
        // 1. authenticate the signature

        c = Security.LoadCertificate(c);
        // Validation throws before AM.Register, so a certificate that fails validation is never
        // registered.
        var result = Security.ValidateCertificate(c);
        Check(result == CertificateValidationResult.Validated, "E4074-10: bad signature.");

        // 2. register the sender's data

        AM.Register(c);

        return c;
      }

      /// <summary>
      /// 
      /// <para>Services the authentication request.<br/></para>
      /// </summary>
      protected void AuthenticateLNA(AuthenticationMessage request, AuthenticationMessage response)
      {
        // 1. accept the certificate when valid

        CubeNetCertificate clientcert;
        // Every Check throws AuthenticationException. ReceiveRequest does not catch it, so a
        // rejected request propagates to the caller and no response is returned.
        Check((clientcert = request.Certificate) != null, "E4073-01: certificate required.");

        NetworkAddress sender;
        Check((sender = request.Sender) != null, "E4073-02: sender required.");

        clientcert = Security.LoadCertificate(clientcert);
        Check(Security.ValidateCertificate(clientcert) == CertificateValidationResult.Validated, "E4073-03: certificate signature validation failed.");

        // The address is recomputed from the network name and public key in the certificate. This
        // binds the claimed sender address to the key that signed the certificate.
        var address = NetworkAddressManager.ComputeAddress(clientcert.Subject.NetworkName, clientcert.Subject.PublicKey);
        Check(address == sender, "E4073-04: certificate subject does not match sender address.");

        // 2. clarify that this is a request signed with the client key

        var signature = clientcert.Signatures.FirstOrDefault(s => s.PublicKey == null);
        Check(signature != null, "E4075-11: self signed certificate expected.");
        // The request timestamp must equal the self signature's creation time.
        // CreateAuthenticationRequest builds requests to satisfy this.
        Check(signature.TimeCreated == request.Timestamp, "E4075-12: invalid signature timestamp.");

        // 3. register the client key

        AM.Register(clientcert);

        // 4. supply an adequate response

        response.Status = AuthenticationStatus.Accepted;
        // The reply certificate is issued for the address the client sent to, which is this node's
        // address.
        response.Certificate = NetworkAddressManager.CreateCertificate(request.Recipient);
        Trace(ShowVerbose, LogSeverity.Information, "M4074-08: network address " + sender + " authentication key " + clientcert.Subject.PublicKey.KeyIdentifier.To20String() + " accepted:", ObjectDebugFormatter.ToDebugString(clientcert));
      }

      /// <summary>
      /// 
      /// <para>Prepares the response for the request.<br/></para>
      /// </summary>
      protected AuthenticationMessage PrepareResponse(AuthenticationMessage request)
      {
        var response = new AuthenticationMessage();

        // Sender and recipient are swapped. RequestTimestamp lets the client match the reply to
        // its waiting request in _responsewaiters.
        response.Recipient = request.Sender;
        response.Sender = request.Recipient;
        response.Timestamp = TimestampFactory.GetNextTimestamp();
        response.RequestTimestamp = request.Timestamp;
        response.Action = request.Action;

        return response;
      }

      /// <summary>
      /// 
      /// <para>Reports the status of a request-response session.<br/></para>
      /// </summary>
      protected void ReportStatus(NetworkAddress origin, NetworkAddress destination, Exception error)
      {
        // 1. lookup the session block for orign and destination

        var session = AcquireSession(origin, destination, true);
        // we need a "true" here because the status must be stored in any case:
        // the session might not exist, but the user is still waiting to receive
        // the error from his service request

        // 2. apply the authentication status values to that block

        session.Report(error);
      }

      /// <summary>
      /// 
      /// <para>Verifies the value of a condition.<br/></para>
      /// </summary>
      protected void Check(bool condition, string message)
      {
        if (!condition)
        {
          throw new AuthenticationException(message);
        }
      }

      private string DeriveKey(NetworkAddress origin, NetworkAddress destination)
      {
        // The key is ordered, so (A, B) and (B, A) are separate sessions. For example, origin "a1"
        // and destination "b2" give the key "a1:b2".
        return origin.SAddress + ":" + destination.SAddress;
      }

      private void ReceiveAuthenticationResponse(INetworkNode client, AuthenticationMessage am)
      {
        // 1. get outcome of action 

        Exception error = null;

        if (am.Status == AuthenticationStatus.Accepted)
        {
          // 1.1. extract the certificate of the server

          var ccert = am.Certificate;
          if (ccert != null)
          {
            AM.Register(ccert);
          }
        }
        else
        {
          // A non-accepted status becomes an error. ReportStatus creates the session if needed,
          // but Report changes state only while Pending.
          error = new ApplicationException("E4074-15: authentication request was rejected (" + am.Status + ").");
        }

        // 2. notify originator of status

        ReportStatus(client.Address, am.Sender, error);
      }
    }
}
