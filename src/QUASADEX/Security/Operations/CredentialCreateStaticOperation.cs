/*
 * Creates a static credential object from a descriptor that is evaluated from the node's
 * expressions. WithNode must be called before Execute, because the descriptor is read from the
 * node. A descriptor with no kind produces a StaticCredentialObject; the kind "digest-credential"
 * produces a StaticDigestCredential built from the realm; any other kind throws
 * NotSupportedException.
 */
using QUASADEX.Commands;
using QUASADEX.Commands.Security.Credentials;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.Security.Credentials;
using System;

namespace QUASADEX.Security.Operations
{
	class CredentialCreateStaticOperation : StandardOperation
	{
		private CredentialCreateStaticCommand _node;
		private CredentialDescriptor _descriptor;

		protected CredentialDescriptor Descriptor { get => ValidateDescriptor(); }

		public CredentialCreateStaticOperation(IExecutionContext ec, OperationJournalWriter journal = null)
			: base(ec, journal)
		{
		}

		public CredentialCreateStaticOperation WithNode(CredentialCreateStaticCommand node)
		{
			_node = node;
			return this;
		}

		public ICredentialObject Execute()
		{
			var result = default(ICredentialObject);

			try
			{
				switch (Descriptor.Kind)
				{
					case null:
						result = new StaticCredentialObject(base.Target, Descriptor);
						break;
					case "digest-credential":
						// The realm is cast to String. A non-null value of any other type throws
						// InvalidCastException.
						result = new StaticDigestCredential(Target, (String)Descriptor.Realm);
						break;
					default:
						throw new NotSupportedException($"E2074-17: credential kind [{Descriptor.Kind}] was not supported.");
				}
			}
			finally
			{
			}

			return result;
		}

		/// <summary>
		/// Evaluates the expressions on the first read only and caches the result, so the repeated
		/// Descriptor reads in Execute evaluate the node once.
		/// </summary>
		private CredentialDescriptor ValidateDescriptor()
		{
			if (_descriptor == null)
				_descriptor = (CredentialDescriptor)base.ExpressionConverter.EvaluateExpressions(EC, _node.Descriptor);

			return _descriptor;
		}
	}
}
