/*
 * Serializes the opening of anchor security handles through one event state machine.
 * OpenSecurityAnchor queues an OpenAnchorEvent and blocks until it completes, while
 * ProcessOpenAnchor, run by the machine, finds or creates the AnchorSecurityHandle for the anchor
 * bytes and hands the event to it. The handle then carries the event on; ProcessOpenAnchor
 * completes the event itself only when that hand-off fails. The entries dictionary is read and
 * written only inside the handler.
 */
using System;
using System.Collections.Generic;
using QUASADEX.Commands.Security;
using QUASADEX.Diagnostics;
using QUASADEX.Handles;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;
using Common;

using Cube.Exceptions;

namespace QUASADEX.Anchors
{
    #region class AnchorSecurityManager

    /// <summary>
    /// Actor specific, process wide to serialize all access to same anchor security.
    /// </summary>
    internal class AnchorSecurityManager : ManagerObject, IAnchorSecurityManager
    {
        private readonly Machine _machine;
        /// <summary>
        /// Keyed by anchor bytes through ByteArrayComparer, so two different arrays with the same
        /// content share one entry instead of being compared by reference.
        /// </summary>
        private readonly Dictionary<byte[], Entry> _entries;

        /// <summary>
        /// Returns the same event it queued, so the caller can wait on it in one expression.
        /// </summary>
        protected E QueueEvent<E>(E e) { _machine.QueueEvent(e); return e; }

        public AnchorSecurityManager(IExecutionTarget target) : base(target)
        {
            _entries = new Dictionary<byte[], Entry>(new ByteArrayComparer());

            _machine = new Machine();
            _machine.AddHandler<Events.OpenAnchorEvent>(ProcessOpenAnchor);
        }

        public override StereoType GetKind() => new AnchorSecurityManagerStereoType();

        public ISecurityHandle OpenSecurityAnchor(byte[] anchor, IPrincipalHandle actor, ICubeStorage storage, bool create)
        {
            if (actor == null) throw new QUASADEX.Exceptions.PrincipalRequiredException("E2026-06: anchor security actor required.");

            Events.OpenAnchorEvent e = new Events.OpenAnchorEvent(anchor, actor, storage);
            // Blocks until the queued event is completed, either by the handle's open processing
            // or by ProcessOpenAnchor with the exception it caught.
            ISecurityHandle security = QueueEvent(e).WaitAndValidate().Result;

            // Create runs only when the caller asked for it and the handle reports that it can;
            // otherwise the handle is returned as opened.
            if (create && security.CanCreate) security.Create();

            return security;
        }

        private void ProcessOpenAnchor(Events.OpenAnchorEvent e)
        {
            bool success = false;
            Exception x = null;

            try
            {
                // The first open of an anchor creates its handle and caches it, and later opens of
                // the same bytes reuse it. The entry is added before QueueOpen, so it stays cached
                // even if QueueOpen throws.
                if (!_entries.TryGetValue(e.Anchor, out Entry entry))
                {
                    AnchorSecurityHandle security = new AnchorSecurityHandle(Target, e.Anchor);

                    entry = new Entry(this, e.Anchor, security);
                    _entries.Add(e.Anchor, entry);
                }

                entry.SecurityHandle.QueueOpen(e);
                success = true;
            }
            catch (Exception exception)
            {
                x = exception;
            }

            // On success the handle owns completion of the event; on failure it is completed here
            // with the exception, which releases the caller waiting in OpenSecurityAnchor.
            if (!success) e.Complete(x);
        }

        #region class Entry
        private class Entry
        {
            private readonly AnchorSecurityManager _parent;
            private readonly AnchorSecurityHandle _handle;

            public AnchorSecurityHandle SecurityHandle { get => _handle; }

            public Entry(AnchorSecurityManager parent, byte[] anchor, AnchorSecurityHandle handle)
            {
                _parent = parent;
                _handle = handle;
            }
        }
        #endregion

        #region class Machine
        /// <summary>
        /// Constructed with a null argument and used only to dispatch the OpenAnchorEvent handler
        /// registered by the manager.
        /// </summary>
        private class Machine : EventStateMachine<object, object>
        {
            public Machine() : base(null) { }
        }
        #endregion
    }
    #endregion
}
