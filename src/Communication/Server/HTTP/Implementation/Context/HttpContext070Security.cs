/*
 * Performs the TLS server handshake on a newly accepted connection before any request is read. A
 * security start in the Starting state wraps the current IO stream in an SslStream and begins
 * authentication as a server, and the handshake's completion is queued as an event. On success, IO
 * switches to the encrypted stream, IsSecure becomes true and a StartEvent lets the context go on.
 * Client certificates are checked by the server settings, and the context object those settings
 * return on acceptance becomes the security context.
 */
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;

using Common;
using Communication.Interfaces.HTTP;
using Communication.Exceptions;
using Communication.Server.HTTP.Abstract;
using Communication.Server.HTTP.Data;

namespace Communication.Server.HTTP.Implementation.Context
{
  public abstract class HttpContext070Security : HttpContext062Receiving, IHttpContextSecurity
  {
    private SslStream _ssl;
    private bool _secured;
    private object _securitycontext;

    #region Constructor

    protected HttpContext070Security()
    {
      AddHandler<SecurityStartEvent>(ProcessSecurityStart);
      AddHandler<SecurityCompleteEvent>(ProcessSecurityComplete);
    }

    #endregion


    #region Public properties

    public override bool IsSecure => _secured;

    #endregion


    #region State events

    private void ProcessSecurityStart(SecurityStartEvent e)
    {
      if (State is Starting)
      {
        // The state is set before the handshake begins, so that the completion event is accepted
        // only in SecurityHandshake.
        SetState(new SecurityHandshake());
        SecurityBegin();
      }
      else ReportUnhandledEvent(e);
    }

    private void ProcessSecurityComplete(SecurityCompleteEvent e)
    {
      if (State is SecurityHandshake)
        SecurityEnd(e.AR);
      else ReportUnhandledEvent(e);
    }

    #region Event structures

    private class SecurityCompleteEvent : HttpContextEventBase
    {
      #region Public data

      public readonly IAsyncResult AR;

      #endregion

      public SecurityCompleteEvent(IAsyncResult ar) => AR = ar;
    }
    #endregion

    #endregion


    #region object overrides

    protected override void Cleanup()
    {
      // The SslStream was created without leaving its inner stream open, so disposing it here also
      // closes the network stream before the base cleanup runs.
      _ssl?.Dispose();
      _ssl = null;
      base.Cleanup();
    }

    private class SecurityHandshake : IoState
    {
      public SecurityHandshake() { }
    }

    #endregion


    #region Implementation

    private void SecurityBegin()
    {
      ValidateEventProcessing(true);
      var perfevent = CreatePerformanceEvent("SecurityHandshake");
      try
      {
        var protocols = S.Protocols;
        var clientcertificate = S.RequireClientCertificate;
        var servercertificate = S.GetServerCertificate(this);
        _ssl = new SslStream(
          IO,
          false,
          ValidateClientCertificate,
          SelectServerCertificate);
        // The call passes the server certificate, the settings' require-client-certificate flag
        // and allowed protocols, and no revocation check. The performance event travels as async
        // state to SecurityEnd.
        _ssl.BeginAuthenticateAsServer(
          servercertificate,
          clientcertificate,
          protocols,
          false,
          SecurityComplete,
          perfevent);
        // Nulling the local variable hands the event over to SecurityEnd, so the finally block
        // does not dispose it while the handshake runs. If the begin call throws, the event is
        // still set here and is tagged and disposed.
        perfevent = null;
      }
      catch (Exception ex)
      {
        PerformanceEventAddKey(perfevent, "SecurityError");
        QueueEvent(new TerminalErrorEvent(new ServerSecurityException(
          "E2283-01: HTTP server authentication error.", ex)));
      }
      finally
      {
        perfevent?.Dispose();
      }
    }

    private void SecurityComplete(IAsyncResult ar)
    {
      QueueEvent(new SecurityCompleteEvent(ar));
    }

    private void SecurityEnd(IAsyncResult ar)
    {
      ValidateEventProcessing(true);
      // The performance event handed over by SecurityBegin is recovered, and it is disposed when
      // this method finishes.
      var perfevent = (Common.Statistics.PerformanceEvent)ar.AsyncState;
      try
      {
        _ssl.EndAuthenticateAsServer(ar);
        var remotecert = _ssl.RemoteCertificate as X509Certificate2;
        if (remotecert != null)
        {
          TraceDebug(false, "M4686-07: client certificate " + remotecert.Subject.Quote() + ".");
        }
        // IO switches to the encrypted stream only after authentication has succeeded.
        SwitchToIOStream(_ssl);
        _secured = true;
        SetState(new SecurityEstablished());
        QueueEvent(new StartEvent());
      }
      catch (Exception ex)
      {
        if (ShowWarnings)
          Log.CreateWarning().WithHeader($"W2950-02: HTTP context [{ID}] security error [{ex.GetType().Name}] protocols [{S.Protocols}]:")
          .WithExceptionData(ex)
          .Submit();
        // The wrapped exception adds the client's remote endpoint to the error.
        ex = new ServerSecurityException($"E2283-02: HTTP server authentication error (remote {Client.Client.RemoteEndPoint}).", ex);
        QueueEvent(new TerminalErrorEvent(ex));
        PerformanceEventAddKey(perfevent, "SecurityError");
      }
      finally
      {
        perfevent?.Dispose();
      }
    }
    #endregion


    #region IHttpContextSecurity implementation

    object IHttpContextSecurity.SecurityContext => _securitycontext;

    #endregion

    #region Implementation

    private X509Certificate SelectServerCertificate(
      object sender,
      string targetHost,
      X509CertificateCollection localCertificates,
      X509Certificate remoteCertificate,
      string[] acceptableIssuers)
    {
      // The certificates offered to the callback are ignored, and the settings are asked for the
      // certificate again.
      var certificate = S.GetServerCertificate(this);
      TraceDebug(ShowCertificates, "M4686-05: selected server certificate " +
        certificate.Subject.Quote() + ".", new
        {
          TargetHost = targetHost,
          RemoteSubject = remoteCertificate?.Subject,
          AcceptableIssuers = acceptableIssuers,
        }.ToDebugString());
      return certificate;
    }

    private bool ValidateClientCertificate(
      object sender,
      X509Certificate certificate,
      X509Chain chain,
      SslPolicyErrors sslPolicyErrors)
    {
      // Of the policy errors, only the missing-certificate flag is checked here. The chain itself
      // is passed on to the settings' validator.
      var valid = (sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) == 0;
      if (certificate == null)
      {
        if (!valid)
          Warning(ShowWarnings, "E4686-11: client certificate was not accepted.");
      }
      else
      {
        TraceDebug(ShowCertificates, "M5005-04: certificate " + certificate.Subject.Quote() + " validate ...");
        var validationparms = new CertificateValidationParameters();
        // The certificate is converted to X509Certificate2 when the callback's object is not
        // already one.
        validationparms.Certificate = certificate as X509Certificate2 ?? new X509Certificate2(certificate);
        validationparms.ClientIP = ClientIP;
        validationparms.Chain = chain;
        var validationresult = S.ValidateClientCertificate(validationparms);
        // A null result is replaced with a default result, whose Accepted value then decides.
        validationresult = validationresult ?? new CertificateValidationResult();
        valid = validationresult.Accepted;
        if (valid)
        {
          TraceDebug(ShowCertificates, "M4689-11: certificate " + certificate.Subject.Quote() + " accepted ...");
          // The security context is stored only when the certificate is accepted, and
          // IHttpContextSecurity.SecurityContext exposes it.
          _securitycontext = validationresult.SecurityContext;
        }
        else Warning(ShowWarnings, "E4686-11: client certificate was not accepted.");
      }
      return valid;
    }

    #endregion
  }
}
