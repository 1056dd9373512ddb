/*
 * A command controller for credentials and passwords. Each Execute method builds an operation on
 * the execution context, gives it the command node and, for some commands, the shared credential
 * manager, and returns the operation's result. The manager is created lazily on first use, and
 * that creation also registers the XML credential container type and its content operation with
 * the execution target. Initialize must therefore run before any method that reads Manager.
 */
using Common;
using System;
using System.Collections.Generic;

using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Security;
using QUASADEX.Security.Operations;
using QUASADEX.Security.Credentials;
using QUASADEX.Security.Containers;
using QUASADEX.StereoTypes;


using QUASADEX.Commands.Security.Credentials;

using QUASADEX.Handles;

using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Factory;

namespace QUASADEX.Security
{
	class CredentialController : ICredentialController
	{
		/// <summary>
		/// Null until Initialize runs, so reading Manager before that throws
		/// NullReferenceException.
		/// </summary>
		Lazy<ICredentialManager> _manager;

		public IEnumerable<Type> GetCommands()
		{
			yield return typeof(CredentialManagerGetCommand);

			yield return typeof(CredentialCreateStaticCommand);
			yield return typeof(CredentialLoadCommand);

			yield return typeof(CredentialStatusCommand);

			yield return typeof(PasswordLoadCommand);
			yield return typeof(PasswordWriteCommand);
			
		}

		public object Initialize(IExecutionTarget et)
		{
			// Creation is deferred, so the registrations happen on the first Manager read rather
			// than here; Initialize returns null.
			_manager = new Lazy<ICredentialManager>(() => CreateCredentialManager(et));

			return null;
		}

		protected ICredentialManager Manager
		{
			get
			{
				return _manager.Value;
			}
		}

		private ICredentialManager CreateCredentialManager(IExecutionTarget et)
		{
			Type x; x = typeof(QUASADEX.ContentTypes.Security.CredentialXmlContainerContentType);

			var cm = new QUASADEX.Security.Credentials.CredentialManager(et);

			// Runs once per Initialize, because the Lazy caches the manager after the first call.
			et.RegisterXmlType("quasadex:P2885-01", "security", x);
			et.RegisterContentType(x, typeof(XmlPasswordContainerOperation));

			return cm;
		}

		public object ExecuteCredentialManagerGet(IExecutionContext ec, CredentialManagerGetCommand node)
		{
			return this.Manager;
		}

		public ICredentialObject ExecuteCredentialCreateStatic(IExecutionContext ec, CredentialCreateStaticCommand node)
		{
			return new CredentialCreateStaticOperation(ec).WithNode(node).Execute();
		}

		public CredentialResult ExecuteCredentialAcquire(IExecutionContext ec, CredentialAcquireCommand node)
		{
			CredentialResult cr = new CredentialAcquireOperation(ec).WithNode(node).Execute();

			return cr;
		}

		public CredentialOpenResult ExecuteCredentialOpen(IExecutionContext ec, CredentialOpenCommand node)
		{
			return new CredentialOpenOperation(ec).WithNode(node).Execute();
		}

		public void ExecuteCredentialInvalidate(IExecutionContext ec, CredentialInvalidateCommand node)
		{
			// Invalidate takes the actor and arguments from the node rather than the whole node.
			new CredentialInvalidateOperation(ec).WithActor(node.Actor).WithArguments(node.Arguments).Execute();
		}

		public ICredentialObject ExecuteCredentialSearch(IExecutionContext ec, CredentialSearchCommand node)
		{
			return new CredentialSearchOperation(ec).WithNode(node).Execute();
		}

		public object ExecuteCredentialLoad(IExecutionContext ec, CredentialLoadCommand node)
		{
			var p = new CredentialLoadOperation(ec)
				.WithManager(Manager)
				.WithNode(node).Execute();
			return p;
		}

		public object ExecutePasswordLoad(IExecutionContext ec, PasswordLoadCommand node)
		{
			var p = new PasswordLoadOperation(ec)
				.WithManager(Manager)
				.WithNode(node).Execute();

			return p;
		}

		public object ExecutePasswordWrite(IExecutionContext ec, PasswordWriteCommand node)
		{
			// Password write is the only password operation here built without the manager; load,
			// lookup, status and credential load all receive it.
			var p = new PasswordWriteOperation(ec)
				.WithNode(node).Execute();

			return p;
		}

		public object ExecuteCredentialStatus(IExecutionContext ec, CredentialStatusCommand node)
		{
			return new CredentialStatusOperation(ec)
				.WithManager(Manager)
				.WithNode(node).Execute();
		}

		public object ExecutePasswordLookup(IExecutionContext ec, QUASADEX.Commands.Security.Passwords.PasswordLookupCommand node)
		{
			return new PasswordLookupOperation(ec)
				.WithManager(Manager)
				.WithNode(node).Execute();
		}
	}
}
