/*
 * Builds a group handle from a GroupCreateCommand node, choosing among a catalog-backed group, a
 * simple member list and a static manifest group. Callers set the manager and node with
 * WithManager and WithNode, then call Execute. Each part of the node (catalog, anchor,
 * permissions, manifest table, members, elements) is converted lazily on first read and cached, so
 * only the parts the chosen path touches get converted. For a catalog group, an anchor is resolved
 * or derived from the label and reduced to raw bytes that form the group URI. The group is then
 * opened through the manager and filled from the manifest and the members.
 */
using Common;
using System;
using System.Collections.Generic;
using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Namespace;
using QUASADEX.Commands.Namespace.Anchors;
using QUASADEX.Identity.Manager;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.Serialization;
using QUASADEX.Extensions;
using QUASADEX.Publication;
using QUASADEX.Identity.Groups;
using QUASADEX.Identity.Abstract;
using System.Dynamic;

namespace QUASADEX.Identity.Operations
{
    // Create Group on Principal
    internal class GroupCreateOperation : GroupOperation
    {
        #region Initialization

        /// <summary>
        /// Each Lazy defers its conversion until the matching property is first read. Members and
        /// elements are materialized into arrays so that resolution and conversion run only once.
        /// </summary>
        public GroupCreateOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
        {
            _members = new(() => ValidateMembers().ToArray());
            _table = new (ValidateTable);
            _catalog = new (ValidateCatalog);
            _elements = new (() => ValidateDescriptions().ToArray());
            _acl = new (ValidateAccessControl);
            _anchor = new (ValidateAnchor);
        }

        #endregion Initialization



        #region Methods

        public GroupCreateOperation WithManager(IdentityManager argument)
        {
            Manager = argument;
            return this;
        }

        /// <summary>
        /// The node's actor becomes this operation's actor, so catalog conversion and member
        /// resolution later run on its behalf.
        /// </summary>
        public GroupCreateOperation WithNode(GroupCreateCommand node)
        {
            Node = node;
            SetActor(Node.Actor);
            return this;
        }

        private ICubeStorage ValidateCatalog()
        {
            return Node.Catalog != null ? 
                StorageConverter.ConvertToCubeStorage(EC, Node.Catalog, Actor) : null;
        }


        private AccessControlSpecifier ValidateAccessControl() 
            => Node.Permissions != null ? 
                AccessControlConverter.ConvertToAccessControl(EC, Node.Permissions) : null;

        private Anchor ValidateAnchor() 
            => Node.Anchor != null ? 
                AnchorConverter.ConvertToAnchor(EC, Node.Anchor) : null;

        private IMembershipTable ValidateTable()
        {
            IMembershipTable result = null;

            // Table 
            if(Node.Manifest != null)
            {
                // parse
                var specifier = ContentConverter.ConvertToSpecifier(EC, Node.Manifest);

                var openResult = new GroupManifestParser(EC).Parse(specifier);

                result = openResult;

            }



            return result;
        }


        private IEnumerable<IPrincipalHandle> ValidateMembers()
        {
            // A set drops members that resolve to equal handles, so naming the same principal
            // twice adds it only once.
            var tentativeMembers = new HashSet<IPrincipalHandle>();

            foreach(var argument in Node.Members)
            {
                try
                {
                    var member = Target.ResolveIdentity(argument, new QUASADEX.Commands.Session.Legacy1777ResolutionScope(), Actor);
                    tentativeMembers.Add(member);
                }
                catch(Exception e)
                {
                    // A member that cannot be resolved is logged and skipped instead of failing
                    // the whole creation, so the group may end up with fewer members than were
                    // named.
                    Common.Log.CreateWarning().WithHeader($"E3178-12: group member [{argument}] was not resolved [{e.GetType().Name}]:")
                        .WithExceptionData(e)
                        .Submit();
                }
                
            }

            return tentativeMembers;

        }

        /// <summary>
        /// Yields nothing when the node has no elements, which gives an empty array through the
        /// Lazy.
        /// </summary>
        private IEnumerable<Object> ValidateDescriptions()
        {
            if (Node.Elements != null)
            {
                foreach (var argument in Node.Elements)
                {
                    yield return PublicationConverter.ConvertToPublicationItem(EC, argument);
                }
            }
        }

        public IGroupHandle Execute()
        {
            IGroupHandle result;
            try
            {
                // catalog group
                if (Catalog != null || Anchor != null)
                {
                    // Either a catalog or an anchor is enough to pick the catalog path, where both
                    // the manifest table and the resolved members are added.
                    result = CreateCatalogGroup();
                }
                else if (Table == null)
                {
                    result = new SimpleGroupHandle(Target, Members);
                }
                else
                {
                    // With a manifest and no catalog or anchor, the group comes from the parsed
                    // table alone and Node.Members are not resolved.
                    result = new StaticManifestGroupHandle(Target, Table);
                }

                // label
                ApplyLabel(result, Node.Label);
            }
            finally
            {
                ;
            }

            return result;
        }

        public override bool UseDefaultIdentity => true;

        #endregion Methods

        #region Properties
        protected AccessControlSpecifier ACL => _acl.Value;

        protected Anchor Anchor => _anchor.Value;

        protected ICubeStorage Catalog => _catalog.Value;

        /// <summary>
        /// A missing CreateIf value counts as false.
        /// </summary>
        protected Boolean CreateIf => ExpressionConverter.ConvertToBoolean(EC, Node.CreateIf ?? false);

        protected object[] Elements => _elements.Value;

        protected IdentityManager Manager { get; private set; }

        /// <summary>
        /// Not cached: each read converts Node.Label again, and CreateCatalogGroup reads it more
        /// than once.
        /// </summary>
        protected String Label => ExpressionConverter.ConvertToString(EC, Node.Label);

        protected IPrincipalHandle[] Members => _members.Value;

        protected GroupCreateCommand Node { get; private set; }

        protected IMembershipTable Table => _table.Value;

        #endregion Properties

        #region Fields

        readonly Lazy<IPrincipalHandle[]> _members;

        readonly Lazy<IMembershipTable> _table;

        readonly Lazy<ICubeStorage> _catalog;

        readonly Lazy<AccessControlSpecifier> _acl;

        readonly Lazy<object[]> _elements;

        readonly Lazy<Anchor> _anchor;

        #endregion Fields

        #region Construction Methods
        private IGroupHandle CreateCatalogGroup()
        {
            // resolve anchor
            var anchor = Anchor;

            // Without an explicit anchor a label is required. For the label "ops", the derived
            // anchor value is "quasadex:group:3184:ops".
            if(anchor == null)
            {
                var label = Label;

                if(label != null)
                {
                    // derive default anchor
                    anchor = CreateDefaultAnchorFromLabel(label);
                }
                else
                {
                    throw new ArgumentException("E3184-24: catalog group requires anchor or label argument.");
                }
            }

            // compute absolute anchor
            Target.ExecuteExtract<byte[]>(out var rawAnchor, anchor);

            // parameters
            var uri = "quasadex:group:anchor:" + rawAnchor.ToBase32();

            // Waits for the catalog, when one exists, before it is handed to the group parameters.
            Catalog?.WaitReady();

            // The parameters hold the anchor as raw bytes, so the group receives the resolved form
            // rather than the label or expression.
            var parameters = new CatalopelmeTorarameters
            {
                Owner = ActorRequired,
                Catalog = Catalog,
                Anchor = new StaticAnchor(rawAnchor),
                Label = Label,
                CreateIf = CreateIf,
                Elements = Elements,
                ACL = ACL

            };

            // file store entry
            var result = (CatalogGroupHandle) Manager.OpenGroup(uri, () => 
            {
                // The URI passed with this factory is built only from the raw anchor bytes, so the
                // same anchor always gives the same key. Initialize is called again on the
                // returned handle whether or not this factory produced it. The cast raises
                // InvalidCastException if the manager returns a different handle type.
                var handle = new CatalogGroupHandle(Target, parameters);
                handle.Initialize();
                return handle;
            });

            // initialize
            result.Initialize();



            // apply manifest
            if(Table != null)
            {
                // set manifest elements
                ApplyTableToGroup(result, Table);
            }

            // optional members
            foreach(var member in Members)
            {
                // Named members are added one at a time after the manifest members. Members is
                // resolved here even when a table was applied.
                result.AddMember(member);
            }

            return result;
        }

        private void ApplyTableToGroup(CatalogGroupHandle result, IMembershipTable table)
        {
            result.AddMembers(table.GetMembers(null).Members);
        }


        private Anchor CreateDefaultAnchorFromLabel(string label)
        {
            return new StaticAnchor()
            {
                Value = $"quasadex:group:3184:{label}"
            };
        }


        #endregion Construction Methods

    }
}
