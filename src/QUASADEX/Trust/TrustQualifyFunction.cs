/*
 * Decides whether a subject may hold an intent within one trust collection. It walks a fixed
 * sequence of stages and stops at the first stage whose result is not indifferent. In order, the
 * stages ask the intent's validator, the subject's own permission, delegation through a superior
 * subject, and finally further evidence or the collection's cascades. Delegation and cascades
 * recurse into other collections with this instance as their context, which raises NestingDepth by
 * one per level and indents trace output to match. Logic must be supplied through WithLogic before
 * Compute is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common;
using QUASADEX.Interfaces;
using QUASADEX.Commands.Security;
using QUASADEX.Operations;
using QUASADEX.StereoTypes;
using QUASADEX.Logging;
using QUASADEX.Comparers;
using static QUASADEX.Converter.CommonConverters;
using QUASADEX.Diagnostics;
using QUASADEX.Trust.Statements;
using QUASADEX.Extensions;
using QUASADEX.Security;

namespace QUASADEX.Trust
{
    internal class TrustQualifyFunction : ITrustQualificationContext
    {
        /// <summary>
        /// Compute visits these stages in declaration order, because the loop advances by adding
        /// one to the numeric value. Initial has no case, so it always advances straight to
        /// Validator.
        /// </summary>
        private enum State
        {
            Initial,
            Validator,
            Permissions,
            Delegation,
            Evidence,
            Final
        }

        /// <summary>
        /// All instances share this seed. Each constructor takes the next value atomically, so
        /// Sequence is unique per instance even when threads construct concurrently; for example,
        /// the 42nd instance traces as 000042.
        /// </summary>
        private static int _seedsequence;

        protected bool Verbose = ClassTrace.IsTraceEnabled(typeof(TrustQualifyFunctionTraceFlag));

        private readonly HashSet<ITrustCollection> _visited;

        public TrustCollection Collection { get; }

        protected ITrustQualificationContext Context { get; }

        public IntentLogic Logic { get; private set; }

        public OperationJournalWriter Journal => Collection.Journal;

        public int NestingDepth { get; }

        public int Sequence { get; }

        public TrustQualifyFunction(ITrustQualificationContext context, TrustCollection collection)
        {
            _visited = new HashSet<ITrustCollection>();

            Sequence = Interlocked.Increment(ref _seedsequence);

            Collection = collection ?? throw new ArgumentNullException();

            Context = context ?? throw new ArgumentNullException();

            // A top-level context at depth 0 gives depth 1. Each recursion through QualifyParent
            // or a cascade passes this instance as context and adds one more level.
            NestingDepth = Context.NestingDepth + 1;
        }

        /// <summary>
        /// Two spaces per nesting level; for example, depth 3 indents trace lines by six spaces.
        /// </summary>
        private string Padding => new string(' ', 2 * NestingDepth);

        public override string ToString()
        {
            return GetType().Name + "(" + Collection.ID + ", " + Collection.URI + ")";
        }

        private void Trace(string left, string message)
        {
            if (Verbose)
            {
                Log.Debug("{0}", (Padding + left).PadRight(32) + " " + Sequence.ToString("D6") + " " + message);
            }
        }

        private void Warning(string message)
        {
            Log.Warning("{0}", message);
        }

        public TrustQualifyFunction WithLogic(IntentLogic logic)
        {
            Logic = logic;

            return this;
        }

        /// <summary>
        /// Every cascade collection is allowed, and QualifyCascade consults this before each one.
        /// </summary>
        public bool ShouldCascadeInto(ITrustCollection c, object subject, object intent)
        {
            return true;
        }

        /// <summary>
        /// Returns the first non-indifferent resolution from the stages. When every stage stays
        /// indifferent and the loop reaches Final, it returns an indifferent statement.
        /// </summary>
        public ResolutionStatement Compute(Subject subject, object intent)
        {
            var result = (ResolutionStatement) new IndifferentStatement();

            var evidence = false;

            var state = State.Initial;

            using (Journal.CreateBracket("Compute", w => w.WriteAttributeString("Collection", Collection.URI)))
            {
                Journal.Write("Intent", intent);

                Journal.Write("Subject", subject);

                Trace("?????", intent + " ? " + subject + " on " + Collection.URI);

                // Each pass evaluates the current stage. An indifferent result moves on to the
                // next stage; any other result ends the loop, with state left at the deciding
                // stage for the final log line.
                while (!(state == State.Final))
                {
                    TrustStatement evaluation = new IndifferentStatement();

                    switch (state)
                    {
                        case State.Validator:

                            ITrustIntentValidator validator;

                            // If there is no validator for the intent, the evaluation stays
                            // indifferent.
                            if ((validator = Logic.GetIntentValidator(intent)) != null)
                            {
                                evaluation = validator.Validate(Collection, subject, intent);
                            }

                            break;

                        case State.Permissions:

                            evaluation = GetPermission(subject, intent);

                            break;

                        case State.Delegation:

                            evaluation = QualifyDelegation(intent, subject);

                            break;

                        case State.Evidence:

                            // The first visit only requests evidence and does not evaluate
                            // anything. If the collection reports new evidence, the Validator,
                            // Permissions and Delegation stages run again; otherwise the state
                            // stays Evidence, and the next pass, with evidence now set, tries the
                            // cascades. Evidence is requested only once, so the cascades are
                            // reached at most once and the loop ends.
                            if (evidence)
                            {
                                evaluation = QualifyCascade(subject, intent);
                            }
                            else
                            {
                                evidence = true;

                                if (Collection.RequestEvidence(subject, intent))
                                {
                                    state = State.Validator;
                                }
                                else
                                {
                                    state = State.Evidence;
                                }

                                Trace("~~~~~ " + state, "context " + Collection.URI);

                                continue;
                            }

                            break;
                    }

                    result = EvaluateToResolution(intent, evaluation);

                    if (result is IndifferentStatement)
                    {
                        state = (State) ((int) state + 1);
                    }
                    else
                    {
                        break;
                    }
                }

                if (Verbose)
                {
                    // Accepts log at Verbose severity, rejects at Warning, and indifferent results
                    // at Trace.
                    Log.CreateDebug().WithSeverity(result is AcceptStatement
                            ? LogSeverity.Verbose
                            : result is RejectStatement
                                ? LogSeverity.Warning
                                : LogSeverity.Trace)
                        .WithHeader("{0}", ((Padding + "===== " + state).PadRight(32) + " " + Sequence.ToString("D6") + " " +
                            result.GetType().Name.PadRight(20) + " " + intent.ToString().PadRight(40) + " " +
                            Collection.URI?.PadRight(40) + " " + subject)).Submit();
                }
            }

            return result;
        }

        /// <summary>
        /// When the subject has no permission for the intent, v holds whatever TryGetPermission
        /// leaves in it, and EvaluateToResolution turns a null into an indifferent result.
        /// </summary>
        private TrustStatement GetPermission(Subject subject, object intent)
        {
            TrustStatement v;

            if (subject.TryGetPermission(intent, out v))
            {
                Journal.Write("Permission", v);
            }
            else
            {
                Journal.WriteEmptyElement("NoPermission");
            }

            return v;
        }

        /// <summary>
        /// Looks up the subject's permission for each delegation intent that Logic returns for the
        /// intent and the subject's domain. An accepted delegation must carry a superior subject as
        /// an argument. That subject is then qualified for each super intent in its own collection
        /// until one result is not indifferent. Delegations that are not accepted, or that carry no
        /// subject, are skipped with a warning. The first delegation path with a decisive result
        /// ends the search.
        /// </summary>
        private ResolutionStatement QualifyDelegation(object originalintent, Subject subject)
        {
            var result = (ResolutionStatement) new IndifferentStatement();

            var domainname = default(string);

            DomainConverter.TryGetDomainName(subject.Name, out domainname);

            // map delegation paths through superior subject

            // we can have several domain indifferent validation structures

            foreach (var di in Logic.GetDelegation(originalintent, domainname))
            {
                Journal.Write("DelegationPath", di);

                TrustStatement v;

                if (subject.TryGetPermission(di, out v))
                {
                    ResolutionStatement r;

                    r = EvaluateToResolution(di, v);

                    if (!r.IsAccepted())
                    {
                        Warning("R2578-02: subject [" + subject + "] super [" + r + "] no delegation for [" + originalintent +
                                "].");

                        continue;
                    }

                    // The first Subject among the resolution's arguments is taken as the superior
                    // subject; any further ones are ignored.
                    var ss = r.Arguments.OfType<Subject>().FirstOrDefault();

                    if (ss == null)
                    {
                        Warning("W2165-26: trust resolution is missing a subject, ignored.");

                        continue;
                    }

                    // cascade evidence through by either qualifying subject directly if
                    // the superior type is the same otherwise delegate to qualifying
                    // function of appropriate collection

                    foreach (var superintent in Logic.GetSuperIntent(originalintent))
                    {
                        // Results for successive super intents are combined through the statement
                        // type's addition operator.
                        result += QualifyParent(ss, superintent);

                        if (!result.IsIndifferent())
                        {
                            break;
                        }
                    }
                }
                else
                {
                    Journal.WriteEmptyElement("NoDelegation");
                }

                if (!result.IsIndifferent())
                {
                    break;
                }
            }

            // coerce domain to request

            var accept = result as AcceptStatement;

            // Only accepts for domain intents are checked against the scope; rejects and other
            // intents pass through unchanged.
            if (accept != null && originalintent is DomainIntent)
            {
                result = CoerceDomainScope(accept, (DomainIntent) originalintent);
            }

            return result;
        }

        /// <summary>
        /// The collection is chosen for the parent subject. Passing this instance as context makes
        /// the nested qualification one level deeper.
        /// </summary>
        private ResolutionStatement QualifyParent(Subject parent, object superintent)
        {
            var result = CollectionSelector.SelectCollection(Collection, parent)
                .Qualify(parent, superintent, this);

            return result;
        }

        /// <summary>
        /// Rejects an accept whose scope is a domain scope naming a different domain from the
        /// intent, for example scope domain a against intent domain b. Accepts with any other kind
        /// of scope are returned unchanged.
        /// </summary>
        private ResolutionStatement CoerceDomainScope(AcceptStatement accept, DomainIntent intent)
        {
            ResolutionStatement result = null;

            var scope = accept.Scope;

            var ds = scope as Scopes.DomainTrustScope;

            if (ds != null)
            {
                if (ds.DomainName != intent.DomainName)
                {
                    Warning("W2438-29: TRUST scope [" + ds + "] intent [" + intent + "] rejected.");

                    result = new RejectStatement("CoerceDomainScope");
                }
            }

            return result ?? accept;
        }

        private ResolutionStatement QualifyCascade(Subject subject, object intent)
        {
            // A cascade goes a step further: because it is a context to be followed
            // for interrogation it carries through the current subject.

            ResolutionStatement result = new IndifferentStatement();

            // Cascades are tried in collection order with the same subject and intent, and the
            // first non-indifferent result wins.
            foreach (var cascade in Collection.Cascade)
            {
                if (ShouldCascadeInto(cascade, subject: subject, intent: intent))
                {
                    result = cascade.Qualify(subject, intent, this);
                }

                if (result is IndifferentStatement)
                {
                }
                else
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Never returns null. A null statement or a null evaluation becomes indifferent, and
        /// resolution statements are returned unchanged. Other statements are journaled and then
        /// evaluated by the collection, with this instance as context.
        /// </summary>
        private ResolutionStatement EvaluateToResolution(object intent, TrustStatement statement)
        {
            ResolutionStatement result;

            if (statement == null)
            {
                result = null;
            }
            else if (statement is ResolutionStatement)
            {
                result = (ResolutionStatement) statement;
            }
            else
            {
                Journal.Write("EvaluateStatement", statement);

                result = Collection.EvaluateStatement(intent, statement, this);
            }

            result = result ?? new IndifferentStatement();

            return result;
        }
    }
}
