/*
 * Declares remote principal callbacks: the manager side queues events and checks whether a
 * principal may act, optionally for delegation and under a requested name, while the remoting side
 * reports incoming or outgoing IO.
 */
using System;
using System.Xml.XPath;
using Security;
using Security.Interfaces;
using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.Logging;
using QUASADEX.Interfaces;
using QUASADEX.Exceptions;
using QUASADEX.Operations;
using Common;

namespace QUASADEX.Security.Abstract
{
	internal interface IRemotePrincipalManagerCallback
	{
		void QueueEvent(object e);
		Boolean CheckAccess(global::Security.ISecurityPrincipal principal, Boolean fordelegation, String namerequested);
	}

	internal interface IRemotePrincipalToRemoting : global::Security.Interfaces.IRemotePrincipalTerminal
	{
		void ReportIO(Boolean incoming, Object argument);
	}
}
