/*
 * Creates a fresh anchor with security already in place. Storage and actor come from WithStorage
 * and WithActor, and the cube is opened lazily on first use. Execute has an
 * AnchorSecurityApplicator create the anchor for the actor, grant that actor access, and return
 * the key as a StaticAnchor.
 */
using System;
using System.Security.Cryptography;
using QUASADEX.Anchors.Abstract;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Namespace;
using QUASADEX.Commands.Namespace.Anchors;
using QUASADEX.ContentTypes.Security;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using Common;

namespace QUASADEX.Anchors.Operations
{
    /// <summary>
    /// Initial setup of an anchor may need to bootstrap security attachments.
    /// </summary>
    internal class AnchorSecuritySetupOperation : StandardOperation
    {
        private readonly Lazy<ICubeStorage> _storage;
        protected ICubeStorage Storage { get => _storage.Value; }

        private object _argumentstorage;

        public AnchorSecuritySetupOperation(IExecutionContext ec, OperationJournalWriter journal = null) :
            base(ec, journal)
        {
            _storage = new Lazy<ICubeStorage>(ValidateStorage);
        }

        public AnchorSecuritySetupOperation WithStorage(object storage)
        {
            _argumentstorage = storage;
            return this;
        }

        public AnchorSecuritySetupOperation WithActor(object argument)
        {
            SetActor(argument);
            return this;
        }

        private ICubeStorage ValidateStorage()
        {
            // Runs once, at the first read of Storage; WithStorage calls after that no longer
            // change the opened cube.
            return Target.OpenCube(_argumentstorage, ActorRequired);
        }

        public Anchor Execute()
        {
            AnchorSecurityApplicator applicator = new AnchorSecurityApplicator(Storage);

            byte[] anchor = applicator.CreateAnchor(ActorRequired);
            // The grant must follow CreateAnchor, since it applies to the anchor just created, and
            // it goes to the same actor.
            applicator.Grant(ActorRequired);

            return new StaticAnchor(anchor);
        }
    }
}
