using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Commands.Security;
using QUASADEX.Converter.Rules;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Logging;
using QUASADEX.Operations;
using Common;
using Cube;
using Cube.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using static QUASADEX.Commands.Catalog.CatalogImportCommand;

namespace QUASADEX.Catalog.Operations
{
    /// <summary>
    /// Represents an operation handling catalog import.  This type is typically used internally.
    /// </summary>
    internal class CatalogImportOperation : CatalogOperation, ICatalogImportOperation
    {
        #region "lifecycle"

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="ec"></param>
        public CatalogImportOperation(IExecutionContext ec, OperationJournalWriter journal = null) 
            : base (ec, journal)
        {
            this.Node = new CatalogImportCommand();

            // Sources, action and index are resolved lazily from Node, so the With... calls must
            // come before Execute.
            _sources = new System.Lazy<INamespaceHandle[]>(() => ValidateSources().ToArray());
            _action = new System.Lazy<CatalogImportAction>(ValidateAction);
            _index = new System.Lazy<string>(ValidateIndex);
        }

        /// <summary>
        /// Gets the requested action (or null).
        /// </summary>
        protected CatalogImportAction Action
        {
            get => _action.Value;
        }
        private readonly System.Lazy<CatalogImportAction> _action;

        /// <summary>
        /// Gets the operation node for the operation.
        /// </summary>
        protected CatalogImportCommand Node { get; private set; }

        /// <summary>
        /// Gets the computed source namespaces.
        /// </summary>
        protected INamespaceHandle[] SourceNamespaces
        {
            get => _sources.Value;
        }
        private readonly System.Lazy<INamespaceHandle[]> _sources;

        /// <summary>
        /// Gets the publication index for the import.
        /// </summary>
        public string PublicationIndex
        {
            get => _index.Value;
        }
        private readonly System.Lazy<string> _index;

        /// <summary>
        /// Always return true.
        /// </summary>
        public override bool UseDefaultIdentity
        {
            get => true;
        }


        /// <summary>
        /// Executes the operation and returns details about command results.  The operation primarily relies upon 
        /// the options provided in the operation node.
        /// </summary>
        public CatalogImportResult Execute()
        {
            CatalogImportResult result;

            try
            {
                // The actor is required here; resolving it is the first step and can throw before
                // any import work.
                var actor = this.ActorRequired;
                var namespaces = this.SourceNamespaces;
                var catalog = this.Catalog;

                var agent = new CatalogImportAgent(EC, catalog, actor)
                {
                    LogoResource = base.ExpressionConverter.ConvertToString(EC, Node.LogoResource),
                    Force = base.ExpressionConverter.ConvertToBoolean(EC, Node.Force ?? false, false)
                };

                agent.SetPublicationIndex(this.PublicationIndex);

                // The action comes from ValidateAction, which falls back to Merge when none is
                // set.
                agent.SelectAction(this.Action, Node.Parameters);

                agent.Import(namespaces);

                // Conclude runs after Import, and the agent result is read only once it has
                // returned.
                agent.Conclude();

                result = agent.Result;
            }
            catch (System.Exception error)
            {
                // Argument errors pass through unchanged; every other failure is wrapped with the
                // E2129-11 message.
                if (error is System.ArgumentException) throw;

                throw new System.ApplicationException("E2129-11: catalog import error.", error);
            }

            return result;
        }

        /// <summary>
        /// Resolves the namespaces.
        /// </summary>
        /// <returns></returns>
        private IEnumerable<INamespaceHandle> ValidateSources()
        {
            var namespaces = Node.Sources.Select(e => base.NamespaceResolver.ResolveNamespace(EC, e, false)).ToList();

            if (!namespaces.Any())
            {
                throw new System.ArgumentException("E2129-12: catalog import source argument missing.");
            }

            return namespaces;
        }

        /// <summary>
        /// Resolves the action.
        /// </summary>
        /// <returns></returns>
        private CatalogImportAction ValidateAction()
        {
            var arg = Node.Action;

            // Values that are neither an action, null nor a string are turned into a string and
            // matched again on the next pass.
            while (true)
            {
                switch (arg)
                {
                    case CatalogImportAction action:
                        return action;

                    case null:
                        return CatalogImportAction.Publish;

                    case string text:
                        // Parsing ignores case, so "merge" and "Merge" are both accepted.
                        if (!System.Enum.TryParse(text, true, out CatalogImportAction result))
                        {
                            throw new System.ArgumentException("E3388-11: catalog import action argument " + text.Quote() + " was not accepted.");
                        }
                        return result;

                    default:
                        arg = base.ExpressionConverter.ConvertToString(EC, arg);
                        break;
                }
            }
        }

        /// <summary>
        /// Determines the publication index to use.
        /// </summary>
        private string ValidateIndex()
        {
            var result = base.ExpressionConverter.ConvertToString(EC, Node.PublicationIndex);

            // Null, empty or whitespace-only index values are rejected.
            if (String.IsNullOrWhiteSpace(result))
            {
                throw new System.ArgumentException("E2265-21: catalog import publication index required.");
            }

            return result;
        }

        #endregion

        #region "operation building"

        /// <summary>
        /// Remembers the identity for the operation.
        /// </summary>
        public ICatalogImportOperation WithSigner(object argument)
        {
            base.SetActor(argument);

            return this;
        }

        /// <summary>
        /// Remembers the namespace for the operation.
        /// </summary>
        /// <param name="sources"></param>
        public ICatalogImportOperation WithSources(IEnumerable<object> sources)
        {
            // Sources are appended, so repeated calls build up the list.
            this.Node.Sources = this.Node.Sources ?? new List<object>();

            this.Node.Sources.AddRange(sources);

            return this;
        }

        /// <summary>
        /// Remembers the catalog for the operation.
        /// </summary>
        /// <param name="argument"></param>
        public ICatalogImportOperation WithCatalog(object argument)
        {
            this.Node.Destination = argument;

            return this;
        }

        /// <summary>
        /// Sets the publication index for the operation.
        /// </summary>
        /// <param name="argument"></param>
        /// <returns></returns>
        public ICatalogImportOperation WithPublicationIndex(object argument)
        {
            this.Node.PublicationIndex = argument;

            return this;
        }

        /// <summary>
        /// Remembers a logo-resource for the operation.
        /// </summary>
        /// <param name="logoresource"></param>
        public ICatalogImportOperation WithLogoResource(object logoresource)
        {
            this.Node.LogoResource = logoresource;

            return this;
        }

        /// <summary>
        /// Remembers a flag to force import if previously imported.
        /// </summary>
        /// <param name="force"></param>
        public ICatalogImportOperation WithForce(object force)
        {
            this.Node.Force = force;

            return this;
        }

        /// <summary>
        /// Remembers the specified action for the operation.
        /// </summary>
        /// <param name="action"></param>
        public ICatalogImportOperation WithAction(CatalogImportAction action, object argument)
        {            
            this.Node.Action = action;
            this.Node.Parameters = argument;            

            return this;
        }

        /// <summary>
        /// Overrides operation source to the current specification.
        /// </summary>
        /// <returns></returns>
        protected override object GetDefaultSource()
        {
            // With no destination given, the default storage locator is used.
            return this.Node.Destination ?? new QUASADEX.Commands.Storage.DefaultStorageLocator();
        }

        #endregion
    }
}
