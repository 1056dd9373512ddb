/*
 * Builds an encryption key context, wraps it once for each recipient, and can also encrypt
 * supplied content under that context. Callers chain the With methods and then call Execute.
 * Execute opens a journal, reuses a supplied key context or creates one for the actor, and
 * produces one cryptogram per recipient. It closes the journal whether or not a step threw. The
 * actor is added as a recipient unless WithRecipientsOnly was called.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using QUASADEX.Commands;
using QUASADEX.Commands.Security;
using QUASADEX.ContentTypes;
using QUASADEX.ContentTypes.Security;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Converter;
using QUASADEX.Interfaces.Operations;
using QUASADEX.Operations;

using Common;

using global::Security;
using global::Security.Interfaces;

namespace QUASADEX.Security.Operations
{
	/// <summary>
	/// Defines an operation to create an encryption context and a cryptogram for each recipient.
	/// </summary>
	public class EncryptionCreateOperation : StandardOperation, IEncryptionCreateOperation
	{
		private IEncryptionKeyContext		_keycontext;
		private readonly List<IPrincipalHandle>		_recipients;
		/// <summary>
		/// When true, the actor is left out of the recipient list, so only the explicitly named
		/// principals receive cryptograms.
		/// </summary>
		private bool						_onlyrecipients;
		private object						_content;

		public IEncryptionKeyContext	KeyContext	=> _keycontext;

		public override bool	UseDefaultIdentity	=> true;

		public EncryptionCreateOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
		{
			_recipients			= new List<IPrincipalHandle>();
		}

		public IEncryptionCreateOperation WithActor(object argument)
		{
			SetActor(argument);
			return this;
		}

		public IEncryptionCreateOperation WithRecipients(IEnumerable<object> arguments)
		{
			// Recipients are converted when this is called, so one that cannot be converted fails
			// here rather than in Execute; repeated calls add to the list.
			_recipients.AddRange(arguments.Select(e => SecurityConverter.ConvertToPrincipalHandle(EC, e, false)));
			return this;
		}

		public IEncryptionCreateOperation WithKeyContext(IEncryptionKeyContext key)
		{
			_keycontext				= key;
			return this;
		}

		public IEncryptionCreateOperation WithRecipientsOnly()
		{
			_onlyrecipients		= true;
			return this;
		}

		public IEncryptionCreateOperation WithContent(object argument)
		{
			_content				= argument;
			return this;
		}

		public EncryptionResult Execute()
		{
			EncryptionResult	result;
			// The debug template becomes an error entry on failure, and EndJournal receives it in
			// both cases.
			ILogMessageTemplate	log	= Common.Log.CreateDebug();
			bool				fail	= false;

			CreateJournal(null);
		
			try
			{
				ValidateEncryptionContext();

				result	= PopulateResult();

				if(_content != null)
				{
					result.EncryptedContent	= EncryptContent();
				}

				log.WithHeader("E2250-03: encryption context [{0}] created.", _keycontext);
			}
			catch(Exception x)
			{
				fail	= true;
				log		= log.WithSeverity(LogSeverity.Error).WithHeader("E2250-04: encryption operation failed:\n{0}", x.ToSummaryString()).WithExceptionData(x);
				// The original exception is rethrown unchanged once the log is marked, and the
				// finally block still closes the journal.
				throw;
			}
			finally
			{
				EndJournal(log, fail);
			}

			return result;
		}

		private void ValidateEncryptionContext()
		{
			if(_keycontext == null)
			{
				// A new context is bound to the actor and created here; because ActorRequired is
				// used, a missing actor fails the operation before any cryptogram exists.
				_keycontext	= new EncryptionKeyContext(ActorRequired);
				_keycontext.Create();

				Journal.Write("NewKeyContext", _keycontext.ToString());
			}
			else
			{
				Journal.Write("ExistingKeyContext", _keycontext.ToString());
			}
		}

		private EncryptionResult PopulateResult()
		{
			List<IPrincipalHandle> recipients	= new List<IPrincipalHandle>();

			if(_onlyrecipients == false)
			{
				recipients.Add(ActorRequired);
			}

			recipients.AddRange(_recipients);

			Journal.Write("Recipients", recipients);

			EncryptionResult result	= new EncryptionResult();

			// Each recipient gets its own duplicate of the key context in the key-exchange content
			// type; the actor plus two named recipients give three cryptograms, with the actor's
			// first.
			result.Cryptograms	= recipients.Select(r => _keycontext.Duplicate(r, new KeyExchange1675ContentType())).ToList();

			Journal.Write("CryptogramsCreated", result.Cryptograms);
			
			return result;
		}

		private ContentSpecifier EncryptContent()
		{
			IContentConverter converter	= ObjectFactory.GetService<IContentConverter>();

			System.IO.Stream	input	= converter.ConvertToStream(EC, _content);

			// Content is protected under the same key context that PopulateResult duplicated for
			// each recipient.
			ProtectionFactory	factory	= new ProtectionFactory(ActorRequired);

			ISecurityStreamProtection protection	= factory.CreateProtection(_keycontext, null);

			System.IO.Stream	output	= protection.Protect(input, null);

			return new Commands.Content.Specifiers.BinaryContentSpecifier(output);
		}
	}
}
