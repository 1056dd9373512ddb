/*
 * Supplies a fixed list of communication types through ITypeSet: session and authentication
 * contracts, mail, web server and HTTP helpers, DNS and hosts-file handling, UDP clients,
 * monitoring and DIGID handshake messages. GetTypes is an iterator, so no list is built in
 * advance. Each enumeration runs the method body again from its first yield, and a caller sees the
 * types in the order they are written. The class has no fields, so separate enumerations share no
 * state.
 */
using Common;
using Communication.Client.DNS;
using Communication.Interfaces;
using Communication.Monitoring;
using Communication.Server.DIGID.Messages;
using System;
using System.Collections.Generic;
using Communication.Diagnostics;

namespace Communication
{
  using Common;
  using Communication.Client.HTTP;
  using Communication.Client.POP3;
  using Communication.Client.SMTP;
  using Communication.Interfaces;
  using Communication.Interfaces.Mail;
  using Communication.Client.DNS;
  using Communication.Client.UDP;
  using IMailRouter = QUASADEX.Interfaces.IMailRouter;

  public class CommunicationTypeSet : ITypeSet
  {
    /// <summary>
    /// Each yield hands back one entry and pauses; a caller that stops enumerating early never
    /// reaches the later types.
    /// </summary>
    public IEnumerable<Type> GetTypes()
    {
      yield return typeof(ISessionManager);
      yield return typeof(IFileSystemBinding);
      yield return typeof(Communication.Interfaces.IWebDAVHttpHandler);
      yield return typeof(Communication.Interfaces.IMailMessage);
      yield return typeof(Communication.Interfaces.IMailBoxSession);
      yield return typeof(Communication.Interfaces.ICORSWebHandlerSupport);
      yield return typeof(Communication.Interfaces.IOAuthConfiguration);
      yield return typeof(Communication.Interfaces.IOAuth2ServiceProfile);
      yield return typeof(Communication.Interfaces.ICORSWebHandlerSupport);
      // IMailRouter is the alias declared inside the namespace, so this entry is
      // QUASADEX.Interfaces.IMailRouter, not a type from the imported Communication namespaces.
      yield return typeof(IMailRouter);
      yield return typeof(Communication.Interfaces.Mail.IMailAuthenticationManager);
      yield return typeof(IWebServerManager);
      yield return typeof(UpnpServiceDescriptor);
      yield return typeof(UpnpNetworkStatus);
      yield return typeof(ICookieWebSessionBinder);
      yield return typeof(ISessionDataSerializer);
      yield return typeof(IAuthenticationPrincipalSession);
      yield return typeof(IApplicationAuthenticationSettings);

      yield return typeof(Communication.Interfaces.IHttpResponseFormatter);

      yield return typeof(IDnsResolver);

      yield return typeof(IUserAgentQualifier);

      yield return typeof(IServerServiceControl)
          ;
      yield return typeof(IServerSessionObject);
      yield return typeof(IServerSessionControl);
      yield return typeof(SessionAuthenticationData);
      yield return typeof(HttpVirtualPath);

      yield return typeof(WebRequestFactory);
      yield return typeof(WebClient);

      yield return typeof(Pop3Client);
      yield return typeof(SmtpClient);

      yield return typeof(MailBoxFolderName);
      yield return typeof(NetworkClientValidationEventArgs);

      yield return typeof(INetworkServer);

      yield return typeof(HostsFileManipulator);

      yield return typeof(IFrontendProxy);

      yield return typeof(HttpServerTraceFlag);

      yield return typeof(WebSessionSettings);
      yield return typeof(DnsTraceFlag);
      yield return typeof(DnsManager);
      yield return typeof(HostsFileEmulator);
      yield return typeof(HostsFileManipulator);

      yield return typeof(CommunicationMonitor);

      yield return typeof(IUdpSocketClient);
      // Both concrete UDP clients follow the IUdpSocketClient contract, so a consumer receives the
      // interface and each implementation as separate entries.
      yield return typeof(UdpSocketClientAR);
      yield return typeof(UdpSocketClientAsync);

      yield return typeof(SessionType);
      yield return typeof(SessionManifest);

      // DIGID
      yield return typeof(HandshakeRequest);
      yield return typeof(HandshakeResponse);
      yield return typeof(INetworkClientMonitor);
    }
  }
}
