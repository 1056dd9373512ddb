/*
 * Registers a credential source from the node with a credential manager for the node's actor, and
 * returns what the manager returns. WithNode and WithManager must both be called before Execute.
 * The source is checked lazily, and a null source throws an ArgumentException when Execute reads
 * it.
 */
using QUASADEX.Commands.Security.Credentials;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.Security.Abstract;
using Common;
using System;

namespace QUASADEX.Security.Operations
{
	internal class CredentialLoadOperation : CredentialOperation
	{
		private readonly Lazy<Object> _source;

		protected CredentialLoadCommand Node { get; private set; }
		protected Object Source { get => _source.Value; }

		#region Constructors

		public CredentialLoadOperation(IExecutionContext ec, OperationJournalWriter journal = null)
			: base(ec, journal)
		{
			_source = new Lazy<Object>(ValidateSource);
		}

		#endregion Constructors
		#region Methods

		public CredentialLoadOperation WithNode(CredentialLoadCommand node)
		{
			Node = node;
			// The node must not be null, because its actor is read immediately.
			SetActor(Node.Actor);
			return this;
		}

		public CredentialLoadOperation WithManager(ICredentialManager manager)
		{
			SetManager(manager);
			return this;
		}

		private object ValidateSource()
		{
			return Node.Source ?? throw new ArgumentException("E3452-02: credential source required.");
		}

		public Object Execute()
		{
			var result = Manager.RegisterSource(Source, Actor);

			return result;
		}
		#endregion Methods
	}
}
