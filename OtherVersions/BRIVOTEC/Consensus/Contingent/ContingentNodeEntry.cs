/*
 * Keeps one node's state for a contingent monitor: its certificate status and subject, adapter
 * bindings, registered service names, one outstanding status request and a synchronization state.
 * Remote entries start at NotStarted and local ones at Completed. StartSynchronization moves
 * NotStarted to Pending, SetLastRTS advances the timestamp and completes the sync once no lost
 * keys are reported, and ResetSynchronization returns the entry to NotStarted. The _syncroot lock
 * guards the service names and certificate status, while the bindings are guarded by locking the
 * dictionary itself.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

using Common;

using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Messages;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Physical.Elements;
using BRIVOTEC.Security.Data;

#endregion

namespace BRIVOTEC.Consensus.Contingent
{
	internal class ContingentNodeEntry: IContingentNodeMonitor
	{        
		private Subject _subject;
		private readonly SortedList<DateTime,CertificateSubjectStatus> _certificates;
		private readonly Dictionary<NetworkAddress, AdapterData> _bindings;
		private readonly HashSet<string> _servicnames;
		private readonly object _syncroot = new object();
		private SynchronizationState _syncstate;
		private StatusMessage _laststatusrequest;       

        public string Tag;
        
		public ContingentNodeEntry(ContingentMonitor monitor, NetworkAddress address, bool islocal)
		{
			Monitor = monitor ?? throw new ArgumentNullException();
			Address = address ?? throw new ArgumentNullException();
			CertificateStatus = new CertificateSubjectStatus();
			IsLocal = islocal;
			// A local entry starts Completed, so StartSynchronization throws for it unless
			// ResetSynchronization is called first.
			SetState(IsLocal? SynchronizationState.Completed: SynchronizationState.NotStarted);
			_certificates = new SortedList<DateTime, CertificateSubjectStatus>();
			_bindings = new Dictionary<NetworkAddress, AdapterData>();
			_servicnames = new HashSet<string>();
		}

		private bool ShowState => false;

		public override string ToString() => $"ContingentEntry({Tag}, {Address})";

		private void Trace(bool condition, string message)
		{
			if(condition)
				Common.Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).Submit();
		}

		private void SetState(SynchronizationState snew)
		{
			if(_syncstate != snew) 
            {
				Trace(ShowState, $"M4747-04: state [{_syncstate}] => [{snew}] ...");
				_syncstate = snew;
			}
		}

        public NetworkAddress Address { get; }

		public IEnumerable<AdapterData> Bindings => GetBindings();

		public CertificateSubjectStatus CertificateStatus { get; private set; }

		/// <summary>
		/// True once the registered certificate status carries a non-null subject.
		/// </summary>
		public bool IsActive => Subject != null;

        public bool IsLocal { get; private set; }

		public bool IsStatusPending => _laststatusrequest != null;

		/// <summary>
		/// True only when the monitor's ContingentName has been passed to RegisterService;
		/// HashSet&lt;string&gt; compares names ordinally and case-sensitively.
		/// </summary>
		public bool IsServiceAssigned => GetIsServiceAssigned();

		private bool GetIsServiceAssigned()
		{
            lock(_syncroot)
                return _servicnames.Contains(Monitor.ContingentName);
		}
		
		public bool IsMember { get; internal set; }
		
		public bool IsSynchronized => SynchronizationState.Completed == Synchronization;

        public DateTime LastRTS { get; private set; }

        protected ContingentMonitor Monitor { get; }

        public void RegisterCertificateStatus(CertificateSubjectStatus cs)
        {
            lock(_syncroot)
                CertificateStatus = cs;
        }
		
		public void RegisterEndpoint(ServiceEndpointDescriptor sep)
		{
            // A later binding with the same adapter address replaces the earlier one.
            foreach(var binding in sep.Bindings)
                RegisterBinding(binding);
		}
		
		public void RegisterService(string servicename)
		{
            lock(_syncroot)
                if(_servicnames.Add(servicename))
					Trace(false, $"R4770-05: CUBE node {Address} service {servicename.Quote()} added.");
		}
		public Subject Subject => CertificateStatus?.Subject;
		
		public SynchronizationState Synchronization => _syncstate;
        
        public void SetLastRTS(SynchronizationData sdata)
		{
			if(SynchronizationState.Pending == Synchronization)
			{
				// The timestamp only moves forward: with LastRTS at 10:00, data stamped 09:59
				// leaves it at 10:00.
				if(LastRTS < sdata.LastTimestamp)
					LastRTS = sdata.LastTimestamp;
				// A null or empty LostConsensusKeys array completes the sync; outside Pending the
				// whole call does nothing.
				if((sdata.LostConsensusKeys?.Length??0) == 0)
					SetState(SynchronizationState.Completed);
			}
			else
            {
            }
		}

		public void SetStatusPending(StatusMessage message)
		{
			// Only one status request may be outstanding at a time.
			DebugVerifier.Assert(_laststatusrequest == null, "E4770-15: status already pending.");
			_laststatusrequest = message;
		}

		public bool ClearPending_STATUS(Message message)
		{
			StatusMessage request;
			bool rc = false;
			// A reply clears the request only when its RequestTimestamp equals the stored
			// request's Timestamp; any other reply leaves it pending and returns false.
			if((request = _laststatusrequest) != null)
				if(message.RequestTimestamp == request.Timestamp)
				{
					_laststatusrequest = null;
                    rc = true;
				}
			return rc;
		}
		
		public DateTime StartSynchronization(DateTime lastrts)
		{
			// Calling this in Pending or Completed throws; on success the returned value equals
			// the lastrts passed in.
			if(Synchronization == SynchronizationState.NotStarted)
			{
				SetState(SynchronizationState.Pending);
				LastRTS = lastrts;
			}
			else
				throw new InvalidOperationException("E3959-07: synchronization was not started.");
			return LastRTS;
		}
		
        public void ResetSynchronization()
		{
			SetState(SynchronizationState.NotStarted);
			// DateTime.MinValue, so any timestamp from a later sync advances LastRTS.
			LastRTS = default(DateTime); // reset synchronization state
        }

		private void RegisterBinding(AdapterData binding)
		{
			lock(_bindings)
				_bindings[binding.AdapterAddress] = binding;
		}

		private IEnumerable<AdapterData> GetBindings()
		{
			lock(_bindings)
				return _bindings.Values.ToList();
		}

		private void InvalidateSubject()
		{
			_subject = null;
		}

		private Subject ValidateSubject()
		{
			Subject subject;

			if(_subject == null)
			{
				// SortedList orders by its DateTime key, so the last value is the status with the
				// latest key; its subject is cached until InvalidateSubject clears it.
				_subject = subject = (from cs in _certificates.Values
                        select cs).LastOrDefault()?.Subject;
			}
			else
				subject = _subject;
			return subject;
		}
	}
}
