/*
 * Maps handle objects to string identifiers: registering a handle yields an identifier that can
 * later be resolved or unregistered in an execution context; it also produces key store service
 * stubs.
 */
using System;
using Cube.Exceptions;
using Cube;
using QUASADEX;
using QUASADEX.Interfaces;
using System.Security.Principal;
using QUASADEX.Security;
using QUASADEX.Operations;
using Security;

namespace QUASADEX.Security.Abstract
{
	internal interface ISecurityHandleMapper
	{
		object MapHandle(IExecutionContext ec, String identifier);
		String RegisterHandle(object handle);
		void UnRegisterHandle(IExecutionContext ec, String identifier);

		global::Security.Interfaces.IKeyStoreServiceServerStub GetServiceStub(IServiceProvider handle, Type iftype);
	}
}
