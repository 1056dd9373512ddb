using System;
using System.Collections.Generic;
using System.Linq;

using Common;

using BRIVOTEC.Diagnostics;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Logical.Messages;
using BRIVOTEC.Security;
using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Components.Security
{
    /// <summary>
    /// 
    /// <para>Represents the authentication session state machine.<br/></para>
    /// </summary>
    public class AuthenticationSession 
    {
      private readonly Dictionary<DateTime, AuthenticationMessage> _responsewaiters;

      private readonly Queue<Message> _readywaiters;

      private readonly object _syncroot = new object();

      private int _id;

      /// <summary>
      /// 
      /// <para>Gets a reference to the origin.<br/></para>
      /// </summary>
      public NetworkAddress Origin { get; }

      /// <summary>
      /// 
      /// <para>Gets a reference to the partner's certificate, if known.<br/></para>
      /// </summary>
      public CubeNetCertificate Certificate { get; private set; }

      /// <summary>
      /// 
      /// <para>Gets a reference to the destination.<br/></para>
      /// </summary>
      public NetworkAddress Destination { get; }

      /// <summary>
      /// 
      /// <para>Gets a reference to the error, if any.<br/></para>
      /// </summary>
      public Exception Error => (State as Failed)?.Error;

      /// <summary>
      /// 
      /// <para>Tests if the session state is authenticated.<br/></para>
      /// </summary>
      public bool IsAuthenticated => State is Ready;

      /// <summary>
      /// 
      /// <para>Tests if the session state is failed.<br/></para>
      /// </summary>
      public bool IsFailed => State is Failed;

      /// <summary>
      /// 
      /// <para>Gets or sets the last change time, for cleanup purposes.<br/></para>
      /// </summary>
      public DateTime LastChangeTime { get; private set; }

      /// <summary>
      /// 
      /// <para>Gets a reference to the parent manager.<br/></para>
      /// </summary>
      protected AuthenticationManager Manager { get; }

      /// <summary>
      /// 
      /// <para>Gets a reference to the state.<br/></para>
      /// </summary>
      protected StateBase State { get; private set; }

      /// <summary>
      /// 
      /// <para>Instantiates a new instance of this type.<br/></para>
      /// </summary>
      public AuthenticationSession(AuthenticationManager manager, NetworkAddress origin, NetworkAddress destination)
      {
        _id = ObjectNumberFactory.GetNextID();
        Origin = origin;
        Destination = destination;

        Manager = manager;

        _readywaiters = new Queue<Message>();
        _responsewaiters = new Dictionary<DateTime, AuthenticationMessage>();

        State = new Initial();
      }

      private bool Verbose => ClassTrace.IsTraceEnabled(typeof(AuthenticationSession));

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
        Trace(true, LogSeverity.Information, message);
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
      /// <para>The public interface method with the same name.<br/></para>
      /// </summary>
      public AuthenticationMessage BeginAuthRequest()
      {
        // 1. create message

        var request = CreateAuthenticationRequest();

        // 2. start in state "pending", then wait in the background

        lock(_syncroot)
        {
          // Only Initial, Failed and Ready may start authentication. A second request while
          // Pending throws.
          if (State is Initial || State is Failed)
          {
            SetState(new Pending());
          }
          else if (State is Ready)
          {
            // hot re-authentication:
            Trace(true, LogSeverity.Warning, "W5161-05: re-authenticating ...");
            SetState(new Pending());
          }
          else
          {
            throw new InvalidOperationException("E4075-04: cannot start authentication in state [" + State + "].");
          }
          // Waiting requests are keyed by timestamp, and responses are matched on
          // RequestTimestamp. A second request with the same timestamp replaces the first.
          _responsewaiters[request.Timestamp] = request;
        }

        return request;
      }
      
      /// <summary>
      /// 
      /// <para>The public interface method with a similar name.<br/></para>
      /// </summary>
      public void AcceptAuthResponse(AuthenticationMessage response)
      {
        AuthenticationMessage request;
        var stamp = response.RequestTimestamp;
        Exception error = null;
        var accepted = false;

        lock(_syncroot)
        {
          // The entry is removed before it is examined, so a duplicate or unknown response finds
          // nothing and changes no state.
          if (_responsewaiters.TryGetValue(stamp, out request))
          {
            _responsewaiters.Remove(stamp);

            // 1. examine the response to the request

            if (response.Status == AuthenticationStatus.Accepted)
            {
              var cert = response.Certificate;
              if (cert != null)
              {
                try
                {
                  // AcceptCertificate throws on a signature that is not certified. The catch turns
                  // that into the Failed state instead of letting it escape while the lock is
                  // held.
                  Certificate = Manager.AcceptCertificate(cert);
                  accepted = true;
                }
                catch (Exception ex)
                {
                  error = ex;
                }
              }
              else
              {
                error = new ApplicationException("E4074-21: authentication response was missing certificate.");
              }
            }
            else
            {
              // e.g. authentication was rejected:
              error = new ApplicationException("E4074-15: authentication request was rejected (" + response.Status + ").");
            }
            
            // 2. signal accepted or failed

            if (accepted)
            {
              // SetState is called with _syncroot held, as its assertion requires. Certificate is
              // assigned before this point, so the Ready trace can read it.
              SetState(new Ready());
            }
            else if (error != null)
            {
              SetState(new Failed(error));
            }
          }
        }
      }
      
      /// <summary>
      /// 
      /// <para>Gets the service request status from the session block.<br/></para>
      /// </summary>
      public SessionResponseStatus GetResponseStatus()
      {
        // State is read without the lock, so the result reflects the state at the moment of the
        // call and may already be stale.
        if (State is Ready)
        {
          return SessionResponseStatus.Continue;
        }
        else if (State is Failed)
        {
          return SessionResponseStatus.Abort;
        }
        else
        {
          return SessionResponseStatus.NoEffect;
        }
      }

      /// <summary>
      /// 
      /// <para>Try to read all pending authenticated requests.<br/></para>
      /// </summary>
      public List<Message> ReadPendingUserRequests()
      {
        List<Message> list;
        
        lock(_syncroot)
        {
          // Snapshot and clear happen under one lock, so each queued message is handed out exactly
          // once.
          list = _readywaiters.ToList();
          _readywaiters.Clear();
        }

        return list;
      }

      /// <summary>
      /// 
      /// <para>Try to read all pending authenticated requests.<br/></para>
      /// </summary>
      public List<Message> AbortPendingUserRequests()
      {
        List<Message> list;
        
        lock(_syncroot)
        {
          // Each abort echoes the waiting message's timestamp and swaps its addresses, so the
          // abort goes back to the original requester.
          list = _readywaiters.Select(w => CreateAbortIndication(w)).ToList();
          _readywaiters.Clear();
        }

        return list;
      }

      /// <summary>
      /// 
      /// <para>Enqueues a request.<br/></para>
      /// </summary>
      public SessionRequestStatus EnqueueServiceRequest(Message message)
      {
        SessionRequestStatus noteffect;

        lock(_syncroot)
        {
          // two cases of validity: initial or pending ...
          if (State is Initial)
          {
            // notify if state "initial":
            // (means we have not yet started authentication) 
            noteffect = SessionRequestStatus.Authenticate;
          }
          else if (State is Pending)
          {
            // not yet ready, silently wait ...
            noteffect = SessionRequestStatus.Wait;
          }
          else if (State is Ready)
          {
            // already authenticated, pass through ...
            noteffect = SessionRequestStatus.Pass;
          }
          else
          {
            // seems there was an earlier failure more than 10 seconds ago ...
            // ... re-authenticate !
            if (State is Failed failed && failed.TimeEntered.AddSeconds(10) < DateTime.UtcNow)
            {
              noteffect = SessionRequestStatus.Authenticate;
            }
            else
            {
              // too early to reauthenticate:
              // fail immediately ...
              throw new InvalidOperationException("E4075-01: session request not accepted in state [" + State + "].");
            }
          }

          // 2. now queue the request (ONLY if we are NOT about to fail already !)

          if (noteffect != SessionRequestStatus.Pass) // *YES* "pass" is really the inverse !
          {
            _readywaiters.Enqueue(message);
          }
        }
        
        return noteffect;
      }

      /// <summary>
      /// 
      /// <para>Report session status.<br/></para>
      /// </summary>
      public SessionResponseStatus Report(Exception error)
      {
        var rc = SessionResponseStatus.NoEffect;

        lock(_syncroot)
        {
          // Only Pending moves to Failed. In any other state the error is dropped and NoEffect is
          // returned, so only the first error reported for an attempt is kept.
          if (State is Pending)
          {
            // 1. we failed to authenticate, move an record error

            SetState(new Failed(error));

            // 2.2. abort all pending requests

            rc = SessionResponseStatus.Abort;
          }
        }

        return rc;
      }

      /// <summary>
      /// 
      /// <para>Advances to the new state.<br/></para>
      /// </summary>
      protected void SetState(StateBase snew)
      {
        // Callers must hold _syncroot. This keeps state changes ordered with the queue and waiter
        // updates made under the same lock.
        DebugVerifier.Assert(System.Threading.Monitor.IsEntered(_syncroot));

        State = snew;

        OnEnterState(snew);
      }

      /// <summary>
      /// 
      /// <para>Handles entering the new state.<br/></para>
      /// </summary>
      protected void OnEnterState(StateBase snew)
      {
        // 1. record the change in the state block

        if (snew is Ready || snew is Failed)
        {
          // Entering Pending does not update LastChangeTime; only the terminal outcomes do.
          LastChangeTime = DateTime.UtcNow;
        }

        // 2. trace state information ...

        if (snew is Ready)
        {
          Trace(Verbose, LogSeverity.Highlight, "M5061-16: session " + Origin + " ----> " + Destination + " established.", Certificate.ToDebugString(), ObjectDebugFormatter.ToDebugString(Certificate));
        }
      }

      /// <summary>
      /// 
      /// <para>Creates the authentication request.<br/></para>
      /// </summary>
      private AuthenticationMessage CreateAuthenticationRequest()
      {
        var request = new AuthenticationMessage();

        request.Action = AuthenticationAction.LNA;
        request.Recipient = Destination;
        request.Sender = Origin;
        request.Certificate = NetworkAddressManager.CreateCertificate(Origin);
        // The request timestamp comes from the self signature's creation time. The service side
        // rejects the request when these two differ.
        request.Timestamp = request.Certificate.Signatures.First().TimeCreated;

        return request;
      }

      /// <summary>
      /// 
      /// <para>Creates an abort indication.<br/></para>
      /// </summary>
      private Message CreateAbortIndication(Message waiting)
      {
        var abort = new ServiceStatusMessage();

        abort.RequestTimestamp = waiting.Timestamp;
        abort.StatusCode = ServiceStatusCode.AuthenticationError;
        abort.Recipient = waiting.Sender;
        abort.Sender = waiting.Recipient;

        return abort;
      }

      /// <summary>
      /// 
      /// <para>Represents any session state.<br/></para>
      /// </summary>
      protected abstract class StateBase
      {
        public override string ToString() => GetType().Name;
      }

      /// <summary>
      /// 
      /// <para>Represents the initial state.<br/></para>
      /// </summary>
      private class Initial : StateBase
      {

      }

      /// <summary>
      /// 
      /// <para>Represents authentication pending.<br/></para>
      /// </summary>
      private class Pending : StateBase
      {

      }

      /// <summary>
      /// 
      /// <para>Represents the authenticated state.<br/></para>
      /// </summary>
      private class Ready : StateBase
      {

      }

      /// <summary>
      /// 
      /// <para>Represents the failed state.<br/></para>
      /// </summary>
      private class Failed : StateBase
      {
        /// <summary>
        /// 
        /// <para>Gets a reference to the error.<br/></para>
        /// </summary>
        public Exception Error { get; }

        /// <summary>
        /// 
        /// <para>Gets the time entered (for locout purposes).<br/></para>
        /// </summary>
        public DateTime TimeEntered { get; }

        /// <summary>
        /// 
        /// <para>Instantiates a new instance of this type.<br/></para>
        /// </summary>
        public Failed(Exception error)
        {
          Error = error;
          // UTC is used here to match the DateTime.UtcNow comparison in EnqueueServiceRequest.
          TimeEntered = DateTime.UtcNow;
        }
      }
    }
}
