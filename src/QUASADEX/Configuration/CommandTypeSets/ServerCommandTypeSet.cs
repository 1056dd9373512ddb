/*
 * Supplies the server-side types as a flat ITypeSet through one lazy iterator. The iterator yields
 * handler factories, manifest, DNS and mapping parameters, a web form content type, server and DNS
 * commands with their results, and the proxying types. No state is kept between calls. Each
 * enumeration runs the iterator from the start and yields the same sequence in the same order.
 */
using System;
using System.Collections.Generic;

using Common;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;
using QUASADEX.ContentTypes;
using QUASADEX.ContentTypes.Web;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Security.Credentials;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.ContentTypes.Text;
using QUASADEX.Commands.Deployment;
using QUASADEX.Commands.Content;
using QUASADEX.Commands.Routing;
using QUASADEX.Commands.Routing.Results;
using QUASADEX.Commands.Server.Parameters;
using QUASADEX.Commands.Session;
using QUASADEX.Commands.Presentation;
using QUASADEX.Commands.Server.Proxy;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Security.OpenIdentity;
using QUASADEX.StereoTypes.Security;
using QUASADEX.Commands.Security.Protection;
using QUASADEX.StereoTypes.Mail;
using Common.Exceptions;
using QUASADEX.Commands.Server;
using QUASADEX.Commands.Server.Results;
using QUASADEX.Commands.Server.Handlers;

namespace QUASADEX.Configuration.CommandTypeSets
{
	/// <summary>
	/// Lists the server handler factories, parameters, content types, commands and results. It has
	/// no nested sets.
	/// </summary>
	public class ServerCommandTypeSet: ITypeSet
	{
		/// <summary>
		/// Lazy iterator with a fixed order. The comment headings only group entries for reading.
		/// </summary>
		public IEnumerable<Type> GetTypes()
		{
			// Factories Types
			yield return typeof(GenericHandlerFactory);	
			// AuthenticationMethodSpecifier is also yielded by SecurityCommandTypeSet. Whether the
			// duplicate survives depends on how the caller combines sets.
			yield return typeof(AuthenticationMethodSpecifier);	
			// Each handler factory has its own line. The iterator yields only the types named
			// here, so a new factory is included only once a line for it is added.
			yield return typeof(AuthenticatedHandlerFactory);
			yield return typeof(WebAuthenticationHandlerFactory);
			yield return typeof(WebDavHandlerFactory);
			yield return typeof(CubeHandlerFactory);
			yield return typeof(ShellHandlerFactory);	
			yield return typeof(CommonHandlerFactory);	
			yield return typeof(NamespacePresenterHandlerFactory);	
			yield return typeof(AttachmentPresenterHandlerFactory);	
			yield return typeof(DataContextHandlerFactory);	
			yield return typeof(TrampolineHandlerFactory);	
			yield return typeof(FileUploadHandlerFactory);	
			yield return typeof(FavoriteIconHandlerFactory);
			yield return typeof(OptionsVerbHandlerFactory);
			yield return typeof(ProxyHandlerFactory);
			
			// Parameters
			yield return typeof(ManifestHandlerEntry);	
			// The manifest entry types come before ManifestHandlerFactory. Moving a line changes
			// only that type's position in the sequence, not which types are yielded.
			yield return typeof(ManifestHandlerDomainEntry);	
			yield return typeof(ManifestHandlerTrustListEntry);	
			yield return typeof(ManifestHandlerFactory);	
			
			// These DNS result types sit among the parameters. DnsCacheStatusResult and
			// DnsCacheItemResult are yielded later, after the server commands.
			yield return typeof(DnsStatusResult);	
			yield return typeof(DnsServerStatusResult);	
			yield return typeof(UriTranslation);	
			yield return typeof(HandlerMapping);

			yield return typeof(DataContextSetting);			
			yield return typeof(DnsZoneLocator);			

			// Content Types
			yield return typeof(WebFormContentType);
			
			// The base ServerCommand is listed together with its concrete commands.
			yield return typeof(ServerCommand);			
			// Yielding ServerCommand does not yield any derived type, so each concrete server
			// command needs its own line.
			yield return typeof(ServerStatusCommand);			
			yield return typeof(ServerHttpCommand);			
			yield return typeof(ServerSmtpCommand);			
			yield return typeof(ServerPopCommand);			
			yield return typeof(ServerNamedPipeCommand);			
			yield return typeof(ServerTcpCommand);
			yield return typeof(ServerHandlerMapCreateCommand);
			yield return typeof(ServerRegisterCommand);
			yield return typeof(ServerProjectCommand);
			yield return typeof(ServerSessionServiceSpecifier);
			yield return typeof(ServerSessionManagerAcquireCommand);
			yield return typeof(ServerSessionManagerStatusCommand);
			yield return typeof(ServerPortAllocateCommand);
			yield return typeof(ServerEnlistCommand);
			yield return typeof(ServerDnsCommand);
			
			// The DNS cache results come between ServerDnsCommand and DnsStatusCommand.
			yield return typeof(DnsCacheStatusResult);			
			yield return typeof(DnsCacheItemResult);			
			
			yield return typeof(DnsStatusCommand);			
			yield return typeof(DnsZonePublishCommand);

			// Proxying	
			yield return typeof(ProxyDataRequest);	
			// The proxy request and response types, FrontendProxyParameters and
			// ServerFrontendCommand are the last entries of the sequence.
			yield return typeof(ProxyDataResponse);	
			yield return typeof(FrontendProxyParameters);	
			yield return typeof(ServerFrontendCommand);	
			// Redundant; the iterator ends here anyway.
			yield break;
		}
	}
}
