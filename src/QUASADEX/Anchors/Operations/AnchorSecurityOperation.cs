/*
 * Opens the security handle of an anchor through an IAnchorSecurityManager and applies the
 * command's grant and revoke specifications to it. WithSecurityManager and WithNode must both run
 * before Execute, which takes the manager, actor, storage and create flag from them. The anchor
 * and its key are resolved lazily on first use. When the command gives no anchor and create is
 * set, a new anchor is first set up by AnchorSecuritySetupOperation; with neither an anchor nor
 * create, resolution fails.
 */
using System;
using System.Diagnostics;
using QUASADEX.Anchors.Abstract;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Namespace;
using QUASADEX.Commands.Namespace.Anchors;
using QUASADEX.Commands.Security;
using QUASADEX.Diagnostics;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using Common;
using Cube.Exceptions;

namespace QUASADEX.Anchors.Operations
{
    /// <summary>
    /// Issue a secure manager object open.
    /// </summary>
    internal class AnchorSecurityOperation : AnchorOperation
    {
        protected Anchor Anchor { get => _anchor.Value; }
        protected byte[] AnchorKey { get => _anchorkey.Value; }
        /// <summary>
        /// Converted from Node.Create on every read; both ValidateAnchor and Execute read it.
        /// </summary>
        protected bool Create { get => ExpressionConverter.ConvertToBoolean(EC, Node.Create); }
        protected AccessControlSpecifier Grant { get => Node.Grant; }
        protected AccessControlSpecifier Revoke { get => Node.Revoke; }
        protected IAnchorSecurityManager Manager { get; private set; }
        protected AnchorSecurityCommand Node { get; private set; }
        protected ICubeStorage Storage { get => ValidateStorage(); }

        private ICubeStorage _storage;
        /// <summary>
        /// Lazy runs each factory once; in the default thread-safe mode an exception thrown by the
        /// factory is cached and rethrown on later reads.
        /// </summary>
        private readonly Lazy<byte[]> _anchorkey;
        private readonly Lazy<Anchor> _anchor;

        private ICubeStorage ValidateStorage()
        {
            // Resolved on first use and cached; the default storage locator is used when the
            // command names no catalog.
            _storage = _storage ?? StorageConverter.ConvertToCubeStorage(EC, Node.Catalog ?? new Commands.Storage.DefaultStorageLocator(), Actor);
            return _storage;
        }

        public override bool UseDefaultIdentity { get => true; }

        public AnchorSecurityOperation(IExecutionContext ec, OperationJournalWriter journal = null) :
            base(ec, journal)
        {
            _anchor = new Lazy<Anchor>(ValidateAnchor);
            _anchorkey = new Lazy<byte[]>(ValidateAnchorKey);
        }

        protected void Trace(string message, params object[] data)
        {
            if (ShowVerbose) Log.Create(LogSeverity.Trace).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
        }

        /// <summary>
        /// Target anchor security manager.
        /// May be different than actual manager used for operations.
        /// </summary>
        public AnchorSecurityOperation WithSecurityManager(IAnchorSecurityManager manager)
        {
            Manager = manager;
            return this;
        }

        public AnchorSecurityOperation WithNode(AnchorSecurityCommand node)
        {
            Node = node;
            SetActor(Node.Actor);
            return this;
        }

        public ISecurityHandle Execute()
        {
            // AnchorKey is evaluated first, which may resolve or even create the anchor before the
            // manager is called; Create also lets the manager create the handle when it can.
            ISecurityHandle security = Manager.OpenSecurityAnchor(AnchorKey, ActorRequired, Storage, Create);

            // Grant is applied before revoke, so a principal named in both ends up revoked, as
            // long as SetAccessControl applies them in call order.
            if (Node.Grant != null) security.SetAccessControl(Node.Grant, AccessControlAction.Grant);
            if (Node.Revoke != null) security.SetAccessControl(Node.Revoke, AccessControlAction.Revoke);

            Trace("open " + AnchorKey.To7String() + " on " + Storage.URI.Quote() + " as " + ActorRequired.QualifiedName.Quote() + " => [" + security + "]",
                "grant: " + AccessControlConverter.ConvertToDebugString(Node.Grant),
                "revoke: " + AccessControlConverter.ConvertToDebugString(Node.Revoke),
                Log.GetStackTrace()
                );

            return security;
        }

        private Anchor CreateAnchorSecurity()
        {
            // The new anchor uses this operation's storage, actor and journal.
            return new AnchorSecuritySetupOperation(EC, Journal)
                .WithStorage(Storage)
                .WithActor(ActorRequired)
                .Execute();
        }

        private Anchor ValidateAnchor()
        {
            Anchor anchor;
            object argument = Node.Anchor;

            if (argument == null)
            {
                if (Create)
                {
                    anchor = CreateAnchorSecurity();
                }
                else
                {
                    // With no anchor and no create request there is nothing to open.
                    throw new ArgumentException("E2841-20: security anchor argument required.");
                }
            }
            else
            {
                anchor = AnchorConverter.ConvertToAnchor(EC, argument);
            }

            return anchor;
        }

        /// <summary>
        /// The key bytes are obtained by extracting them from the resolved Anchor through the
        /// target.
        /// </summary>
        private byte[] ValidateAnchorKey() => Target.ExecuteExtract<byte[]>(Anchor);
    }
}
