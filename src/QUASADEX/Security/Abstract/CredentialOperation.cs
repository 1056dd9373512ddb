/*
 * Base for operations that work through a credential manager; Manager stays null until a subclass
 * calls SetManager.
 */
using Security;

using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;

namespace QUASADEX.Security.Abstract
{
	abstract class CredentialOperation : StandardOperation
	{
		protected ICredentialManager Manager { get; private set; }

		public CredentialOperation (IExecutionContext ec, OperationJournalWriter journal = null) : base (ec, journal) {}

		protected void SetManager (ICredentialManager manager) { Manager = manager; }
	}
}
