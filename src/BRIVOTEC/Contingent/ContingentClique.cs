/*
 * Keeps the set of consensus nodes that forms this monitor's clique, plus an identifier for that
 * set, and computes both lazily. Each value is rebuilt only when the certificate store's
 * LastModified is later than LastRevalidated. Rebuilding the member set clears the cached
 * identifier, so the identifier follows the members. Both getters take the same lock.
 */
using System.Linq;
using System.Collections.Generic;

using Common;

using BRIVOTEC.Security;
using BRIVOTEC.Consensus.Abstract;

namespace BRIVOTEC.Contingent
{
	internal class ContingentClique
	{
		private readonly object _syncroot = new object();

		public ContingentClique(ContingentMonitor monitor, ICertificateStore cs)
		{
			this.M = monitor;
			this.CS = cs;
		}

		private bool Verbose
		{
			get { return false; }
		}

		public string Tag
		{
			get { return this.M.Node.Address.NetworkName; }
		}

		public override string ToString()
		{
			return "Clique(" + Tag + ")";
		}

		protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
		{
			if (condition == true)
			{
				Log.Create(severity).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
			}
		}

		private ContingentMonitor M { get; }
		private ICertificateStore CS { get; }

		public System.DateTime LastRevalidated { get; private set; }
		private IReadOnlyCollection<IContingentNodeMonitor> _members;

		public IReadOnlyCollection<IContingentNodeMonitor> Members
		{
			get
			{
				return this.ValidateMembers();
			}
		}

		private IReadOnlyCollection<IContingentNodeMonitor> ValidateMembers()
		{
			lock (_syncroot)
			{
				// LastRevalidated is taken from the store before the analysis runs, so a store
				// change made during the analysis still triggers a rebuild on the next read.
				if (this._members == null || this.LastRevalidated < this.CS.LastModified)
				{
					this.LastRevalidated = this.CS.LastModified;

					ContingentMembershipAnalysis analyzer = new ContingentMembershipAnalysis(this.M, this.CS);

					analyzer.Tag = this.Tag;

					IContingentNodeMonitor[] addresses = analyzer.GetConsensusNodes();

					// Fewer than two nodes give an empty set, not a one-element set.
					if (addresses.Length < 2)
					{
						this._members = new HashSet<IContingentNodeMonitor>();
					}
					else
					{
						this._members = addresses.ToHashSet<IContingentNodeMonitor>();
					}

					this.Trace(Verbose, LogSeverity.Debug, "M5216-12: computed clique (" + this._members.Select(e => e.Address.NetworkName).ToSeparatorList(null) + ")");

					// Clearing the identifier forces ValidateSOCMID to hash the new member set.
					this._socmid = null;
				}
			}

			return this._members;
		}


		public byte[] SOCMID
		{
			get { return this.ValidateSOCMID(); }
		}

		private byte[] _socmid;

		private byte[] ValidateSOCMID()
		{
			lock (_syncroot)
			{
				if (_socmid == null || this.LastRevalidated < this.CS.LastModified)
				{
					// Members is read while the lock is held. C# locks are re-entrant for the same
					// thread, so ValidateMembers can take the same lock again here.
					this._socmid = ContingentComputations.ComputeNodeSetIdentifier(this.Members.Select(m => m.Address));

					this.Trace(Verbose, LogSeverity.Debug, "M5231-14: computed sef of members identifier " + DigestFormatter.To7String(_socmid) + ".");
				}
			}

			return _socmid;
		}
	}
}
