/*
 * Declares the access point for key stores within an execution context. It can get a key store
 * manager for a specifier and location, or open a single key store handle. Open takes the same
 * specifier and location plus a label, and returns a handle instead of a manager.
 */
using System.Security;
using System.Xml.XPath;
using Common;
using Security;
using Communication;
using QUASADEX;
using QUASADEX.Operations;
using QUASADEX.Commands.Diagnostics;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Elements;
using QUASADEX.Commands.Namespace;
using QUASADEX.Commands.Security;
using QUASADEX.Commands;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using Cube;
using QUASADEX.Exceptions;
using QUASADEX.Logging;
using QUASADEX.Identity;
using Security.Interfaces;
using Security.Protection;
using QUASADEX.Security;

namespace QUASADEX.Security.Abstract
{
	internal interface IKeyStoreSupervisor
	{
		global::Security.IKeyStoreManager GetCollection(IExecutionContext ec, KeyStoreSpecifier qualifier, object location);
		IKeyStoreHandle Open(IExecutionContext ec, KeyStoreSpecifier kind, object location, string label);
	}
}
