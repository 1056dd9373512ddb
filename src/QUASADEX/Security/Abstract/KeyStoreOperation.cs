/*
 * Base for key store operations whose nested ActionDescriptor pairs an action to run with an
 * optional label, which stays null when the constructor gets none.
 */
using Security;
using Security.Interfaces.KeyStores;
using Security.Interfaces.Authentication;

using Common;

using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Session;

namespace QUASADEX.Security.Abstract
{
	abstract class KeyStoreOperation : StandardOperation
	{
		public KeyStoreOperation (IExecutionContext ec, OperationJournalWriter journal = null) : base (ec, journal) {}

		/// <summary>
		/// Represent an action to perform.
		/// </summary>
		protected class ActionDescriptor
		{
			public System.Action Action { get; }
			public string Label { get; }

			public ActionDescriptor (System.Action action, string label = null)
			{
				Action = action;
				Label = label;
			}
		}
	}
}
