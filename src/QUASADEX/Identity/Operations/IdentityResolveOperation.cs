/*
 * Resolves an identity argument to a single security principal by unwrapping it, digesting it into
 * a search qualifier, and querying progressively wider sources. Execute forces argument
 * validation, fixes the scope, resets results and the source queue, and logs the actor. Arguments
 * that already are principals or group handles are returned directly. Otherwise the digests go to
 * the actor's own principal search, then to the identity manager, then to catalog sources dequeued
 * one at a time until a result exists or the queue runs out. Accepted candidates pass a filter
 * into a set, and the first one is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common;
using Security;

using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Locators;
using QUASADEX.Commands.Platform;
using QUASADEX.Commands.Session;
using QUASADEX.Commands.Storage;
using QUASADEX.Converter;
using QUASADEX.Converter.Rules;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;

namespace QUASADEX.Identity.Operations
{
    internal class IdentityResolveOperation : StandardOperation
    {
        private readonly IIdentityManager _identitymanager;
        /// <summary>
        /// Accepted candidates; cleared by InitializeSearch, and its first element becomes the
        /// resolved identity.
        /// </summary>
        private readonly HashSet<ISecurityPrincipal> _results;

        private readonly Lazy<object> _argument;
        /// <summary>
        /// Not readonly because ResetSourceQueue swaps in a new Lazy, so the queue is rebuilt from
        /// the current parameters and scope on next use.
        /// </summary>
        private Lazy<Queue<Object>> _sources;

        private ResolutionScope _scope;
        /// <summary>
        /// Accepts every principal by default; AddResult applies it to each candidate.
        /// </summary>
        private Func<ISecurityPrincipal, bool> _filter;

        /// <summary>
        /// Catalog URIs that were searched; used only in the success message and the error texts.
        /// </summary>
        private readonly List<object> _sourcestried;

        private IQualifier _qualifier;

		protected Object Argument => _argument.Value;

		protected ResolutionScope Scope => ValidateScope();

        protected Queue<object> Sources => _sources.Value;

        /// <summary>
        /// Builder inputs, read later by ValidateArgument, ValidateScope and PopulateSourceQueue.
        /// </summary>
        protected readonly Parameters P = new Parameters();

        public IdentityResolveOperation(IExecutionContext ec) : base(ec, null)
        {

            _identitymanager = ec.Target.GetIdentityManager();
            _results = new HashSet<ISecurityPrincipal>();

            _argument = new Lazy<object>(ValidateArgument);
            _sourcestried = new List<Object>();
            _filter = ( ISecurityPrincipal p ) => true;
            
            // Ensures Sources is never null; InitializeSearch resets it again before searching.
            ResetSourceQueue();

        }

        public IdentityResolveOperation WithActor(Object argument)
        {
            SetActor(argument);
            return this;
        }

        public IdentityResolveOperation WithScope(ResolutionScope scope)
        {
            // A null scope keeps whatever scope was set before.
            P.Scope = scope ?? P.Scope;
            return this;
        }

        public IdentityResolveOperation WithPrivateRequested(bool argument)
        {
            // Only false is accepted; true throws E2163-14.
            if ( argument )
            {
                throw new NotSupportedException("E2163-14: unsupported option.");
            }
            return this;
        }

        public IdentityResolveOperation WithArgument(Object argument)
        {
            P.Argument = argument;
            return this;
        }

        /// <summary>
        /// Null is ignored; these sources are queued ahead of the default and superior storage
        /// locators.
        /// </summary>
        public IdentityResolveOperation WithCatalogs(IEnumerable<Object> arguments)
        {
            if (arguments != null)
            {
                P.Sources.AddRange(arguments);
            }
            return this;
        }

        public Object Execute()
        {

            var result = default(Object);

            var hasVerbose = ShowVerbose;

            CreateJournal(null);

            var schema = Log.CreateDebug().WithHeader("M2111-24: identity resolve ...");

            try
            {

                // Reading Argument runs ValidateArgument through the Lazy, so argument errors are
                // raised here before any search setup.
                _ = Argument;
                ValidateScope();
                InitializeSearch();
                ValidateActor();

                if ( Argument is ISecurityPrincipal || Argument is IGroupHandle )
                {
                    result = Argument;
                }
                else
                {

                    var digested = ConvertQualifier(Argument);

                    QuerySelf(digested);
                    QueryIdentityManager(digested);

                    ISecurityPrincipal r;

                    // Each iteration consumes one catalog source, and the loop stops once any
                    // result exists or SearchCatalog reports nothing left. Example: one caller
                    // catalog plus configured default storage gives a queue of catalog, default
                    // locator, superior locator, so at most three catalogs are searched.
                    while ( !IsRequestSatisfied(out r) )
                    {
                        if (!SearchCatalog(digested))
                        {
                            break;
                        }
                    }

                    // r stays null when every source was exhausted without a result, and
                    // AssessResult then throws.
                    result = r;

                }

                AssessResult(result);

                result = ValidateResult(result);

                Journal.Write("Result", result);

                schema = schema.WithHeader("{0}", "M2111-24: identity [" + result + "] resolved" + (_sourcestried.Any() ? " from sources " + _sourcestried.ToSeparatorList(", ") : "") + ".");
  
            }
            catch ( Exception ex )
            {

                // An error makes the closing log entry shown whenever warnings are enabled.
                hasVerbose |= ShowWarnings;

                schema = Log.CreateWarning().WithHeader("E2172-07: identity resolution error [" + ex.GetType().Name + "]:").WithExceptionData(ex);

                // General exceptions keep their own message; any other exception is wrapped with
                // the argument and the sources tried.
                if ( ex is IGeneralException )
                {
                    throw;
                }

                throw new IdentityResolutionException("E2172-07: identity [" + P.Argument + "] resolution failed" + (_sourcestried.Any() ? " from sources " + _sourcestried.ToSeparatorList(", ") : "") + ".", ex);

            }
            finally
            {
                EndJournal(schema, hasVerbose);
            }

            return result;

        }

        private Object ValidateArgument()
        {

            // A missing argument fails at once with E2164-06.
            var result = P.Argument ?? throw new ArgumentException("E2164-06: search argument required.");

            Journal.Write("OriginalArgument", result);

            result = ApplyScope(result);

            // Unwraps one layer per pass: runs commands that yield identities, extracts variables,
            // extracts asset identifiers accepting principal handles, and takes the inner value of
            // specifiers and publication elements. Participants and any other value end the loop.
            while (true)
            {

                if ( result is ICommandWithIdentityResult commandWithIdentity)
                {
                    result = new CommandExecuteRule().Apply(EC, result);
                }
                else if (result is IVariableIdentifier variableId)
                {
                    result = new VariableExtractionConversionRule().Apply(EC, result);
                }
                else if (result is IAssetIdentifier assetId)
                {
                    result = new AssetIdentifierMultiExtractionRule(new[] { typeof(IPrincipalHandle) }).Apply(EC, result);
                }
                else if ( result is IdentitySpecifier sp)
                {
                    result = sp.Argument;
                }
                else if (result is QUASADEX.Commands.Publication.Elements.PublicationIdentityElement pe)
                {
                    result = pe.Identity;
                }
                else if ( result is IParticipant pn)
                {
                    break;
                }
                else
                {
                    break;
                }
            }

            // Final normalization of whatever remains into a qualifier or a principal.
            result = SecurityConverter.ConvertToQualifierOrPrincipal(EC, result);

            return result;
        }

        private ResolutionScope ValidateScope()
        {

            if ( _scope == null )
            {
                // Chosen once and cached; without an explicit scope Legacy1777ResolutionScope is
                // used.
                _scope = P.Scope ?? new Legacy1777ResolutionScope();
                Journal.Write("Scope", _scope);
            }

            return _scope;

        }

        private void ValidateActor()
        {
            if ( Actor != null )
            {
                Journal.Write("Actor", Actor);
            }
            else
            {
                Journal.WriteEmptyElement("NoActor");
            }
        }

        private Object ValidateResult( Object result )
        {

            // Only principal handles are refreshed with their chain, and only when the options
            // allow waiting on the domain.
            if ( !EC.Options.NoDomainWait && result is IPrincipalHandle pn)
            {
                pn.Refresh( PrincipalRefreshOption.ObtainChain );
            }

            return result;

        }

        private void ResetSourceQueue()
        {
            _sources = new Lazy<Queue<object>>(PopulateSourceQueue);
        }

        private Queue<Object> PopulateSourceQueue()
        {

            // Caller-supplied sources come first in the queue.
            var result = new Queue<object>(P.Sources);

            // Session scope drops caller sources; SearchCatalog also refuses to search in that
            // scope.
            if (Scope is SessionResolutionScope)
            {
                result.Clear();
            }

            // Superior scope adds only the superior storage; every other scope adds the default
            // storage when configured and then the superior storage last.
            if ( Scope is SuperiorResolutionScope)
            {
                result.Enqueue(new SuperiorStorageLocator());
            }
            else
            {

                if (Target.IsDefaultStorageConfigured(new DefaultStorageLocator()))
                {
                    result.Enqueue(new DefaultStorageLocator());
                }

                result.Enqueue(new SuperiorStorageLocator());
            }
            return result;
        }

        private bool TryGetNextSource( out Object source )
        {

            var result = default(bool);

            // Dequeue consumes the source, so each source is tried at most once per search.
            if ( 0 < Sources.Count)
            {
                source = Sources.Dequeue();
                result = true;
            }
            else
            {
                source = null;
                result = false;
            }

            return result;

        }

        private void InitializeSearch()
        {

            _results.Clear();

            ResetSourceQueue();

            InitializeSearchFromArgument();

        }

        private void InitializeSearchFromArgument()
        {

            var argument = Argument;

            try
            {

                // Principals, group handles, qualifiers and key-identifier locators skip string
                // inspection; other arguments are converted to a string and checked as an
                // email-style name with a domain part.
                if ( argument is ISecurityPrincipal || argument is IGroupHandle || argument is IQualifier || argument is KeyIdentifierIdentityLocator)
                {

                }
                else
                {

                    var syntax = ExpressionConverter.ConvertToString(EC, argument);

                    if (NameValidation.ValidateEmailName(syntax))
                    {
                        if (DomainConverter.TryGetDomainName(syntax, out var domain))
                        {
                        }
                    }                    
                }
            }
            catch (Exception ex)
            {
                // A failure here only produces a warning and does not stop the resolution.
                Warning("W2813-04: identity resolve could not derive catalog from [" + argument + "]:", ex);
            }
        }
        private bool SearchCatalog(DigestCollection digested)
        {

            bool result;

            // Session scope never searches catalogs; returning false ends the loop in Execute.
            if ( Scope is SessionResolutionScope )
            {
                result = false;
            }
            else if (!TryGetNextSource( out var source ) )
            {
                result = false;
            }
            else
            {

                // True means a source was consumed, even if its search throws or finds nothing, so
                // Execute moves on to the next source.
                result = true;

                var bracket = Journal.CreateBracket("SearchCatalog");

                try
                {

                    Journal.Write("Storage", source);

                    var operation = new IdentityCertificateSearchOperation(EC, Journal).WithSource(source).WithActor(Actor);

                    var catalog = operation.GetStorageCatalog();

                    // Recorded before searching, and may be null when the source yields no
                    // catalog.
                    _sourcestried.Add(catalog?.URI);

                    operation.SetAcceptContentType(new QUASADEX.ContentTypes.Security.ECICertificateContentType());

                    // Legacy 1777 scope also accepts IGRA3 certificate publications in addition to
                    // the ECI certificate type.
                    if ( Scope is Legacy1777ResolutionScope)
                    {
                        operation.SetAcceptContentType(new QUASADEX.ContentTypes.Security.IGRA3CertificatePublicationContentType());
                    }

                    foreach ( IPrincipalHandle result1 in operation.Search(digested) )
                    {
                        Journal.Write("Result", result1);
                        AddResult(result1);
                    }

                }
                catch (Exception ex)
                {
                    // Catalog errors are logged only when warnings are shown and are otherwise
                    // swallowed, so one failing source does not end the search.
                    if (ShowWarnings)
                    {
                        Log.CreateWarning().WithHeader("R3089-07: identity resolve catalog [" + source + "] error [" + ex.GetType().Name + "]:").WithExceptionData(ex).Submit();
                    }
                }
                finally
                {
                    bracket.Dispose();
                }
            }

            return result;

        }

        private DigestCollection ConvertQualifier( Object argument )
        {

            _qualifier = QualifierConverter.TranslateToQualifier(EC, argument);

            Journal.Write("Qualifier", _qualifier);

            var result = QualifierConverter.ConvertToDigestCollection(EC, _qualifier);

            // For legacy 1777 scope and a string argument, a prefixed digest qualifier is added
            // alongside the converted digests.
            if (_scope is Legacy1777ResolutionScope && argument is String)
            {
                var q1777 = new DigestQualifier("7IVBGPC:" + argument);
                result.AddElement(q1777);
            }

            Journal.Write("DigestCollection", result.Digests.Select(e => DigestFormatter.To20String(e)).ToSeparatorList(" "));

            return result;

        }

        private Object ApplyScope(Object argument)
        {

            // Legacy 1736 scope replaces the argument with a prefixed digest qualifier.
            if ( _scope is Legacy1736ResolutionScope )
            {
                argument = new DigestQualifier("7IVBGPC:" + argument);
            }

            return argument;

        }

        private void QuerySelf(DigestCollection digested)
        {

            // Falls back to the target's default identity when no actor was set, and is skipped
            // when that identity offers no IPrincipalSearch service.
            var actor = Actor ?? EC.Target.GetDefaultIdentity();

            if (actor != null && actor.TryGetService(out IPrincipalSearch search))
            {

                // A null query result is later dropped by AddResult.
                var result = (IPrincipalHandle)search.QueryPrincipal(digested);

                AddResult(result);

            }

        }

        private void QueryIdentityManager( DigestCollection digested )
        {

            using (Journal.CreateBracket("SearchIdentityManager"))
            {

                foreach (IPrincipalHandle result in _identitymanager.Query(digested))
                {
                    AddResult(result);
                }

            }

        }

        private void AddResult( IPrincipalHandle p )
        {
            // Null and filtered-out candidates are skipped, and the set ignores duplicates.
            if (p != null && _filter(p))
            {
                Journal.Write("SearchResult", p);
                _results.Add(p);
            }
        }

        private Boolean IsRequestSatisfied( out ISecurityPrincipal result )
        {
            // Satisfied as soon as any candidate exists; with several, the one returned follows
            // HashSet enumeration order rather than the order found.
            return (result = _results.FirstOrDefault()) != null ;
        }

        private void AssessResult( Object result )
        {

            if ( result == null )
            {

                string search;

                // The error text prefers the digested qualifier, then a qualifier argument, then
                // the raw argument, and otherwise "(unspecified)".
                if (_qualifier != null)
                {
                    search = _qualifier.ToDisplayName().Quote();
                } 
                else if ( Argument is IQualifier argQualifier )
                {
                    search = argQualifier.ToDisplayName().Quote();
                }
                else if ( P.Argument != null )
                {
                    search = P.Argument.ToString().SQLIDQuote();
                }
                else
                {
                    search = "(unspecified)";
                }

                throw new IdentityResolutionException("E2116-10: identity reference " + search + " was not resolved" + (_sourcestried.Any() ? " in sources [" + _sourcestried.ToSeparatorList(", ") + "]" : " no sources") +  ".");
            }

        }

        /// <summary>
        /// Holder for builder inputs; Sources cannot be replaced, but WithCatalogs adds to it.
        /// </summary>
        protected class Parameters
        {
            public Object Argument;
            public  ResolutionScope Scope;
            public readonly List<Object> Sources = new List<Object>();
        }


    }

}
