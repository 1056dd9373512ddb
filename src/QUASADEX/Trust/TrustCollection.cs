/*
 * Stores trust statements per subject and answers whether a subject is accepted, rejected or left
 * indifferent for an intent, also consulting event handlers and cascaded collections. Add sends
 * statements through AddStatement, which turns each subject into a canonical subject with
 * ConvertToSubject and records the statement on it. Add can instead append another collection to
 * the cascade after a cycle check. Qualify first asks QualifyIntercept handlers, and only when
 * they stay indifferent runs a TrustQualifyFunction built from the context, this collection and
 * Logic. A per-thread journal, opened and closed in pairs around Add and Qualify, records each
 * step and nests when qualification re-enters on the same thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Common;
using Common.Data;

using QUASADEX.Commands.Security;
using QUASADEX.Comparers;
using QUASADEX.Diagnostics;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Handles;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Converter;
using QUASADEX.Logging;
using QUASADEX.Operations;
using QUASADEX.StereoTypes.Trust;
using QUASADEX.Trust.Statements;

using Security;

namespace QUASADEX.Trust
{
	[QUASADEX.Attributes.HtmlConverterAttribute("TrustStatementToHtmlConverter")]
	public sealed class TrustCollection : ITrustCollection,ITrustCollectionModify
	{
		/// <summary>
		/// Per-thread journal writer, so qualifications on different threads do not mix their
		/// records; it is null on a thread while no Add or Qualify is running there.
		/// </summary>
		private readonly System.Threading.ThreadLocal<OperationJournalWriter>			_journal;
		/// <summary>
		/// Depth of OpenJournal calls on the current thread; only the change from 0 to 1 creates a
		/// writer, and only the change from 1 to 0 disposes it.
		/// </summary>
		private readonly System.Threading.ThreadLocal<int>								_journalopencount;
		/// <summary>
		/// Subject used for added statements whose own subject is null; with the default
		/// constructor it is null, so such statements cannot be converted and key-holder statements
		/// are ignored.
		/// </summary>
		private readonly object															_defaultsubject;
		/// <summary>
		/// Other collections consulted after this one; guarded by SyncRoot and read through the
		/// copy returned by Cascade.
		/// </summary>
		private readonly List<ITrustCollection>											_cascade;
		/// <summary>
		/// Subjects keyed by key ID, holding both key-identifier and principal subjects in one map
		/// so that a principal and its key share an entry; locked on itself.
		/// </summary>
		private readonly Dictionary<string,Subject>										_subjects;
		/// <summary>
		/// Qualified-name subjects keyed case-insensitively, so names differing only in letter case
		/// map to the same subject; locked on itself.
		/// </summary>
		private readonly Dictionary<string,QualifiedNameSubject>						_names;
		/// <summary>
		/// Permissions created through ITrustCollectionModify, keyed by their sequence number;
		/// Summary is built from its values.
		/// </summary>
		private readonly Dictionary<int,SubjectPermission>								_permissions;
		/// <summary>
		/// Last issued permission sequence, advanced with Interlocked so numbers are unique across
		/// threads; the first permission gets 1.
		/// </summary>
		private int																		_permissionsequence;
		private ITrustStatementConverter TrustStatementConverter
		{
			// Resolved from the ObjectFactory on every access rather than cached.
			get { return ObjectFactory.GetService<ITrustStatementConverter>(); }
		}
		public IEnumerable<ITrustCollection> Cascade { get { return GetCascade(); } }
		private IEnumerable<ITrustCollection> GetCascade()
		{
			lock (SyncRoot)
			{
				// Copies the list under the lock so callers can enumerate it while Add or
				// AddCascade changes the original.
				return _cascade.ToList();
			}
		}
		public TrustCollectionGroup Group { get; private set; }
		public long ID { get; }
		internal OperationJournalWriter Journal
		{
			get { return _journal.Value; }
		}
		internal IntentLogic Logic { get; private set; }
		public TrustStatement Summary { get { return BuildSummaryStatement(); } }
		private object SyncRoot { get; }
		public string URI { get; }

		// EVENTS -------------------------------------------------------------

		public event TrustCollectionEventHandler QualifyIntercept;

		public event TrustCollectionEventHandler EvidenceRequired;

		// CONSTRUCTOR --------------------------------------------------------

		public TrustCollection()
		{
			SyncRoot					= new object();
			ID							= HandleNumberGenerator.AllocateID();
			Logic						= new IntentLogic();
			_defaultsubject				= default(object);
			_cascade					= new List<ITrustCollection>();
			_journalopencount			= new System.Threading.ThreadLocal<int>();
			_journal					= new System.Threading.ThreadLocal<OperationJournalWriter>();
			_subjects					= new Dictionary<string,Subject>();
			_names						= new Dictionary<string,QualifiedNameSubject>(StringComparer.InvariantCultureIgnoreCase);
			_permissions				= new Dictionary<int,SubjectPermission>();
		}

		/// <summary>
		/// Takes all other state from the default constructor, then replaces the empty cascade with
		/// a copy of the given collections, which are taken as they are, without the cycle and
		/// duplicate checks of AddCascade.
		/// </summary>
		public TrustCollection(object defaultsubject, string uri, params ITrustCollection[] cascade)
			: this()
		{
			_defaultsubject				= defaultsubject;
			_cascade					= cascade.ToList();
			URI							= uri;
		}

		private bool ShowSummary { get { return ClassTrace.IsTraceEnabled(typeof(TrustQualifySummaryTraceFlag)); } }
		private bool ShowQualify { get { return ClassTrace.IsTraceEnabled(typeof(TrustQualifyCollectionTraceFlag)); } }
		private bool ShowStatements { get { return ClassTrace.IsTraceEnabled(typeof(TrustQualifyStatementTraceFlag)); } }
		private bool ShowImport { get { return ClassTrace.IsTraceEnabled(typeof(TrustCollectionImportTraceFlag)); } }

		/// <summary>
		/// Only the outermost call creates a writer with the given tag; deeper calls open a
		/// NestedQualify section in the same writer. Example: Qualify re-entering Qualify moves the
		/// count from 0 to 1 (create) and 1 to 2 (Start); closing goes 2 to 1 (End) and 1 to 0
		/// (dispose).
		/// </summary>
		private OperationJournalWriter OpenJournal(string tag)
		{
			if (_journalopencount.Value == 0)
			{
				_journal.Value			= new OperationJournalWriter(tag);
			}
			else
			{
				_journal.Value.Start("NestedQualify");
			}
			_journalopencount.Value++;
			return _journal.Value;
		}
		/// <summary>
		/// Mirrors OpenJournal: each call must match one earlier OpenJournal on the same thread. At
		/// depth 0 the thread slot is cleared before disposing, so later code cannot reach a
		/// disposed writer.
		/// </summary>
		private void CloseJournal()
		{
			_journalopencount.Value--;
			if (_journalopencount.Value == 0)
			{
				var j				= _journal.Value;
				_journal.Value		= default(OperationJournalWriter);
				if (j != null) j.Dispose();
			}
			else
			{
				_journal.Value.End();
			}
		}

		/// <summary>
		/// Renders the summary of all current permissions through the converter service.
		/// </summary>
		public string ToDebugString()
		{
			return TrustStatementConverter.ToDebugString(Summary);
		}

		public override string ToString()
		{
			return "TrustCollection("+ID+", "+URI+")";
		}

		private void Warning(string message) => Log.Warning("{0}", message);

		// ITrustCollection ---------------------------------------------------

		public ITrustCollection WithGroup(TrustCollectionGroup group)
		{
			Group = group;
			return this;
		}

		/// <summary>
		/// Add an intent or cascaded collection into the trust collection
		/// for later consultation.
		/// </summary>
		/// <param name="argument"></param>
		public bool Add(object argument)
		{
			var		result	= false;
			// Additions are serialised on SyncRoot; Qualify does not take this lock.
			lock (SyncRoot)
			{
				var 	m	= Log.CreateDebug().WithEventCode(this,nameof(Add));
				try
				{
					// Opened inside the try so the finally always closes it, also when the
					// argument is refused.
					OpenJournal(nameof(TrustCollection)+"."+nameof(Add));
					var		decl	= argument as TrustStatement;
					if (decl != null)
					{
						result		= AddStatement(decl);
					}
					else
					{
						var		cascade	= argument as ITrustCollection;
						if	(cascade != null)
						{
							result	= AddCascade(cascade);
						}
						else
						{
							// Anything that is neither a statement nor a collection, null
							// included, ends here; the catch logs it as a warning and rethrows.
							throw new ArgumentException("E2162-18: trust collection has not accepted argument ["+argument+"].");
						}
					}
					m = m.WithHeader("M2754-06: trust collection [{0}] extended:",this);
				}
				catch (Exception x)
				{
					m = m.WithSeverity(Common.LogSeverity.Warning).WithHeader("E2162-19: trust collection extension error:\n{0}",x.ToSummaryString());
					throw;
				}
				finally
				{
					// The journal text is submitted only when the collection trace flag is on, and
					// it must be read before CloseJournal disposes the writer.
					if (ClassTrace.IsTraceEnabled(typeof(TrustCollectionTraceFlag)))
					m.WithData(_journal.Value.GetText()).Submit();
					CloseJournal();
				}
			}
			return result;
		}
		/// <summary>
		/// Attempt to quality the given subject for the given intention and return
		/// the applicable statement.
		/// </summary>
		/// <param name="argument"></param>
		/// <param name="intent"></param>
		public ResolutionStatement Qualify(object argument, object intent, ITrustQualificationContext context)
		{
			var				m	= Log.CreateDebug().WithEventCode(this,nameof(Add));
			// Without a caller context a top-level one is created, whose NestingDepth is 0, so
			// this call counts as outermost for logging.
			context = context ?? new TrustCollectionQualificationContext(this);
			var				show	= ShowQualify && context.NestingDepth == 0;
			ResolutionStatement		resolution;
			try
			{
				OpenJournal(nameof(TrustCollection)+"."+nameof(Qualify));
				// Converting the argument registers its subject in this collection if it was not
				// known yet.
				var		subject		= ConvertToSubject(argument);
				subject.OnBeforeQualify(intent.GetType());
				// Intercept handlers come first: a non-indifferent answer from them is returned
				// without consulting the stored statements.
				resolution			= ShouldIntercept(subject,intent,context);
				if (resolution.IsIndifferent())
				{
					resolution			= QualifySubject(subject,intent,context);
				}

				Journal.Write("Resolution",resolution);

				if (resolution is AcceptStatement)	m = m.WithSeverity(Common.LogSeverity.Success);
				if (resolution is RejectStatement)	m = m.WithSeverity(Common.LogSeverity.Error);

				m = m.WithHeader("M2380-03: TRUST [{0,-40}] subject [{1,-80}] qualified [{2}]", intent, subject, resolution);
			}
			catch (Exception x)
			{
				m = m.WithSeverity(Common.LogSeverity.Warning).WithHeader("trust collection extension error:\n{0}",x.ToSummaryString());
				throw;
			}
			finally
			{
				// Only the outermost journal level on this thread submits the collected text, so
				// nested Qualify calls that reach this collection again do not log partial
				// journals.
				if (_journalopencount.Value == 1)
				{
					if (show)
					{
						m.WithData(Journal.GetText()).Submit();
					}
				}
				CloseJournal();
			}
			// The one-line summary is logged only for top-level contexts, after the journal has
			// been closed.
			if (context.NestingDepth == 0 && ShowSummary)
			{
				Log.CreateDebug()
					.WithSeverity(resolution.IsAccepted() ? Common.LogSeverity.Success : resolution.IsIndifferent() ? Common.LogSeverity.Debug : Common.LogSeverity.Error)
					.WithHeader("M2438-15: TRU.Q [{0,-42}] TOP [{1,-40}] ===> [{2,16}] in {3}.", argument, intent, resolution.GetType().Name.TrimSuffix("Statement"), URI.Quote(default(QuoteFormat)))
					.Submit();
			}
			return resolution;
		}

		/// <summary>
		/// Add all intents into this collection.
		/// </summary>
		/// <param name="collection">Collection to merge into this one.</param>
		/// <returns>True, if something has actually changed.</returns>
		public bool AddCascade(ITrustCollection collection)
		{
			bool		result;
			lock (SyncRoot)
			{
				// A cycle exists when this collection is already reachable from the one being
				// added; with A cascading into B, B.AddCascade(A) throws because A.IsCascaded(B)
				// finds B in A's cascade.
				if (collection.IsCascaded(this))
				{
					throw new ArgumentException("E2391-10: cannot cascade collection "+collection.URI+" into "+this.URI+" as this would cause a cylce.");
				}
				// A collection already listed is not added twice and the call returns false.
				if ((collection != this) && !_cascade.Contains(collection))
				{
					_cascade.Add(collection);
					result	= true;
				}
				else
				{
					result	= false;
				}
			}
			return result;
		}

		/// <summary>
		/// Return true if the given trust collection will always be included
		/// when the given collection is used.
		/// </summary>
		/// <param name="c"></param>
		/// <returns></returns>
		public bool IsCascaded(ITrustCollection c)
		{
			// A collection counts as cascaded into itself; otherwise the search recurses
			// depth-first through each copied cascade list.
			if (this == c)
			{
				return true;
			}
			return Cascade.Any(e => e.IsCascaded(c));
		}

		/// <summary>
		/// Return the known trust statements that are currently associated with
		/// the given subject key, or an empty sequence if no such key is known.
		/// </summary>
		///
		/// <param name="subject"></param>
		///
		/// <returns></returns>
		public IEnumerable<TrustStatement> InquireSubjectKey(Subject subject)
		{
			Subject					match;
			IEnumerable<SubjectPermission>	result;
			// Looked up by KeyID only, so qualified-name subjects held in _names are not found
			// here.
			lock (_subjects)
			{
				if (_subjects.TryGetValue(subject.KeyID,out match))
				{
					result			= match.GetPermissions();
				}
				else
				{
					result			= Array.Empty<SubjectPermission>();
				}
			}
			return result.Select(e => e.Statement);
		}

		SubjectPermission ITrustCollectionModify.CreatePermission(Subject subject, object intent, TrustStatement statement)
		{
			// The sequence is taken with Interlocked before the lock, so numbers stay unique while
			// the dictionary insert is locked separately.
			var		permission	= new SubjectPermission(Interlocked.Increment(ref _permissionsequence),intent,statement);
			lock (SyncRoot)
			{
				_permissions.Add(permission.Sequence,permission);
			}
			return permission;
		}
		void ITrustCollectionModify.InvalidatePermission(SubjectPermission removed)
		{
			// A null permission is ignored, and so is a sequence no longer present, since
			// Dictionary.Remove then returns false.
			if (removed != null)
			{
				lock (SyncRoot)
				{
					_permissions.Remove(removed.Sequence);
				}
			}
		}

		/// <summary>
		/// Request evidence from the given collection.
		/// </summary>
		///
		/// <param name="subject"></param>
		///
		/// <param name="intent"></param>
		///
		/// <returns>True, if statements added.</returns>
		///
		internal bool RequestEvidence(Subject subject, object intent)
		{
			var		isnew	= true;
			var		changed	= false;

			// Without EvidenceRequired handlers nothing is added and false is returned; the method
			// writes to the journal either way, so a journal must be open on the calling thread.
			if (EvidenceRequired == null)
			{
				Journal.WriteEmptyElement("NoEvidenceInjected");
			}
			else
			{
				using (Journal.CreateBracket("RequestEvidence"))
				{
					var		evargs	= new TrustCollectionEventArgs(subject,intent);
					Journal.Write("Subject",evargs.Subject);
					Journal.Write("Intent",evargs.Intent);
					// Handlers put statements into evargs.Results, and each is then added in turn.
					EvidenceRequired?.Invoke(this,evargs);
					foreach (var s in evargs.Results)
					{
						// A failing statement is journaled and skipped so the remaining evidence
						// is still added; the result becomes true once any statement was added.
						try
						{
							if (AddStatement(s))
							{
								Journal.Write("Result",s);
								changed	|= isnew;
							}
						}
						catch (Exception x)
						{
							Journal.Write("Error",x.ToSummaryString());
						}
					}
				}
			}
			return changed;
		}

		internal ResolutionStatement QualifyCascade(Subject subject, object intent, ITrustQualificationContext context)
		{
			// Collections are tried in cascade order and the first non-indifferent answer wins; if
			// every collection is indifferent or skipped, indifferent is returned.
			var			result	= (ResolutionStatement)new IndifferentStatement();
			foreach (var c in Cascade)
			{
				// With a null context no cascaded collection is qualified.
				if (context != null)
				{
					// The context may skip a collection; the top-level context skips the
					// collection it was created for.
					if (context.ShouldCascadeInto(c,subject,intent))
					{
						result		= c.Qualify(subject,intent,context);
					}
				}
				if (result is IndifferentStatement)
				{
					continue;
				}
				break;
			}
			return result;
		}

		TrustStatement ITrustCollectionModify.GetQualifiedNamePermissions(string qname, Type typeintent)
		{
			QualifiedNameSubject	s	= null;
			TrustStatement			p	= null;
			lock (_names)
			{
				// The name lookup ignores letter case; an unknown name returns null, and so does a
				// known name with no permission for the intent type.
				_names.TryGetValue(qname,out s);
			}
			if (s != null)
			{
				s.TryGetPermission(typeintent,out p);
			}
			return p;
		}

		// private lifecycle pieces -------------------------------------

		private bool AddStatement(TrustStatement s)
		{
			var		result	= false;
			// Composite statements are flattened recursively, and the result is true if any
			// contained statement was added.
			switch (s)
			{
				case ExplicitTrustStatement e : result = AddExplicitIntent(e); break;
				case SignedIntentStatement x  : result = AddSignedIntent(x); break;

				case SummaryFreshnessStatement q :
					foreach (var t in q.Items)
					{
						result		|= AddStatement(t);
					}
					break;

				case TrustCollectionStatement x :
					foreach (var e in x.GetElements())
					{
						result		|= AddStatement(e);
					}
					break;

				case PrivateKeyHolderStatement d :
					// A key-holder statement becomes an explicit key-loading trust for the default
					// subject; without a default subject it is ignored.
					if (_defaultsubject != null)
					{
						result		|= AddExplicitIntent(
							new ExplicitTrustStatement(new ExplicitKeyLoading(),_defaultsubject,null,d));
					}
					else
					{
						StatementIgnored(s);
					}
					break;

				// Reported as a change although nothing is stored.
				case ContextChangedStatement _ :
					result			= true;
					break;

				case EmptyTrustStatement _ :
					break;

				// Unrecognised statement types are ignored and return false.
				default							: StatementIgnored(s); break;
			}
			return result;
		}

		/// <summary>
		/// Records the statement on the subject for its intent and journals the sequence the
		/// subject returns; it always returns true, so a repeated statement still counts as a
		/// change.
		/// </summary>
		private bool AddStatement(Subject subject, IntentTrustStatement statement, params object[] arguments)
		{
			int sequence;
			using (Journal.CreateBracket("Add"))
			{
				Journal.Write("Subject",subject);
				Journal.Write("Intent",statement.Intent);
				sequence			= subject.SetPermission(statement.Intent,statement);
				if (ShowImport) Log.Debug("M2579-01: TRADD {0,-10} {1,5} {2,-46} {3}", Group, sequence, URI, statement);
				Journal.Write("Sequence",sequence);
				Journal.Write("Statement",statement);
			}
			return true;
		}

		private bool AddExplicitIntent(ExplicitTrustStatement s)
		{
			// The statement object itself is changed: a null subject is replaced by the default
			// subject before conversion.
			s.Subject		= s.Subject ?? _defaultsubject;
			var		subject	= ConvertToSubject(s.Subject);
			return AddStatement(subject,s);
		}

		private bool AddSignedIntent(SignedIntentStatement s)
		{
			s.Subject		= s.Subject ?? _defaultsubject;
			// The signer is converted first, which registers it as a subject of this collection,
			// although the statement is stored on the signed subject.
			var		signer	= ConvertToSubject(s.Signature);
			var		subject	= ConvertToSubject(s.Subject);
			return AddStatement(subject,s,signer);
		}

		/// <summary>
		/// Convert the subject argument into a canonical subject type.
		/// </summary>
		///
		/// <param name="argument"></param>
		///
		/// <returns></returns>
		///
		internal Subject ConvertToSubject(object argument)
		{
			Subject			result	= null;
			// Loops until a canonical subject is made, unwrapping one level per pass. Example: a
			// Base32 string becomes a KeyIdentifier on the first pass and a KeyIdentifierSubject
			// on the second, while an email-form string becomes a QualifiedNameSubject at once.
			while (result == null)
			{
				if (argument == null)
				{
					throw new ArgumentException("E2537-07: trust collection missing subject.");
				}
				switch (argument)
				{
					// A PrincipalSubject is not returned as it is; its principal is looked up
					// again, so the instance stored for its key is returned.
					case PrincipalSubject p			: argument = p.Principal; break;
					case KeyIdentifierSubject k		: argument = k.Identifier; break;
					case ISecurityPrincipal prin		: result = ConvertToPrincipalSubject(prin); break;
					case SignerStatement s			: result = ConvertToSubject(s.Signer); break;
					case KeyIdentifier id				: result = ConvertToKeyIdentifierSubject(id); break;
					case QualifiedNameIdentifier q	: result = ConvertToQualifiedNameSubject(q); break;
					case PrincipalSubjectStatement s	: argument = s.Principal; break;
					case string str					:
						// The Base32 form is tested before the email form; a string matching
						// neither raises a conversion error.
						if (NameValidation.ValidateBase32Identifier(str))	argument = new KeyIdentifier(str);
						else if	(NameValidation.ValidateEmailName(str))	result = ConvertToQualifiedNameSubject(str);
						else throw new ControllerConversionException(this, argument, typeof(Subject), 775);
						break;
					default							: throw new ArgumentException("E2391-02: trust subject argument ["+argument+"] was not supported.");
				}
			}
			return result;
		}

		private Subject ConvertToQualifiedNameSubject(QualifiedNameIdentifier argument)
		{
			return ConvertToQualifiedNameSubject(argument.Name);
		}

		private QualifiedNameSubject ConvertToQualifiedNameSubject(string name)
		{
			QualifiedNameSubject s;
			lock (_names)
			{
				if (!_names.TryGetValue(name,out s))
				{
					s = new QualifiedNameSubject(this,name);
					_names.Add(name,s);
				}
			}
			return s;
		}

		private Subject ConvertToKeyIdentifierSubject(KeyIdentifier id)
		{
			Subject s;
			// _subjects is locked on itself here and wherever else it is read or written.
			lock (_subjects)
			{
				// The first sight of a key ID creates and stores its subject; later calls return
				// that same instance.
				if (!_subjects.TryGetValue(id.ID,out s))
				{
					s = new KeyIdentifierSubject(this,id);
					_subjects.Add(id.ID,s);
				}
			}
			return s;
		}

		private Subject ConvertToPrincipalSubject(ISecurityPrincipal principal)
		{
			Subject		subject;
			var			id		= principal.KeyID;
			lock (_subjects)
			{
				// A principal replaces a non-principal subject with the same key ID by a
				// PrincipalSubject built around the previous subject; an existing PrincipalSubject
				// is kept even if the principal object differs.
				if (!_subjects.TryGetValue(id,out subject))
				{
					subject		= new PrincipalSubject(this,principal,null);
					_subjects.Add(id,subject);
				}
				else if (!(subject is PrincipalSubject))
				{
					subject		= new PrincipalSubject(this,principal,subject);
					_subjects[id] = subject;
				}
			}
			return subject;
		}

		/// <summary>
		/// Check whether the intent is currently satisfied.
		/// </summary>
		///
		/// <param name="intent"></param>
		///
		/// <param name="statement"></param>
		///
		/// <returns></returns>
		///
		internal ResolutionStatement EvaluateStatement(object intent, TrustStatement statement, ITrustQualificationContext context)
		{
			// Starts as null so that the += accumulation and the final null check can tell whether
			// anything was evaluated.
			ResolutionStatement		result	= default(ResolutionStatement);
			TrustReason				reason	= TrustReason.Unspecified;
			switch (statement)
			{
				case null :
					result				= new IndifferentStatement();
					break;

				case ResolutionStatement s :
					result				= s;
					break;

				// An empty collection statement leaves the result null and ends in the indifferent
				// fallback with an unspecified reason.
				case TrustCollectionStatement s :
					foreach (var e in s.Statements)
					{
						result			+= EvaluateStatement(intent,e,context);
					}
					break;

				// Intent statements are evaluated only for StereoType intents; other intent types
				// fall to the default case.
				case IntentTrustStatement s when (intent is StereoType t) :
					if (IntentComparer.IsCompatibleIntent(s.Intent,t))
					{
						switch (statement)
						{
							// Signed intents defer to the signer's own qualification; explicit
							// statements return their stored resolution.
							case SignedIntentStatement si :
								result	= EvaluateSignedIntentStatement(intent,si,context);
								break;

							case ExplicitTrustStatement e :
								result	= e.Resolution;
								break;

							default :
								reason	= TrustReason.UnsupportedStatement;
								break;
						}
					}
					else
					{
						reason = TrustReason.IncompatibleIntent;
					}

					break;

				default :
					reason				= TrustReason.UnsupportedIntentTrust;
					break;
			}
			// Every unused statement logs a warning with its reason and counts as indifferent
			// instead of failing.
			if (result == null)
			{
				Warning(
					 "E2371-10: trust statement ["
					+statement
					+"] intent ["+intent
					+"] was not used ("
					+reason.ToString()
					+"), stay indifferent.");
				result = new IndifferentStatement();
			}
			else
			{
				// Only accepted or rejected outcomes are traced.
				if (ShowStatements && !result.IsIndifferent())
				{
					Log.CreateDebug()
						.WithSeverity(result.IsAccepted() ? Common.LogSeverity.Success : Common.LogSeverity.Error)
						.WithHeader("M2579-22: TCS {0,-20} {1,-48} {2,-42} {3}",result.GetType().Name,intent,URI,statement.GetType().Name)
						.Submit();
				}
			}
			return result;
		}

		private ResolutionStatement ShouldIntercept(Subject subject, object intent, ITrustQualificationContext context)
		{
			// Handler results are combined with +=; with no handler attached or no result
			// returned, indifferent is returned.
			ResolutionStatement		result	= default(ResolutionStatement);
			var						evargs	= new TrustCollectionEventArgs(subject,intent);
			QualifyIntercept?.Invoke(this,evargs);
			foreach (var s in evargs.Results)
			{
				switch (s)
				{
					case ResolutionStatement p	:
						result				+= p;
						break;

					default						:
						result				+= EvaluateStatement(intent,s,context);
						break;
				}
			}
			return result ?? new IndifferentStatement();
		}

		private ResolutionStatement QualifySubject(Subject subject, object intent, ITrustQualificationContext context)
		{
			using (Journal.CreateBracket("QualifySubject"))
			{
				Journal.Write("Intent",intent);
				// A new function is built for each call, bound to the caller's context and this
				// collection's intent logic.
				var		function	= new TrustQualifyFunction(context,this).WithLogic(Logic);
				var		result		= function.Compute(subject,intent);

				return result;
			}
		}

		/// <summary>
		/// Determine if the given trust type is matched by the given
		/// signature statement.
		/// </summary>
		///
		/// <param name="si"></param>
		///
		/// <returns></returns>
		///
		private ResolutionStatement EvaluateSignedIntentStatement(object intent, SignedIntentStatement si, ITrustQualificationContext context)
		{
			ResolutionStatement		result;
			// The signer is converted, Logic maps the requested intent to the intents a signer
			// must hold, and each is qualified against the collection that CollectionSelector
			// picks for the signer, combining the outcomes.
			IEnumerable<object>		intents = null;
			ITrustCollection		cascade;
			Subject					signer = null;
			try
			{
				// convert signer to key signature
				signer = ConvertToSubject(si.Signature.Signer);

				// find the signer intents
				intents = Logic.GetSignerIntents(intent);
				if (!intents.Any())
				{
					throw new TrustIntentLogicException(
						"E2165-03: trust logic does not define any signer intents for ["+intent+"].");
				}

				// check them through the cascade selector
				cascade = CollectionSelector.SelectCollection(this,signer);
				result = new IndifferentStatement();
				foreach (var i in intents)
				{
					result	+= cascade.Qualify(signer,i,context);
				}
				// The signer is attached as an argument unless the combined result already carries
				// a subject.
				if (!result.Arguments.OfType<Subject>().Any())
				{
					result		= result.WithArgument(signer);
				}
			}
			catch (Exception x)
			{
				// Any failure, including a missing signer intent, becomes a rejection carrying the
				// exception.
				result = new RejectStatement(x.GetType()).WithError(x);
			}
			// Warns for indifferent results as well as rejections.
			if (!result.IsAccepted())
			{
				Warning(
					 "W2578-24: signer ["
					+signer
					+"] was not accepted intent ["
					+intent
					+"] by ["
					+result
					+"].");
			}
			return result;
		}

		private TrustStatement BuildSummaryStatement()
		{
			lock (SyncRoot)
			{
				// Built from the statements of all current permissions.
				return new TrustCollectionStatement(_permissions.Values.Select(e => e.Statement));
			}
		}

		private void StatementIgnored(TrustStatement s)
		{
		}
	}
}
