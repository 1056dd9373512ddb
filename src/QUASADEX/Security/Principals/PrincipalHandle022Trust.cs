/*
 * Manages how a principal's trust is established: a trust collection built on first use, a
 * validation state machine, and queued events that carry work onto the principal's event
 * processing. Public calls such as SetTrust and InvalidateTrust act directly when already
 * processing events and otherwise queue an event for the handlers registered in the constructor.
 * Validation first waits for decided freshness, then qualifies the name against the qualified
 * domain, then qualifies an AcceptPrincipal intent whose result becomes the Accepted or Untrusted
 * state. Qualification runs on a separate task and reports back only by queuing further events.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Common;
using QUASADEX.Commands;
using QUASADEX.Commands.Identity;
using QUASADEX.Extensions;
using static QUASADEX.Extensions.IExecutionTargetIdentityExtensions;
using QUASADEX.Commands.Security;
using QUASADEX.Exceptions;
using QUASADEX.Security.Authentication;
using static QUASADEX.Security.Principals.PrincipalHandle000Abstract;
using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Trust;
using QUASADEX.Trust;
using QUASADEX.Trust.Statements;
using static QUASADEX.Trust.TrustCollection;
using QUASADEX.Interfaces;

namespace QUASADEX.Security.Principals
{
   public abstract class PrincipalHandle022Trust : PrincipalHandle021Evidence
   {
      #region state

      /// <summary>
      /// The first member, initial, is the default, so TriggerConcludeAccept does nothing until
      /// InvalidateTrust has moved the state to notvalid.
      /// </summary>
      enum TrustValidationState
      {
         initial,
         notvalid,
         qualify,
         completed,
         invalidafter,
      }

      /// <summary>
      /// The collection is built on the first read of Trust, so its name uses PrimaryName and KeyID
      /// as they are at that moment.
      /// </summary>
      private readonly Lazy<ITrustCollection> _trust;

      private TrustValidationState _validated;

      #endregion

      #region construction

      /// <summary>
      /// The handlers must be registered here because every off-thread call below is turned into
      /// one of these queued events.
      /// </summary>
      public PrincipalHandle022Trust(IExecutionTarget target) : base(target)
      {
         _trust = new Lazy<ITrustCollection>(AcquireTrustCollection);

         AddHandler<SetTrustEvent>(ProcessSetTrustStatement);
         AddHandler<QualifyTrustEvent>(ProcessQualifyTrust);
         AddHandler<InvalidateTrustEvent>(ProcessInvalidateTrust);
         AddHandler<ConclusionEvent>(ProcessConclusion);
      }

      #endregion

      #region properties

      public sealed override ITrustCollection Trust => _trust.Value;

      #endregion

      #region upward notifications

      protected override void OnStateChanged(PrincipalState sold, PrincipalState snew)
      {
         base.OnStateChanged(sold, snew);

         // Re-validating resets the name result, so the next ProcessValidateTrust starts name
         // validation again.
         if (snew is Revalidating)
            SetNameState(new UnvalidatedName());
      }

      protected override void OnFreshnessChanged(FreshnessState sold, FreshnessState snew)
      {
         base.OnFreshnessChanged(sold, snew);

         // Losing freshness queues an indifferent name report, which ProcessReportNameTrust
         // records as an untrusted name.
         if (snew is UnFresh)
         {
            var r = new ReportNameTrustEvent(new IndifferentStatement());

            this.QueueEvent(r);
         }
      }

      #endregion

      #region ITrustSet

      // Interface.
      public sealed override void InvalidateTrust()
      {
         // Inside event processing the state changes at once; SetValidated ignores a repeat, so
         // calling this twice in one handler is harmless.
         if (IsProcessing)
         {
            SetValidated(TrustValidationState.notvalid);
         }
         else
         {
            var e = new InvalidateTrustEvent();

            this.QueueEvent(e);
         }
      }

      public sealed override bool SetTrust(object argument)
      {
         bool result;

         // Outside event processing the call queues a SetTrustEvent and blocks on its result until
         // the handler has run.
         if (IsProcessing)
         {
            if (argument is TrustStatement s)
            {
               result = AddTrustStatement(s);
            }
            else if (argument is ITrustCollection next)
            {
               result = this.Trust.AddCascade(next);
            }
            else if (argument is IDomainHandle domainHandle)
            {
               var domain = GetHostingDomain();

               // A domain handle is applied only when its name matches the hosting domain; any
               // other domain is warned about and yields false.
               if (domainHandle.Name == domain?.Name)
               {
                  result = this.SetDomainHandle(domainHandle);
               }
               else
               {
                  this.Warning($"W2585-15: principal [{this}] trust argument [{argument?.ToString()}] was not used.");
                  result = false;
               }
            }
            else
            {
               // Any argument that is not a statement, collection or domain handle throws rather
               // than returning false.
               throw new TrustArgumentException($"E2438-19: principal cannot derive trust argument from [{argument?.ToString()}].");
            }
         }
         else
         {
            result = this.QueueEvent(new SetTrustEvent(argument)).WaitAndValidate().Result;
         }

         return result;
      }

      private void ProcessInvalidateTrust(InvalidateTrustEvent e)
      {
         this.InvalidateTrust();
      }

      private void ProcessSetTrustStatement(SetTrustEvent e)
      {
         Exception error = null;

         // Any exception is caught and passed to Complete, so it is recorded on the event for the
         // waiting SetTrust caller rather than escaping the handler.
         try
         {
            if (this.SetTrust(e.Argument))
            {
               InvalidateTrust();
            }
         }
         catch (Exception x)
         {
            error = x;
         }

         e.Complete(error);
      }

      #endregion

      #region IPrincipalTrust

      protected override void ProcessValidateTrust(ValidateTrustEvent e)
      {
         // Until freshness is decided nothing is started; name validation runs first, and only a
         // finished name result lets the accept conclusion begin.
         if (Freshness is DecidedFreshness)
         {
            if (SName is UnvalidatedName)
            {
               SetNameState(new ValidatingName());
               StartNameValidation();
            }
            else if (SName is ValidatingName)
            {
               // ignore, processing.
            }
            else
            {
               TriggerConcludeAccept();
            }
         }

         base.ProcessValidateTrust(e);
      }

      private void ProcessQualifyTrust(QualifyTrustEvent e)
      {
         DomainCondition c = new Commands.Identity.Conditions.DomainTrustAvailableCondition();

         // Unless the event opts out, qualification is deferred behind a DomainWaitEvent until
         // domain trust is available.
         if (!e.NoDomainWait && ShouldWaitForDomainCondition(c))
         {
            if (ShowDomain || ShowValidation)
               Common.Log.Debug("{0}", $"M2579-10: principal [{this}] qualify [{e.Intent}] wait for domain [{DState}] condition [{c.GetType().Name}] ...");

            var d = new DomainWaitEvent(e, c);

            this.QueueEvent(d);
         }
         else
         {
            QualifyTrustStart(e);
         }
      }

      protected override void ProcessFreshnessResolution(FreshnessResolutionEvent e)
      {
         var r = e.Resolution;

         // Accept makes the principal fresh; Reject or Confirm is searched for a revocation; any
         // other result is retried later only while the domain is still pending.
         if (r is AcceptStatement)
         {
            SetFreshnessState(new Fresh());
         }
         else if (r is RejectStatement || r is ConfirmStatement)
         {
            ExtractFreshnessRejectStatement(r);
         }
         else if (DState is IPendingDomainState)
         {
            this.Warning($"W2128-08: principal [{this}] freshness [{r}] in state [{DebugState}].");

            SetFreshnessState(new RefreshLater());
         }
         else
         {
            SetFreshnessState(new NoFreshness());
         }
      }

      protected override void ProcessReportNameTrust(ReportNameTrustEvent e)
      {
         if (e.IsTrustedName)
            SetNameState(new TrustedName());
         else
            SetNameState(new UnTrustedName());

         base.ProcessReportNameTrust(e);
      }

      private void ProcessConclusion(ConclusionEvent e)
      {
         // Marking the validation completed means a later TriggerConcludeAccept does nothing until
         // trust is invalidated again.
         SetValidated(TrustValidationState.completed);

         if (e.Resolution is AcceptStatement a)
         {
            SetState(new Accepted(a));
         }
         else
         {
            TraceValidation("not accepted, remain untrusted.");
            SetState(new Untrusted());
         }
      }

      #endregion

      #region TrustCollection

      /// <summary>
      /// Every added statement invalidates trust and returns true; explicit trust-list-signer
      /// intents are also copied into the target identity manager's collection.
      /// </summary>
      protected bool AddTrustStatement(TrustStatement s)
      {
         // offer the statement to the trust collection of the target
         this.Trust.Add(s);

         // directly add explicit trust list signers to the identity manager of the target
         foreach (var intent in s.GetElements().OfType<IntentTrustStatement>())
         {
            // nb - do not check application trust list here, only explicit
            if (intent is ExplicitTrustStatement && intent.Intent is TrustListSigner)
               this.Target.GetIdentityManager().Trust.Add(intent);
         }

         this.InvalidateTrust();

         return true;
      }

      protected void AnalyzeCertificateTrust()
      {
         try
         {
            // Each statement the chain analyzer reports goes through AddTrustStatement; any
            // failure is rethrown as PrincipalUntrustedException with the original as inner
            // exception.
            var a = new ImplicitCertificateChainAnalyzer(this.Target);

            a.AnalyzeTrust(this.Certificate, s => this.AddTrustStatement(s));
         }
         catch (Exception x)
         {

            throw new PrincipalUntrustedException("E3133-02: principal [" + this + "] certificate was not trusted.", x);
         }
      }

      #endregion

      #region ITrustHandle

      protected override void OnQualifyIntercept(object sender, TrustCollectionEventArgs e)
      {
         // Subjects of type PrincipalSubject add no result here; other subjects are resolved and
         // qualified by their own trust collection.
         if (e.Subject is PrincipalSubject)
         {
         }
         else
         {
            // qualify a nested principal, So directly use the target IdentityManager.
            var principal = this.Target.ResolveIdentity(e.Subject);

            principal.GetService<ITrustCollection>(out ITrustCollection tc);

            // qualify for the intent.
            var r = tc.Qualify(principal, e.Intent);

            e.AddResult(r);
         }
      }

      #endregion

      #region impl.

      private ITrustCollection AcquireTrustCollection()
      {
         // For example, target data "A1", primary name "bob" and key "K9" give the name
         // "tc:A1:bob:K9".
         var n = new[] { "tc", ((BinaryIdentifier)this.Target.TargetIdentifier).Data.To7String(), this.PrimaryName, KeyID.To7String() }.ToSeparatorList(":");
         ITrustCollection t = new TrustCollection(this, n);

         // group 3 domain trust requests.
         t = t.WithGroup(TrustCollectionGroup.TCUserDomain);

         // cascade from the target collection
         t.AddCascade(this.Target.GetTrustCollection());

         t.EvidenceRequired += EvidenceRequired;
         t.QualifyIntercept += OnQualifyIntercept;

         return t;
      }

      private void QualifyTrustStart(QualifyTrustEvent e)
      {
         // The work runs on a separate task, so e.Complete and its OnComplete callbacks happen off
         // the event processing.
         var task = new Task(() => QualifyTrustWork(e));

         task.Start();
      }

      private void QualifyTrustWork(QualifyTrustEvent e)
      {
         ResolutionStatement r;

         try
         {
            this.ValidateEventProcessing(false);

            TraceValidation($"qualify [{e.Intent}] ...");

            r = this.Trust.Qualify(this, e.Intent);
         }
         catch (Exception x)
         {
            // A qualification error does not propagate; it becomes a RejectStatement carrying the
            // exception type.
            this.Warning($"W2579-09: principal [{this}] qualify trust error:\n{x.ToSummaryString()}");

            r = new RejectStatement(x.GetType());
         }

         e.Complete(r);
      }

      private void SetValidated(TrustValidationState snew)
      {
         // Actions fire only on a real change, and only entering qualify starts work, so repeated
         // requests do not start a second accept qualification.
         if (_validated != snew)
         {
            _validated = snew;

            switch (_validated)
            {
               case TrustValidationState.qualify:
                  StartQualifyAcceptPrincipal();
                  break;
            }
         }
      }

      private void OnFreshnessCompleted(Task task)
      {
         // Only a faulted task is logged; a successful one needs no action.
         if (task.Exception is Exception x)
            Log.Warning("W2438-26: [{0}] freshness request failed:\n{1}", this, x.ToSummaryString());
      }

      protected void StartNameValidation()
      {
         // Only a qualified domain has a name to check against; otherwise an indifferent result is
         // queued directly, which counts as an untrusted name.
         if (DState is QualifiedDomainState qds)
         {
            // [ Name | NameFingerprint ] qualify

            var isname = new IsNameOf(qds.Name.Name);

            this.StartQualify(isname, (r, ex) =>
            {
               var c = new ReportNameTrustEvent(r);

               this.QueueEvent(c);
            });
         }
         else
         {
            var isname = new IndifferentStatement();
            var c = new ReportNameTrustEvent(isname);

            this.QueueEvent(c);
         }
      }

      private void StartQualifyAcceptPrincipal()
      {
         // The qualification result is turned into a ConclusionEvent so that the state change
         // happens in ProcessConclusion.
         this.StartQualify(new AcceptPrincipal(), (r, ex) =>
         {
            var c = new ConclusionEvent(r);

            this.QueueEvent(c);
         });
      }

      private void StartQualify(Object intent, Action<ResolutionStatement, Exception> completion)
      {
         var e = new QualifyTrustEvent(intent);

         // The callback receives the event's Resolution and Error once QualifyTrustWork calls
         // Complete.
         e.OnComplete += (sender, args) =>
         {
            completion(e.Resolution, e.Error);
         };

         this.QueueEvent(e);
      }

      protected void TriggerConcludeAccept()
      {
         // Only notvalid advances, so the states initial, completed or an already running qualify
         // never start the accept qualification.
         if (_validated == TrustValidationState.notvalid)
            SetValidated(TrustValidationState.qualify);
      }

      private void ExtractFreshnessRejectStatement(ResolutionStatement s)
      {
         FreshnessState freshness = null;
         // The first revoked certificate status wins; for example, statuses that include no
         // revocation leave freshness null, which becomes NoFreshness.
         foreach (var c in s.Arguments.OfType<SignedIntentStatement>().Select(e => e.Intent).OfType<CertificateStatus>())
         {
            if (c is CertificateRevoked)
            {
               freshness = new Revoked(c);
               break;
            }
         }
         freshness = freshness ?? new NoFreshness();

         SetFreshnessState(freshness);
      }

      #endregion
   }
}
