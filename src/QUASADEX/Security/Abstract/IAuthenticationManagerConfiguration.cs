/*
 * Extends the authentication manager with configuration: registering authentication method
 * descriptors, and querying the registered descriptors for a domain specifier and a group name.
 */
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Security;
using QUASADEX.Identity;
using QUASADEX.Interfaces;
using QUASADEX.Logging;
using QUASADEX.Operations;
using QUASADEX.Security.Authentication;
using Security.Protection;
using Common;
using System;
using Cube;
using Security.Interfaces;
using QUASADEX.Extensions;

namespace QUASADEX.Security.Abstract
{
	internal interface IAuthenticationManagerConfiguration : IAuthenticationManager
	{
		void RegisterMethod(AuthenticationMethodDescriptor descriptor);
		AuthenticationMethodDescriptor[] QueryMethods(DomainSpecifier domspec, String group);
	}
}
