/*
 * Invalidates credentials held in the actor's web cookie container. Arguments are collected with
 * WithArguments, and each is passed to InvalidateCredential. The number of credentials reported as
 * invalidated is added up and included in the journal's closing debug message. A failure is
 * recorded as a warning, rethrown, and the journal is still closed in the finally block.
 */
using QUASADEX.Commands;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Logging;
using QUASADEX.Operations;
using Common;
using System;
using System.Collections.Generic;

namespace QUASADEX.Security.Operations
{
	class CredentialInvalidateOperation : JournaledExecutionContextOperation
	{
		private readonly List<Object> _arguments;

		/// <summary>
		/// False by default, so the closing message is written without being shown unless this flag
		/// is set.
		/// </summary>
		protected Boolean Verbose = false;

		public CredentialInvalidateOperation(IExecutionContext ec, OperationJournalWriter journal = null)
			: base(ec, journal)
		{
			_arguments = new List<Object>();
		}

		public CredentialInvalidateOperation WithActor(Object argument)
		{
			SetActor(argument);
			return this;
		}

		public CredentialInvalidateOperation WithArguments(IEnumerable<Object> arguments)
		{
			// The arguments accumulate, so repeated calls add to the list instead of replacing it.
			_arguments.AddRange(arguments);
			return this;
		}

		public void Execute()
		{
			var debugmessage = Log.CreateDebug();
			var count = 0;

			CreateJournal();

			try
			{
				var cookies = EC.Target.GetWebCookieManager(base.Actor).GetCookieContainer();

				foreach (var c in _arguments)
					count += cookies.InvalidateCredential(c);

				debugmessage = debugmessage.WithHeader($"[{this}] invalidated {count} credential(s).");
			}
			catch (Exception E)
			{
				debugmessage = debugmessage.WithSeverity(LogSeverity.Warning)
					.WithHeader($"[{this}] invalidating credentials failed:\n{E.ToSummaryString()}");
				throw;
			}
			finally
			{
				EndJournal(debugmessage, Verbose);
			}
		}
	}
}
