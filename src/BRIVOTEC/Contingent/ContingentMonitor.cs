/*
 * Tracks the contingent nodes that a consensus node knows about, and derives membership and
 * synchronization from them. GetEntry creates node monitors on first use, keyed by network
 * address: a LocalNodeMonitor for the local address and a RemoteNodeMonitor for every other
 * address. Adding one raises NodeSetChanged. Membership and synchronization results are held in
 * Lazy fields that are replaced when certificate subjects change or nodes are added or change, so
 * they are worked out again only on their next read. _syncroot guards the node dictionary and
 * member lookups.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using Common;
using Common.Stateful;

using BRIVOTEC.Consensus;
using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Data.Persistent;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Security;
using BRIVOTEC.Security.Data;
using BRIVOTEC.Security.Store;
using BRIVOTEC.Diagnostics;

namespace BRIVOTEC.Contingent
{
    internal class ContingentMonitor : StatefulObject, IContingentMonitor
    {
        #region Events
        public event EventHandler NodeSetChanged;
        public event EventHandler NodeEntryChanged;
        #endregion

        private readonly object _syncroot = new object();
        /// <summary>
        /// Only GetEntry adds to this dictionary, and it does so under _syncroot.
        /// </summary>
        private readonly Dictionary<NetworkAddress, ContingentNodeMonitor> _nodes;
        /// <summary>
        /// Filled by ValidateMembers, which runs ContingentMembershipAnalysis against the
        /// certificate store.
        /// </summary>
        private Lazy<HashSet<IContingentNodeMonitor>> _members;
        private Lazy<bool> _issynchronized;
        public string Tag;

        public ContingentClique Clique { get; }
        public string ContingentName => Node.ContingentName;
        public ICertificateStore CS => Node.CS;
        public bool IsStatusPending => Nodes.Any(s => s.IsStatusPending);
        /// <summary>
        /// The local node is skipped. Because All is true on an empty sequence, a monitor with no
        /// remote nodes counts as synchronized.
        /// </summary>
        public bool IsSynchronized => Nodes
            .All(e => e.IsLocal || e.IsSynchronized);
        public DateTime LastRevalidated { get; private set; }
        public NetworkAddress LocalAddress => Node.Address;

        public IReadOnlyCollection<IContingentNodeMonitor> Members => Clique.Members;

        public ConsensusNode Node { get; }
        public IEnumerable<IContingentNodeMonitor> Nodes => GetNodes();
        public int NumberOfConsensusNodes => Members.Count;
        internal int RejectVotesLimit => 0;
        public byte[] SOCMID => Clique.SOCMID;
    
        #region CTOR/DTOR

        public ContingentMonitor (ConsensusNode node)
        {
            Node = node ?? throw new ArgumentNullException();
            _nodes = new Dictionary<NetworkAddress, ContingentNodeMonitor>();
            Clique = new ContingentClique(this, Node.CS);

            // With _members still null, the ?? true in InvalidateMembers creates both Lazy fields
            // here.
            InvalidateMembers();

            AddHandler<CertificateChangedEvent>(ProcessCertificateChanged);
            AddHandler<EntryChangedEvent>(ProcessEntryChanged);

            // Certificate subject changes invalidate the cached membership directly on the store's
            // callback.
            CS.SubjectChanged += OnSubjectChanged;
        }
        #endregion
        #region Properties

        protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(ContingentMonitorVerboseTraceFlag));
        protected bool ShowValidation => Verbose;
        #endregion
        #region Events

        private class CertificateChangedEvent : EventBase
        {
            public CertificateStoreEventArgs E { get; }

            public CertificateChangedEvent (CertificateStoreEventArgs args)
            {
                E = args;
            }
        }

        private class EntryChangedEvent : EventBase
        {
            public ContingentNodeMonitor Entry;

            public EntryChangedEvent (ContingentNodeMonitor centry)
            {
                Entry = centry;
            }
        }
        #endregion

        public override string ToString () { return GetType().Name + (Tag == null ? null : "(" + Tag + ")"); }

        /// <summary>
        /// Writes one line per known node: its subject's network name and its quoted debug state.
        /// </summary>
        public string ToDebugString ()
        {
            StringBuilder sb = new StringBuilder();

            lock (_nodes) {
                foreach (var n in _nodes.Values) {
                    sb.AppendLine();
                    sb.AppendFormat("  {0,-30} {1,-30}", n.Subject.NetworkName, n.DebugState.SQLIDQuote());
                }
            }

            return sb.ToString();
        }

        #region Certificate Change

        private void InvalidateIsSynchronized ()
        {
            _issynchronized = new Lazy<bool>(ValidateIsSynchronized);
        }

        private bool ValidateIsSynchronized ()
        {
            bool issynchronized;

            lock (_syncroot) {
                // Needs at least three members, all synchronized. Example: two synchronized
                // members give false.
                issynchronized = 3 <= Members.Count && Members.All(e => e.IsSynchronized);
            }

            Trace(ShowValidation, "M5216-13: evaluated [IsSynchronized] as " +
                issynchronized.ToString() + ".");

            return issynchronized;
        }

        private void InvalidateMembers ()
        {
            // Replaces the Lazy only when its value has already been computed, or when there is
            // none yet; a Lazy that has not run yet would compute fresh data anyway.
            if (_members?.IsValueCreated ?? true) {
                InvalidateIsSynchronized();

                _members = new Lazy<HashSet<IContingentNodeMonitor>>(ValidateMembers);
            }
        }

        private HashSet<IContingentNodeMonitor> ValidateMembers ()
        {
            // Records the store's LastModified before the analysis runs, so
            // ProcessCertificateChanged can tell whether a change happened after this validation.
            LastRevalidated = CS.LastModified;

            var analysis = new ContingentMembershipAnalysis(this, CS) { Tag = Tag };
            var members = analysis.GetConsensusNodes().ToHashSet<IContingentNodeMonitor>();

            Trace(ShowValidation, "M5216-12: using clique (" + members.Select(e => e.Address.NetworkName).ToSeparatorList() + ").");

            return members;
        }

        private void OnSubjectChanged (object sender, CertificateStoreEventArgs args)
        {
            InvalidateMembers();
        }
        #endregion
        #region Monitors

        public IContingentNodeMonitor GetNodeGuard (NetworkAddress address, GuardDisposition disposition)
        {
            return GetEntry(address, disposition);
        }

        private IEnumerable<IContingentNodeMonitor> GetNodes ()
        {
            lock (_syncroot) {
                return _nodes.Values.ToList();
            }

        }
        #endregion
        #region MEMBERS

        public void LoadMember (ContingentMemberSetupData data)
        {
            GetEntry(data.LNA).LoadMember(data);
        }
        #endregion

        #region Events

        private void ProcessCertificateChanged (CertificateChangedEvent e)
        {
            // Skips invalidation when the store has not changed since the last validation.
            if (LastRevalidated < CS.LastModified) {
                InvalidateMembers();
            }
        }

        private void ProcessEntryChanged (EntryChangedEvent e) { }
        #endregion
        #region Manifest

        internal bool GetIsMember (IContingentNodeMonitor monitor)
        {
            lock (_syncroot) {
                return Members.Contains(monitor);
            }
        }
        #endregion
        #region Null Protection

        /// <summary>
        /// Gets or creates a node monitor. With an Unspecified disposition, Node.IsContingentNode
        /// decides whether the address belongs; any other disposition forces creation. An address
        /// that is unknown and not contingent returns null.
        /// </summary>
        private ContingentNodeMonitor GetEntry (
            NetworkAddress 
                address, 
            GuardDisposition 
                disposition = GuardDisposition.Unspecified)
        {
            ContingentNodeMonitor centry;
            var add = false;

            lock (_syncroot) {
                if (!(_nodes.TryGetValue(address, out centry))) {
                    bool iscontingent = disposition == GuardDisposition.Unspecified ?
                        Node.IsContingentNode(address) : true;

                    if (iscontingent) {
                        var islocal = address.Equals(LocalAddress);

                        // Throws before insertion when another known address has the same
                        // NetworkName but a different SAddress, so the dictionary is left
                        // unchanged.
                        EnsureUniqueNetworkName(address);

                        centry = CreateGuard(address, islocal, disposition);
                        // Falls back to the monitor's own Tag when the address has no network
                        // name.
                        centry.Tag = address.NetworkName ?? Tag;

                        _nodes.Add(address, centry);

                        Trace(Verbose, "M4061-08: inserted " + address +
                            (islocal ? " (local)" : "")
                            + " now " + _nodes.Count + " node(s).",
                            ToDebugString(), Log.GetStackTrace());

                        add = true;

                        InvalidateIsSynchronized();
                    }
                }
            }

            // Raised after the lock is released, so handlers run without holding _syncroot.
            if (add) {
                TriggerNodeSetChanged();
            }

            return centry;
        }

        private void EnsureUniqueNetworkName (NetworkAddress address)
        {
            // The match may be this address itself; the SAddress comparison below keeps that case
            // from counting as a duplicate.
            var other = NetworkAddressManager.AM.Addresses.Where(a => a.NetworkName == address.NetworkName).FirstOrDefault();

            if (other != null && other.SAddress != address.SAddress) {
                string text = "R5244-03: CUBE network address duplicate name " +
                    address.ToPrintableString() + " " + other.ToPrintableString() + ".";

                Warning(true, text, Common.ObjectDebugFormatter.ToDebugString(address),
                    Common.ObjectDebugFormatter.ToDebugString(other));

                throw new ApplicationException(text);
            }
        }

        private ContingentNodeMonitor CreateGuard (
            NetworkAddress
                address, 
            bool islocal, 
            GuardDisposition
                disposition)
        {
            ContingentNodeMonitor guard;

            if (islocal) {
                guard = new LocalNodeMonitor(this, address);
            }
            else {
                guard = new RemoteNodeMonitor(this, address, disposition);
            }

            return guard;
        }

        private void TriggerNodeSetChanged ()
        {
            NodeSetChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Queues the change for this monitor's event handling, drops the cached synchronization
        /// result, and raises NodeEntryChanged with the changed entry as sender.
        /// </summary>
        internal void OnEntryChanged (ContingentNodeMonitor centry)
        {
            QueueEvent(new EntryChangedEvent(centry));
            InvalidateIsSynchronized();
            NodeEntryChanged?.Invoke(centry, null);
        }
        #endregion
        #region Manifest

        /// <summary>
        /// Defers to the consensus node's manifest to decide which node signers are acceptable.
        /// </summary>
        internal bool ShouldAcceptPublicKey (CubeNetPublicKeyInfo publickey)
        {
            return Node.Manifest.IsAcceptableNodeSigner(publickey);
        }
        #endregion
    }
}
