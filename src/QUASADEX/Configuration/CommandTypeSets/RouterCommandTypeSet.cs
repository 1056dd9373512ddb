/*
 * Registers the router types as one lazy iterator with no nested sets: the binding interface, the
 * router level types, the connection tag, the router commands, and their result and session info
 * types. Every enumeration yields the same 17 types in the order written.
 */
using System;
using System.Collections.Generic;

using Common;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;
using QUASADEX.ContentTypes;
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
using QUASADEX.Commands.Security.Protection;
using QUASADEX.StereoTypes.Security;
using QUASADEX.StereoTypes.Mail;
using Common.Exceptions;

namespace QUASADEX.Configuration.CommandTypeSets
{
	public class RouterCommandTypeSet: ITypeSet {
		/// <summary>
		/// This class implements only ITypeSet, unlike SecurityCommandTypeSet, so the list below is
		/// the whole set and nothing from other sets is merged in.
		/// </summary>
		public IEnumerable<Type> GetTypes()
		{
			yield return typeof(IRouterBinding);
			yield return typeof(RouterLevel);
			yield return typeof(ClientRouterLevel);
			yield return typeof(IntermediateRouterLevel);
			yield return typeof(GatewayRouterLevel);
			yield return typeof(RoutingConnectionTag);
			yield return typeof(RouterCommand);
			yield return typeof(RouterBindCommand);
			yield return typeof(RouterConnectCommand);
			yield return typeof(RouterConfigureCommand);
			yield return typeof(RouterPublishCommand);
			yield return typeof(RouterStatusCommand);
			yield return typeof(RouterGetDefaultCommand);
			yield return typeof(RouterSessionInfo);
			yield return typeof(RouterStatusResult);
			yield return typeof(RouterPublishResult);
			yield return typeof(RouterSessionInfoCollection);	
		}
	}
}
