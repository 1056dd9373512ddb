/*
 * Gathers the session command types and the capture item types into one plain type set with no
 * nested sets. GetTypes is a lazy iterator that yields 23 types in a fixed order each time it is
 * enumerated. Because the class implements only ITypeSet, nothing is merged in from other sets.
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
	public class SessionCommandTypeSet: ITypeSet
	{
		public IEnumerable<Type> GetTypes()
		{
			yield return typeof(SessionInitializeCommand);
			yield return typeof(SessionCommandSetRequestCommand);
			yield return typeof(SessionExitCommand);
			yield return typeof(SessionUseCommand);
			yield return typeof(SessionStatusCommand);
			yield return typeof(SessionConnectCommand);
			yield return typeof(SessionDelayCommand);
			yield return typeof(SessionHandleListCommand);
			yield return typeof(SessionCaptureCommand);
			yield return typeof(SessionCaptureCommitCommand);
			yield return typeof(SessionLoadCommand);
			yield return typeof(SessionListCommand);
			yield return typeof(SessionLookupCommand);
			yield return typeof(SessionWebCookieManagerGetCommand);
			yield return typeof(SessionProcessStartCommand);
			yield return typeof(SessionAccessListCommand);
			yield return typeof(SessionNotifyWriteCommand);
			yield return typeof(SessionStopCommand);
			yield return typeof(SessionWaitCommand);
			// The last four entries carry no Command suffix. They are the capture sequence and
			// capture item types, listed in the same sequence as SessionCaptureCommand and
			// SessionCaptureCommitCommand, so one enumeration returns both.
			yield return typeof(SessionCaptureSequence);
			yield return typeof(SessionCaptureItem);
			yield return typeof(SessionAssetCaptureItem);
			yield return typeof(SessionObjectCaptureItem);
		}
	}
}
